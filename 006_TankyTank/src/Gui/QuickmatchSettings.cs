/*
 * Holds quickmatch options loaded once by the serializer: per-mode map lists and settings trees,
 * plus AI parameters. Because the collection fields are Optional(null), AfterAutoDeserialize
 * replaces any null list or node with an empty one, so users of this class can iterate without
 * null checks.
 */
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	[AutoSerializable, DeserializeOnce]
	internal class QuickmatchSettings : IAutoDeserializable
	{
		[AutoSerializable]
		public class ModeSettings
		{
			[Serial, Optional(null)]
			public List<string> Maps = new List<string>();

			[Serial, Optional(null)]
			public INode Settings = GetDefaultSettings();

			/// <summary>
			/// Builds a new tree with an empty "Settings" node on each call, so no two modes share
			/// the same node.
			/// </summary>
			public static INode GetDefaultSettings()
			{
				TreeFile tree = new TreeFile();
				tree.LocalChildren.Add("Settings{}");
				return tree["Settings"];
			}
		}

		[Serial, Optional(null)]
		public List<ModeSettings> Modes = new List<ModeSettings>();

		[Serial, Optional(null)]
		public List<int> AITypes = new List<int>();

		[Serial, Optional(-1)]
		public int AIPrefferedTank = -1;

		[Serial, Optional(0)]
		public int AIMin;

		[Serial, Optional(0)]
		public int AIMax;

		[Serial, Optional(0)]
		public int AIMinPer;

		[Serial, Optional(0)]
		public int AIMaxPer;

		/// <summary>
		/// Runs after deserialization and restores the empty defaults that an omitted field
		/// overwrote with null, including inside each ModeSettings.
		/// </summary>
		void IAutoDeserializable.AfterAutoDeserialize(Serializer s)
		{
			if(Modes == null)
			{
				Modes = new List<ModeSettings>();
			}

			foreach(ModeSettings settings in Modes)
			{
				if(settings.Maps == null)
				{
					settings.Maps = new List<string>();
				}
				if(settings.Settings == null)
				{
					settings.Settings = ModeSettings.GetDefaultSettings();
				}
			}

			if(AITypes == null)
			{
				AITypes = new List<int>();
			}
		}
	}
}
