/*
 * Server rules for the Jugger mode, driven by the _teamsActive flag. While the flag is false
 * everyone spawns on FFA. The first kill of another player by a nonzero source makes the killer
 * Jugger, moves every FFA player to DefJugger and boosts the killer's tank. While the flag is
 * true, a Jugger killed by a DefJugger or FFA player passes the role to the killer, and newcomers
 * spawn on DefJugger. Once no player is left on Jugger, Update turns the flag off and moves every
 * player to team 0.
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
	public class JugServer : BaseServer
	{
		[AutoSerializable, DeserializeOnce]
		class Settings
		{
			[Serial]
			public readonly double PowerfulFactor;
			[Serial]
			public readonly double ArmoredFactor;
		}

		private readonly Settings _settings;
		private bool _teamsActive = false;

		public JugServer(TreeFile file, Serializer ser)
			: base(file, ser)
		{
			_settings = ser.TreeDeserialize<Settings>(file, "Settings");
		}

		public override void Update()
		{
			base.Update();
			if (_teamsActive && getJuggernautPlayer() == null)
			{
				_teamsActive = false;
				foreach (IPlayer player in game.Players)
				{
					game.ChangeTeam(player.UniqueID, 0);
				}
			}
		}

		public override void SpawnNewPlayer(int owner, string name, Color color, int player, int team, int preferredTank)
		{
			// The requested team is ignored; the server picks the team from _teamsActive instead.
			team = _teamsActive ? (int)Teams.DefJugger : (int)Teams.FFA;
			base.SpawnNewPlayer(owner, name, color, player, team, preferredTank);
		}

		public override void SpawnAIPlayer(IBot bot, string name, Color color, int team, int preferredTank)
		{
			team = _teamsActive ? (int)Teams.DefJugger : (int)Teams.FFA;
			base.SpawnAIPlayer(bot, name, color, team, preferredTank);
		}

		public override void OnPlayerKilled(int player, int team, int sourcePlayer, int sourceTeam, Vector loc)
		{
			base.OnPlayerKilled(player, team, sourcePlayer, sourceTeam, loc);
			if (_teamsActive)
			{
				if (team == (int)Teams.Jugger && (sourceTeam == (int)Teams.DefJugger || sourceTeam == (int)Teams.FFA))
				{
					// The victim leaves Jugger before the killer joins it, so getJuggernautTank
					// below finds the killer's tank and not the victim's.
					game.ChangeTeam(player, (int)Teams.DefJugger);
					game.ChangeTeam(sourcePlayer, (int)Teams.Jugger);
					ITank jugger = getJuggernautTank();
					if (jugger != null)
					{
						// The damage amount is current health minus maximum health, so 40 of 100
						// gives -60. ApplyPowerups then applies PowerfulFactor and ArmoredFactor
						// from the Settings node.
						game.DamageTank(jugger.UniqueID, jugger.Health - jugger.Rules.Combat.MaxHealth, 0, 0, 0, Vector.Zero);
						game.ApplyPowerups(jugger.UniqueID, 0, 0, 1, -1, _settings.PowerfulFactor, -1, _settings.ArmoredFactor);
					}
				}
			}
			else if (player != sourcePlayer && sourcePlayer != 0)
			{
				// Suicides, and kills whose source player is 0, do not start the teams.
				_teamsActive = true;
				game.ChangeTeam(sourcePlayer, (int)Teams.Jugger);
				foreach (IPlayer pl in game.Players)
				{
					if (pl.Team == (int)Teams.FFA)
					{
						game.ChangeTeam(pl.UniqueID, (int)Teams.DefJugger);
					}
				}
				ITank jugger = getJuggernautTank();
				if (jugger != null)
				{
					game.DamageTank(jugger.UniqueID, jugger.Health - jugger.Rules.Combat.MaxHealth, 0, 0, 0, Vector.Zero);
					game.ApplyPowerups(jugger.UniqueID, 0, 0, 1, -1, _settings.PowerfulFactor, -1, _settings.ArmoredFactor);
				}
			}
		}

		public override bool DisallowInitTeamSelect { get { return true; } }
		protected override bool teamScoreMatters() { return false; }
		protected override bool teamSpawnsMatter() { return false; }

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
