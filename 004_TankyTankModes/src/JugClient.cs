/*
 * Client side of a mode in which one player at a time holds the Jugger team while the others are
 * on DefJugger. The constructor reads its message strings and its sound from the "Strings" and
 * "Sounds" nodes of the mode's tree file. Kill events then announce a new Jugger, and Jugger tanks
 * stay on the minimap for everyone. The info text reports who holds Jugger and how healthy their
 * tank is.
 */
using System.Drawing;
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
using Halfling.Graphics;

namespace TankyTank.Modes
{
	public class JugClient : BaseClient
	{
		[AutoSerializable, DeserializeOnce]
		class Strings
		{
			[Serial]
			public readonly string NewJuggernaut;

			[Serial]
			public readonly string JuggernautInfo;
			[Serial]
			public readonly string NoJuggernautInfo;
		}

		[AutoSerializable, DeserializeOnce]
		class Sounds
		{
			[Serial]
			public readonly Effect NewJuggernaut;
		}

		private Strings strings;
		private Sounds sounds;

		public JugClient(TreeFile file, Serializer ser)
			: base(file, ser)
		{
			strings = ser.TreeDeserialize<Strings>(file, "Strings");
			sounds = ser.TreeDeserialize<Sounds>(file, "Sounds");
		}

		public override void OnPlayerKilled(int player, int team, int sourcePlayer, int sourceTeam, Vector loc)
		{
			base.OnPlayerKilled(player, team, sourcePlayer, sourceTeam, loc);
			// Announces only two cases: a Jugger killed by a DefJugger player, or an FFA player
			// killed by another FFA player. A kill whose source player is 0 shows nothing. The
			// message takes the killer's name from ((IGame)game).Players[sourcePlayer].
			if (team == (int)Teams.Jugger && sourceTeam == (int)Teams.DefJugger
				|| team == (int)Teams.FFA && sourceTeam == (int)Teams.FFA)
			{
				if (sourcePlayer != 0)
				{
					game.ShowMessage(string.Format(strings.NewJuggernaut, ((IGame)game).Players[sourcePlayer].Name), Color.Magenta);
					game.PlaySound(sounds.NewJuggernaut, true);
				}
			}
		}

		public override bool ShouldDrawMinimapTank(ITank tank)
		{
			if (tank.Team == (int)Teams.Jugger)
				return true;
			return base.ShouldDrawMinimapTank(tank);
		}

		public override bool TeamScoresMatter { get { return false; } }
		public override bool DisallowInitTeamSelect { get { return true; } }

		protected override string getInfoText()
		{
			// A null base text becomes an empty string; otherwise a blank line separates the base
			// text from the Jugger line.
			string text = base.getInfoText();
			if (text != null)
				text += "\n\n";
			else text = "";
			IPlayer jugger = getJuggernautPlayer();
			if (jugger != null)
			{
				ITank tank = getJuggernautTank();
				// The cast to int truncates toward zero, so Health 30 of MaxHealth 120 gives 25. A
				// Jugger player with no tank in game.Tanks reports 0.
				int percentHealth = tank != null ? (int)((double)tank.Health / (double)tank.Rules.Combat.MaxHealth * 100) : 0;
				text += string.Format(strings.JuggernautInfo, jugger.Name, percentHealth);
			}
			else text += string.Format(strings.NoJuggernautInfo);
			return text;
		}

		private IPlayer getJuggernautPlayer()
		{
			foreach (IPlayer player in game.Players)
			{
				if (player.Team == (int)Teams.Jugger)
					return player;
			}
			return null;
		}

		private ITank getJuggernautTank()
		{
			foreach (ITank tank in game.Tanks)
			{
				if (tank.Team == (int)Teams.Jugger)
					return tank;
			}
			return null;
		}
	}
}
