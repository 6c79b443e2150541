/*
 * Runs the server side of the same scenario. At start it spawns one red, AI-driven tank at every
 * spawn-point doodad for team 2. It also counts the "CTFFlag2" doodads. Every joining player is
 * forced onto team 1. Each flag delivery is counted, and once the count reaches the starting
 * number, Update ends the game as ScenarioCompleted a little over 60 frames later.
 */
using System.Collections.Generic;
using System.Drawing;

using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.TreeData;

using TankyTank.AI;
using TankyTank.Game;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;
using TankyTank.Modes;

namespace TankyTank.Scenarios
{
	public class ROMServer : CTFServer
	{
		private readonly INode aiNode;
		
		private int startingFlags = 0;
		private int flagsCaptured = 0;
		/// <summary>
		/// Holds the frame of the winning delivery. While it stays at int.MaxValue, the end check
		/// in Update can never pass.
		/// </summary>
		private int victoryAt = int.MaxValue;
		
		
		public ROMServer(TreeFile file, Serializer ser)
			: base(file, ser)
		{
			aiNode = file.FindAtPath("AI");
		}
		
		
		public override void StartGame(TankyTank.Modes.IServerGame game, INode modeSettingsNode)
		{
			base.StartGame(game, modeSettingsNode);
			
			foreach(IDoodad doodad in game.Doodads)
				if(doodad.Rules.SpawnPoint)
					if(doodad.Rules.SpawnTeam == 2)
					{
						// The one chosen tank type is used both to pick the spawn direction and to
						// spawn the tank.
						int rand = getNewTankType(0, 2, true);
						TankPos pos = new TankyTank.Game.Tanks.TankPos(doodad.Location,  Halfling.Geometry.Dim2.Vector.Zero,
							chooseBestSpawnDirection(doodad.Location,  2, rand), Angle.Zero, doodad.Location);
						int tank = game.SpawnNewTank(rand, game.Owner, Color.Red, 0, 2, pos);
						// Every spawned tank gets its own bot, built from the "AI" node read in
						// the constructor.
						IBot bot = new AIBots.CustomBehaviorBot(game, aiNode, ser);
						game.AttachAIBot(tank, bot);
					}
			
			startingFlags = 0;
			foreach(IDoodad doodad in game.Doodads)
				if(doodad.Rules == game.Rules.Doodads[StringHasher.Instance.GetPortableHash("CTFFlag2")])
					startingFlags++;
		}
		
		public override void SpawnNewPlayer(int owner, string name, Color color, int player, int team, int preferredTank)
		{
			// The requested team is ignored, so every human player joins team 1, against the
			// team-2 bots.
			base.SpawnNewPlayer(owner, name, color, player, 1, preferredTank);
		}
		
		public override void Update()
		{
			base.Update();
			
			// If the last flag arrived at frame 1000, the check first passes at frame 1061,
			// because 1061 - 60 > 1000.
			if(game.Frame - 60 > victoryAt) // a second after the last flag was delivered
				game.EndGame(GameEndCause.ScenarioCompleted, 0);
		}
		
		protected override void onFlagDelivered(ITank tank, List<Halfling.Geometry.Dim2.Vector> originalFlags, int flagKey, int returnKey)
		{
			flagsCaptured++;
			// Any delivery after the target is reached sets victoryAt again to the current frame,
			// which delays the end.
			if(flagsCaptured >= startingFlags)
				victoryAt = game.Frame;
		}
	}
}
