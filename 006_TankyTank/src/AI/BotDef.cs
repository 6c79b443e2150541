/*
 * Holds the fields read from one bot description file, keeping its TreeFile so the loader can
 * resolve the DLL path and pass it on.
 */
using Halfling;
using Halfling.TreeData;

namespace TankyTank.AI
{
	/// <summary>
	/// Class used to load bots.
	/// </summary>
	class BotDef
	{
		public readonly TreeFile File;
		public readonly string Name;
		public readonly string ShortName;
		public readonly string DLL;
		public readonly string Class;

		public BotDef(TreeFile file, string name, string shortName, string dll, string cla)
		{
			this.File = file;
			this.Name = name;
			this.ShortName = shortName;
			this.DLL = dll;
			this.Class = cla;
		}
	}
}
