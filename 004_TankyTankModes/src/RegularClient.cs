/*
 * Client for the regular modes that adds team details to the left infoboard text when the game has
 * teams.
 */
using Halfling;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Audio;
using Halfling.TreeData;
using Halfling.Gui;
using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Game.Players;
using TankyTank.Game.Tanks;
using TankyTank.Game.Doodads;
using TankyTank.AI;
using Halfling.Network;
using Halfling.Geometry.Dim2;
using Halfling.Cursors;
using Halfling.Timing;
using Halfling.Geometry.Dim3;
using Halfling.Graphics;

namespace TankyTank.Modes
{
	public class RegularClient : BaseClient
	{
		public RegularClient(TreeFile file, Serializer ser)
			: base(file, ser)
		{
		}

		public override string GetInfoboardTextLeft()
		{
			var tmp = base.GetInfoboardTextLeft();
			string mpTeams = null;
			// With no teams mpTeams stays null, and concatenating null leaves the base text
			// unchanged.
			if (game.Teams.Count > 0)
			{
				// One entry of game.Teams is not counted, so 3 entries show as "Teams: 2".
				var teams = "Teams: " + (game.Teams.Count - 1);
				var locked = "Lock Teams: " + (modeSettings.LockTeams ? "Yes" : "No");
				var ff = "Friendly Fire: " + (modeSettings.FriendlyFire ? "Yes" : "No");
				mpTeams = '\n' + teams + '\n' + locked + '\n' + ff;
			}
			return tmp + mpTeams;
		}
	}
}
