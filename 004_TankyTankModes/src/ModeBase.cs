/*
 * Base mode that holds the game, its settings and the instruction text read from the
 * "Instructions" node. StartGame must run before Update, OnPlayerKilled or any property that reads
 * g or modeSettings, because StartGame is what sets them. OnPlayerKilled sorts each death into a
 * suicide, a team kill on a non-FFA team, or an ordinary kill. It then updates the kill, death and
 * oops counts and adds the configured points. On a client game it also floats the points over the
 * death location, for the user's own player or, when TeamScoresMatter, for a teammate.
 */
using System.Collections.Generic;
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
	public class ModeBase : IMode
	{
		protected IGame g;
		protected Serializer ser;
		protected ModeBaseSettings modeSettings;
		protected string instructions;

		public ModeBase(TreeFile file, Serializer ser)
		{
			this.ser = ser;
			instructions = ser.TreeDeserialize<string>(file, "Instructions");
		}

		/// <summary>
		/// Accepts every map and adds no errors.
		/// </summary>
		public static bool CheckMap(TreeFile file, Serializer ser, IMap map, IList<string> errors) { return true; }

		public static ISettingsGui CreateSettingsGui(TreeFile file, Serializer ser, Display dis, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, IVolumeController volController, IGuiRenderer guiRenderer,
			bool isMultiplayer)
		{
			// Builds the settings GUI from the "SettingsGui" node, configured by the
			// "GuiSettingsConfig" node.
			var settingsGuiConfig = ser.TreeDeserialize<SettingsGuiConfig>(file.FindAtPath("GuiSettingsConfig"));
			return new SettingsGui(file.FindAtPath("SettingsGui"), ser, dis, mouse, kb, clock, cm, squawker, volController, guiRenderer, settingsGuiConfig, isMultiplayer);
		}

		public virtual void StartGame(IGame game, ModeBaseSettings modeSettings)
		{
			g = game;
			this.modeSettings = modeSettings;
		}

		public virtual void Update() { }

		public virtual void OnTankKilled(ITank tank, bool killedByZero) { }

		public virtual void OnPlayerKilled(int player, int team, int sourcePlayer, int sourceTeam, Vector loc)
		{
			// A suicide counts as both an oops and a death for the victim, who receives OopsPoints
			// (default -1).
			if (player == sourcePlayer)
			{
				g.AddOops(player, team);
				g.AddDeath(player, team);
				if (modeSettings.OopsPoints != 0)
				{
					g.AddPoints(player, team, modeSettings.OopsPoints);
					IPlayer userplayer;
					// Because && binds tighter than ||, the text shows when the user is the scored
					// player, or when the user is on the same non-FFA team and team scores matter.
					if (g is IClientGame
						&& ((userplayer = ((IClientGame)g).UserPlayer).UniqueID == player || userplayer.Team != (int)Teams.FFA && userplayer.Team == team && this.TeamScoresMatter))
						((IClientGame)g).CreateFloatingText(modeSettings.OopsPoints.ToString(), loc, new IntColor(255, 0, 0));
				}
			}
			else if (team == sourceTeam && team != (int)Teams.FFA)
			{
				// A kill by a teammate on a non-FFA team gives the victim a death and gives the
				// killer an oops and OopsPoints, with no kill credit.
				g.AddDeath(player, team);
				g.AddOops(sourcePlayer, sourceTeam);
				if (modeSettings.OopsPoints != 0)
				{
					g.AddPoints(sourcePlayer, sourceTeam, modeSettings.OopsPoints);
					IPlayer userplayer;
					if (g is IClientGame
						&& ((userplayer = ((IClientGame)g).UserPlayer).UniqueID == sourcePlayer || userplayer.Team != (int)Teams.FFA && userplayer.Team == sourceTeam && this.TeamScoresMatter))
						((IClientGame)g).CreateFloatingText(modeSettings.OopsPoints.ToString(), loc, new IntColor(255, 0, 0));
				}
			}
			else
			{
				g.AddDeath(player, team);
				if (modeSettings.DeathPoints != 0)
				{
					g.AddPoints(player, team, modeSettings.DeathPoints);
					IPlayer userplayer;
					if (g is IClientGame
						&& ((userplayer = ((IClientGame)g).UserPlayer).UniqueID == player || userplayer.Team != (int)Teams.FFA && userplayer.Team == team && this.TeamScoresMatter))
						((IClientGame)g).CreateFloatingText(modeSettings.DeathPoints.ToString(), loc, new IntColor(255, 0, 0));
				}
				g.AddKill(sourcePlayer, sourceTeam);
				if (modeSettings.KillPoints != 0)
				{
					// Kill text is prefixed with "+". The other texts use ToString alone, so a
					// negative value shows its own minus sign.
					g.AddPoints(sourcePlayer, sourceTeam, modeSettings.KillPoints);
					IPlayer userplayer;
					if (g is IClientGame
						&& ((userplayer = ((IClientGame)g).UserPlayer).UniqueID == sourcePlayer || userplayer.Team != (int)Teams.FFA && userplayer.Team == sourceTeam && this.TeamScoresMatter))
						((IClientGame)g).CreateFloatingText("+" + this.modeSettings.KillPoints, loc, new IntColor(0, 255, 0));
				}
			}
		}

		public virtual void OnDoodadCollected(ITank tank, IDoodad doodad) { }

		public bool ForceRandomTanks
		{
			get { return modeSettings.ForceRandomTanks; }
		}

		public bool LockTeams
		{
			get { return modeSettings.LockTeams; }
		}

		public virtual bool DisallowInitTeamSelect { get { return false; } }

		public int PlayerLimit
		{
			// Returns 0 when the limit is disabled.
			get { return modeSettings.PlayerLimitEnable ? modeSettings.PlayerLimit : 0; }
		}

		public virtual object ModeInfo
		{
			get { return null; }
		}

		public virtual int RespawnDelay
		{
			// Converts the configured delay from seconds to updates: 3 seconds at 60 updates per
			// second gives 180.
			get { return g.Rules.General.UpdatesPerSecond * modeSettings.RespawnDelay; }
		}

		/// <summary>
		/// True as soon as the game has any team entry.
		/// </summary>
		public virtual bool TeamScoresMatter { get { return g.Teams.Count > 0; } }
	}

	/// <summary>
	/// Serialized mode options. Each field declares its Optional value, for example ScoreLimit 25,
	/// RespawnDelay 3, KillPoints 1 and OopsPoints -1.
	/// </summary>
	[AutoSerializable]
	public class ModeBaseSettings
	{
		[Serial, Optional(false)]
		public bool LivesLimitEnable;
		[Serial, Optional(5)]
		public int LivesLimit;
		[Serial, Optional(true)]
		public bool ScoreLimitEnable;
		[Serial, Optional(25)]
		public int ScoreLimit;
		[Serial, Optional(false)]
		public bool TimeLimitEnable;
		[Serial, Optional(10)]
		public int TimeLimit;
		[Serial, Optional(false)]
		public bool LockTeams;
		[Serial, Optional(false)]
		public bool FriendlyFire;
		[Serial, Optional(false)]
		public bool PlayerLimitEnable;
		[Serial, Optional(16)]
		public int PlayerLimit;
		[Serial, Optional(false)]
		public bool ForceRandomTanks;
		[Serial, Optional(3)]
		public int RespawnDelay;
		[Serial, Optional(1)]
		public int KillPoints;
		[Serial, Optional(0)]
		public int DeathPoints;
		[Serial, Optional(-1)]
		public int OopsPoints;
		[Serial, Optional(5)]
		public int FlagDeliveredPoints;
		[Serial, Optional(0)]
		public int FlagLostPoints;
		[Serial, Optional(0)]
		public int FlagRescuedPoints;
	}
}
