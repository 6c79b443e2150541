/*
 * Turns bot description files into bots: GetBotDefs reads each .txt file in a folder into a
 * BotDef, and MakeBot later loads the named assembly beside that file and calls the named class's
 * constructor by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Halfling;
using Halfling.Collections;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;

namespace TankyTank.AI
{
	static class BotLoader
	{
		public static BotDef[] GetBotDefs(Serializer s, AbsolutePath folder)
		{
			List<BotDef> ret = new List<BotDef>();

			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*.txt"))
				{
					// Any exception while reading a file, such as a missing key, skips that file
					// without stopping the scan.
					try
					{
						TreeFile tree = new TreeFile(file);
						if (s.TreeDeserialize<bool>(tree, "Available"))
						{
							string name = s.TreeDeserialize<string>(tree, "Name");
							string shortName = s.TreeDeserialize<string>(tree, "ShortName");
							string dll = s.TreeDeserialize<string>(tree, "DLL");
							string cla = s.TreeDeserialize<string>(tree, "Class");
							BotDef bot = new BotDef(tree, name, shortName, dll, cla);
							ret.Add(bot);
						}
					}
					catch
					{
					}
				}
			}

			return ret.ToArray();
		}

		public static IBot MakeBot(IGame game, BotDef bot, Serializer ser)
		{
			// The DLL name is resolved relative to the folder that holds the description file.
			AbsolutePath path = new AbsolutePath(bot.File.FilePath.Directory, bot.DLL);
			Assembly assm = Assembly.LoadFile(path);
			Type t = assm.GetType(bot.Class);
			ConstructorInfo cInfo = t.GetConstructor(new Type[] { typeof(IGame), typeof(TreeFile), typeof(Serializer) });
			return (IBot)cInfo.Invoke(new object[] { game, bot.File, ser });
		}
	}
}
