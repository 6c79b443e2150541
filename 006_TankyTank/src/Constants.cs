using System;
using System.Drawing;
using Halfling.Geometry.Dim2;
using Halfling.Timing;

namespace TankyTank
{
	/// <summary>
	/// Fixed values of the game. The lobby server compiles this same file, so the network values
	/// agree between the two programs.
	/// </summary>
	public static class Constants
	{
		// Data files and folders, relative to the directory the game starts in.
		public const string SettingsFile = "Settings.txt";
		public const string StringsFile = "Data/Strings.txt";
		public const string GuiDataFile = "Data/Gui.txt";
		public const string RulesFile = "Data/Rules.txt";
		public const string MusicFile = "Data/Music.txt";
		public const string AINamesFile = "Data/AINames.txt";
		public const string QuickchatsFile = "Data/Quickchats.txt";
		public const string DefaultQuickmatchFile = "Data/DefaultQuickmatch.txt";
		public const string DefaultQuickhostFile = "Data/DefaultQuickhost.txt";
		public const string IconFile = "Data/Images/icon.png";
		public const string BackgroundFile = "Data/Images/background.png";
		public const string ProgressEmptyFile = "Data/Images/progressempty.png";
		public const string ProgressFullFile = "Data/Images/progressfull.png";
		public const string ModesFolder = "Data/Modes";
		public const string ScenariosFolder = "Data/Scenarios";
		public const string BotFileFolder = "Data/Bots";
		public const string TauntsFolder = "Data/Taunts";
		public const string MapFileFolder = "Data/Maps";

		/// <summary>
		/// Without the dot; callers add it.
		/// </summary>
		public const string MapFileExtension = "map";

		/// <summary>
		/// Filters the datagrams of other programs out of the game's and the lobby server's sockets.
		/// </summary>
		public static readonly int AppIDHash = HashName("tank game");

		/// <summary>
		/// Games and lobby servers of another gameplay version refuse each other.
		/// </summary>
		public static readonly int GameplayVersionHash = HashName("gameplay 0.10.7");

		public static readonly Time PublicLobbyServerAddInterval = Time.FromMinutes(5.0);

		/// <summary>
		/// Cell size of the tile maps' space partition; a power of two times the tile size.
		/// </summary>
		public static readonly Vector MapCellSize = new Vector(512.0, 512.0);

		/// <summary>
		/// Tiles that one node of the coarse pathfinding grid covers.
		/// </summary>
		public static readonly Size PathfindingCoarseNodeSize = new Size(8, 8);

		public static readonly Color[] AvailableColors = new Color[]
		{
			Color.White, Color.Red, Color.Blue, Color.Lime, Color.Yellow, Color.Cyan, Color.Magenta,
			Color.Orange, Color.Purple, Color.Pink, Color.Brown, Color.Gray
		};

		/// <summary>
		/// Index 0 is "no team"; 1 to 8 are the eight teams.
		/// </summary>
		public static readonly Color[] TeamColors = new Color[]
		{
			Color.White, Color.Red, Color.Blue, Color.Lime, Color.Yellow, Color.Cyan, Color.Magenta,
			Color.Orange, Color.Purple
		};

		/// <summary>
		/// Turns a volume setting from 0 to 100 into a factor from 0 to 1; the square follows the
		/// ear better than a straight line.
		/// </summary>
		public static double GetVolumeFactor(int volume)
		{
			double v = Math.Max(0, Math.Min(100, volume)) / 100.0;
			return v * v;
		}

		/// <summary>
		/// A hash of a name that is the same on every machine and runtime (FNV-1a).
		/// </summary>
		private static int HashName(string name)
		{
			uint hash = 2166136261;
			foreach (char c in name)
			{
				hash = (hash ^ c) * 16777619;
			}
			return unchecked((int)hash);
		}
	}
}
