using System;
using Halfling.Serialization;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;

namespace TankyTank.Game.Doodads
{
	/// <summary>
	/// All information required to create a doodad
	/// </summary>
	[AutoSerializable]
	class DoodadInit
	{
		/// <summary>
		/// Unique ID for this doodad
		/// </summary>
		[Serial]
		public readonly int DoodadID;

		/// <summary>
		/// Type of doodad to create
		/// </summary>
		[Serial]
		public readonly int Type;

		/// <summary>
		/// Location to create
		/// </summary>
		[Serial]
		public readonly Vector Location;

		/// <summary>
		/// Whether this doodad respawns
		/// </summary>
		[Serial]
		public readonly bool Respawns;

		/// <summary>
		/// Sprite index to use
		/// </summary>
		[Serial]
		public readonly int SpriteIndex;

		/// <summary>
		/// Scaling to use
		/// </summary>
		[Serial]
		public readonly double Scale;

		/// <summary>
		/// Orientation to use
		/// </summary>
		[Serial]
		public readonly Direction Orientation;

		/// <summary>
		/// Creates an initialization record
		/// </summary>
		/// <param name="doodadID">Unique ID of this doodad</param>
		/// <param name="type">Type of doodad</param>
		/// <param name="location">Location to create</param>
		/// <param name="respawns">Whether this doodad respawns</param>
		/// <param name="spriteIndex">Index of sprite</param>
		/// <param name="scale">Scale of the doodad</param>
		/// <param name="orientation">Orientation of the doodad</param>
		public DoodadInit(int doodadID, int type, Vector location, bool respawns,
			int spriteIndex, double scale, Direction orientation)
		{
			// Every serialized field is set here so the record can be sent and rebuilt as a whole.
			DoodadID = doodadID;
			Type = type;
			Location = location;
			Respawns = respawns;
			SpriteIndex = spriteIndex;
			Scale = scale;
			Orientation = orientation;
		}		
	}
}
