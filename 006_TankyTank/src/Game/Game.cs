using System;
using System.Drawing;
using System.IO;

using Halfling.Application;
using Halfling.Application.Bases;

using Halfling.Network;

using Halfling.Geometry.Dim2;

using Halfling.Timing;
using Halfling.Random;

using Xml = System.Xml;

using TankyTank.Game.Tanks;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;
using TankyTank.Game.Roofs;
using TankyTank.Game.Hud;

using TankyTank.Modes;

using TankyTank.Game.Maps;



namespace TankyTank.Game {

	// Provides functionality common to client and server games
	internal abstract class Game : TankyTank.Modes.IGame, IGame, IDisposable {

		public readonly App App;
		public readonly Runner Runner;
		public readonly Messenger Messenger;
		public readonly RulesContents Rules;
		public readonly Map Map;
		public readonly string MapFile;
		public readonly Time StartTime;

		private int turretUpdateTimer = 0;


		protected Game(App app, Runner runner, Messenger messenger, RulesContents rules, Map map, string mapFile, Time startTime) {
			this.App = app;
			this.Runner = runner;
			this.Messenger = messenger;
			this.Rules = rules;
			this.Map = map;
			this.MapFile = mapFile;
			this.StartTime = startTime;
		}

		
		~Game() {
			this.Dispose();
		}

		/// <summary>
		/// A NetworkMessenger is not disposed here, so the messenger is only disposed when it is
		/// some other kind. The map is always disposed.
		/// </summary>
		virtual public void Dispose() {
			if(!(Messenger is NetworkMessenger))
				Messenger.Dispose();
			Map.Dispose();
			GC.SuppressFinalize(this);
		}


		// Called by the runner which knows enough to that
		// the game doesn't have to worry about it
		public void Input() {
			if(!this.Runner.IsEnded)
				this.input();
		}

		public void Draw() {
			this.draw();
		}

		/// <summary>
		/// Order within a step: receive (client), mode update, tanks, bullet input, bullets, then
		/// send (server). The Runner is checked again after update() because the mode may end the
		/// game during it, and the managers then no longer step.
		/// </summary>
		public void Update() {
			// If we're a client we actually want to receive messages now:
			if(!(Messenger is NetworkMessenger))
				Messenger.ReceiveMessages();

			if(!this.Runner.IsEnded) {
				this.update();
				if(!this.Runner.IsEnded) {
					this.Tanks.Update();
					this.Bullets.UpdateInput();
					this.Bullets.Update();

					// The counter wraps to 0 once it reaches TurretUpdateInterval, so
					// CanUpdateTurrets is true on one step in every interval. With an interval of
					// 3 it runs 1, 2, 0, 1, 2, 0. With an interval of 1 or less it is always true.
					turretUpdateTimer++;
					if(turretUpdateTimer >= Rules.Network.TurretUpdateInterval)
						turretUpdateTimer = 0;
				}
			}

			// If we're the server we wait till the end to send messages:
			if(!(Messenger is NetworkMessenger))
				Messenger.SendMessages();
		}

		/// <summary>
		/// Direct hit damage is the bullet damage divided by the armor of the zone that was struck,
		/// then scaled by powerfulFactor / armorFactor. Both divisions are truncated to int. For
		/// example, 50 damage against front armor 2 gives 25, and with factors 1.5 and 1 the result
		/// is 37.
		/// </summary>
		public int CalcTankDamage(ITank tank, BulletRules bRules, Direction relativeVictimLoc, double powerfulFactor, double armorFactor) {
			ImpactZone impactZone = tank.GetRelativeImpactZone(relativeVictimLoc);
			int dmg;
			switch(impactZone) {
				case ImpactZone.Front:
					dmg = (int)(bRules.Damage / tank.Rules.Combat.FrontArmor);
					break;
				case ImpactZone.Side:
					dmg = (int)(bRules.Damage / tank.Rules.Combat.SideArmor);
					break;
				case ImpactZone.Rear:
					dmg = (int)(bRules.Damage / tank.Rules.Combat.RearArmor);
					break;
				default:
					throw new NotImplementedException("Unknown impact zone: " + impactZone);
			}
			return (int)(dmg * powerfulFactor / armorFactor);
		}

		public double CalcTankGoo(ITank tank, BulletRules bRules, Direction relativeVictimLoc, double powerfulFactor, double armorFactor) {
			return bRules.GooEffect;
		}

		/// <summary>
		/// Blast damage falls off linearly, from the full AreaDamageFactor at the tank's edge to
		/// zero at AreaOfEffect. The tank radius is subtracted, so the distance is measured to the
		/// hull and not to the centre. If that distance is beyond AreaOfEffect, factor goes
		/// negative.
		/// </summary>
		public int CalcTankAreaDamage(ITank tank, BulletRules bRules, Vector origin, double powerfulFactor, double armorFactor) {
			Direction relativeVictimLoc = tank.GetRelativeDirection(tank.Location.DirectionTo(origin));

			// Find the closest point on the tank to the origin of the damage
			double dist = tank.Location.DistanceTo(origin) - tank.Position.Radius;

			// The origin lies inside the hull. Top armor is used here, with no falloff.
			if(dist < 0) {
				// The fragment hit
				return (int)(bRules.Damage / tank.Rules.Combat.TopArmor * bRules.AreaDamageFactor * powerfulFactor / armorFactor);
			}
				
			double factor = (bRules.AreaOfEffect - dist) / bRules.AreaOfEffect * bRules.AreaDamageFactor;

			ImpactZone impactZone = tank.GetRelativeImpactZone(relativeVictimLoc);
			int dmg;
			switch (impactZone) {
				case ImpactZone.Front:
				dmg = (int)(bRules.Damage / tank.Rules.Combat.FrontArmor * factor);
				break;
				case ImpactZone.Side:
				dmg = (int)(bRules.Damage / tank.Rules.Combat.SideArmor * factor);
				break;
				case ImpactZone.Rear:
				dmg = (int)(bRules.Damage / tank.Rules.Combat.RearArmor * factor);
				break;
				default:
				throw new NotSupportedException("Unknown impact zone: " + impactZone);
			}

			// Unlike a direct hit, the power and armor factors only apply through their square
			// roots. A factor of 4 therefore doubles blast damage instead of quadrupling it.
			return (int)(dmg * Math.Sqrt(powerfulFactor) / Math.Sqrt(armorFactor));
		}

		/// <summary>
		/// The push points away from the origin and uses the same linear falloff as blast damage.
		/// An origin inside the hull gives no push at all.
		/// </summary>
		public Vector CalcTankAreaKick(ITank tank, BulletRules bRules, Vector origin, double powerfulFactor, double armorFactor) {
			// Find the closest point on the tank to the origin of the damage
			double dist = tank.Location.DistanceTo(origin) - tank.Position.Radius;

			if (dist < 0)
				// tank center is inside some damage circle... no kick here...
				return Vector.Zero;

			double factor = (bRules.AreaOfEffect - dist) / bRules.AreaOfEffect * bRules.AreaDamageFactor;

			return Vector.FromAngle(origin.DirectionTo(tank.Location)) * bRules.Kick * factor * powerfulFactor / armorFactor;
		}

		public double CalcTankAreaGoo(ITank tank, BulletRules bRules, Vector origin, double powerfulFactor, double armorFactor) {
			Direction relativeVictimLoc = tank.GetRelativeDirection(tank.Location.DirectionTo(origin));

			// Find the closest point on the tank to the origin of the damage
			double dist = tank.Location.DistanceTo(origin) - tank.Position.Radius;

			// An origin inside the hull gives full goo, with no AreaDamageFactor applied.
			if (dist < 0)
				// The fragment hit the tank inner point... or something like that...
				return bRules.GooEffect * powerfulFactor / armorFactor;

			double factor = (bRules.AreaOfEffect - dist) / bRules.AreaOfEffect * bRules.AreaDamageFactor;

			return bRules.GooEffect * factor * powerfulFactor / armorFactor;
		}




		// Overrides:

		public abstract void SendTankPositionUpdate(TankPosUpdate up);

		public abstract void SendTankTurretUpdate(TankTurretUpdate up);

		public abstract void SendBulletPositionUpdate(BulletPosUpdate up);

		public abstract void SendTankImpactUpdate(TankImpactUpdate up);

		public abstract void SendBulletImpactUpdate(BulletImpactUpdate up);

		protected abstract IMode getMode();

		public TankManager Tanks {
			get { return this.getTankManager(); }
		}
		ITanks IGame.Tanks {
			get { return this.Tanks; }
		}
		protected abstract TankManager getTankManager();
		public BulletManager Bullets {
			get { return this.getBulletManager(); }
		}
		IBullets IGame.Bullets {
			get { return this.Bullets; }
		}
		protected abstract BulletManager getBulletManager();
		public DoodadManager Doodads {
			get { return this.getDoodadManager(); }
		}
		IDoodads IGame.Doodads {
			get { return this.Doodads; }
		}
		protected abstract DoodadManager getDoodadManager();
		public PlayerManager Players {
			get { return this.getPlayerManager(); }
		}
		IPlayers IGame.Players {
			get { return this.Players; }
		}
		protected abstract PlayerManager getPlayerManager();
		/// <summary>
		/// Shared base for client and server games. Subclasses supply the managers and mode, and
		/// the network send methods; this class keeps the step order and the damage, goo and kick
		/// formulas.
		/// </summary>
		public TeamManager Teams {
			get { return this.getTeamManager(); }
		}
		ITeams IGame.Teams {
			get { return this.Teams; }
		}
		protected abstract TeamManager getTeamManager();
		IRoofs IGame.Roofs {
			get { return this.getRoofManager(); }
		}
		protected abstract RoofManager getRoofManager();

		public bool CanUpdateTurrets {
			get { return turretUpdateTimer == 0; }
		}


		public int Owner {
			get { return this.Messenger.UniqueID; }
		}

		// Returns how much time has passed since the start of this game's mode.  This is used for
		// server-client communication, so that time in init can be written without independence of
		// the system clock
		// The game client figures this out from the Init message
		// The game server finds this out from the game mode
		// NOTE: This is the value used by modes, etc., not the "real" clock time!
		// This one actually pauses when clients are waiting for a server to respond!
		public Time ElapsedTime {
			// This is logical frames divided by updates per second, minus StartTime. It counts
			// steps rather than wall-clock time, so it stops while the runner does not step.
			get { return new Time(this.Runner.LogicalFrames) / (double)(this.Rules.General.UpdatesPerSecond) - this.StartTime; }
		}

		Time TankyTank.Modes.IGame.ClockTime {
			get { return ((GenericApp)this.App).Clock.Time; }
		}

		Time TankyTank.Modes.IGame.NextUpdateTime {
			get { return ((GenericApp)this.App).Controller.NextUpdateTime; }
		}

		public int Frame {
			get { return this.Runner.LogicalFrames; }
		}


		RulesContents IGame.Rules {
			get { return this.Rules; }
		}

		IMap IGame.Map {
			get { return this.Map; }
		}

		
		Time IGame.StartTime {
			get { return this.StartTime; }
		}
		
		public IMode Mode {
			get { return this.getMode(); }
		}
		public object ModeInfo {
			get { return this.Mode.ModeInfo; }
		}

		IRand IGame.Rand {
			get { return this.App.Rand; }
		}

		// Call these to modify all the stats
		void TankyTank.Modes.IGame.AddKill(int player, int team) {
			// Stats for a player that no longer exists are dropped. The team is only touched when
			// teams exist, and the team index is not checked.
			if(Players.Exists(player))
				Players[player].Kills ++;
			if(Teams.Count > 0)
				Teams[team].Kills ++;
		}
		void TankyTank.Modes.IGame.AddDeath(int player, int team) {
			if(Players.Exists(player))
				Players[player].Deaths ++;
			if(Teams.Count > 0)
				Teams[team].Deaths ++;
		}
		void TankyTank.Modes.IGame.AddOops(int player, int team) {
			if(Players.Exists(player))
				Players[player].Oops ++;
			if(Teams.Count > 0)
				Teams[team].Oops ++;
		}
		void TankyTank.Modes.IGame.AddPoints(int player, int team, int points) {
			if(Players.Exists(player))
				Players[player].Score += points;
			if(Teams.Count > 0)
				Teams[team].Score += points;
		}
		// These only call the score setter
		void TankyTank.Modes.IGame.SetPlayerScore(int player, int score) {
			// Unlike the Add methods, this does not check that the player exists.
			Players[player].Score = score;
		}
		void TankyTank.Modes.IGame.SetTeamScore(int team, int score) {
			if(Teams.Count > 0)
				Teams[team].Score = score;
		}





		/// <summary>
		/// Each object is serialized in order into a single buffer and sent as one message, so the
		/// receiver has to read them back in the same order.
		/// </summary>
		protected virtual void sendUpdate(Channel c, params object[] objs) {
			MemoryStream buffer = new MemoryStream();
			BinaryWriter data = new BinaryWriter(buffer);
			foreach(object o in objs)
				((GenericApp)App).Serializer.BinarySerialize(data, o);
			c.SendMessage(buffer.ToArray());
		}


		// Subclasses can override these
		protected virtual void input() {}
		protected virtual void draw() {}
		protected virtual void update() {}

		protected virtual void updateTankPosition(Tank tank, TankPos pos, TankInput input) {
			tank.SetNewPosition(pos);
			tank.SetNewInput(input);
		}

		protected virtual void updateBulletPosition(Bullet bullet, BulletPosUpdate up) {
			bullet.HandlePosUpdate(up);
		}


		/// <summary>
		/// Returns true if the victim tank still exists. The damage is only worked out and stored
		/// on the bullet; it is not applied here. A null bullet just reports whether the victim
		/// exists.
		/// </summary>
		protected virtual bool updateTankImpact(Bullet bullet, BulletType type, int sourceTank, int victimID, int sourcePlayer, int sourceTeam, Direction relativeVictimLoc, double powerupFactor) {
			#region Normal implementation

			if(Tanks.Exists(victimID)) {
				Tank victim = Tanks[victimID];

				ImpactZone impactZone = victim.GetRelativeImpactZone(relativeVictimLoc);
				// This is the point on the tank's outline facing the hit, converted from the
				// tank-relative direction back to an absolute one.
				Vector impactLoc = victim.Position.FindPointAtDirection(victim.GetAbsoluteDirection(relativeVictimLoc));

				if(bullet != null) {
					int dmg = CalcTankDamage(victim, bullet.Rules, relativeVictimLoc, powerupFactor, victim.ArmorFactor);
					bullet.SetTankImpact(impactLoc, victim.Location, impactZone, dmg);
				}

				return true;
			}

			#endregion

			// If the impact isn't found, kill the bullet (TankManager told me to do this)
			if(bullet != null && !bullet.Rules.Penetrating) {
				// The client can wait till the server says to kill it...
				Bullets.Remove(bullet.UniqueID);
			}

			return false;
		}

		/// <summary>
		/// Both bullets are marked at the victim's position. The victim bullet is passed false and
		/// the hitting bullet true.
		/// </summary>
		protected virtual bool updateBulletImpact(Bullet bullet, BulletType type, int sourceTank, BulletID victimID, int sourcePlayer, int sourceTeam, double powerupFactor) {
			#region Normal implementation

			if(Bullets.Exists(victimID)) {
				Bullet victim = Bullets[victimID];

				Vector impactLoc = victim.Location;
				victim.SetBulletImpact(impactLoc, false);
				if(bullet != null) {
					bullet.SetBulletImpact(impactLoc, true);
				}

				return true;
			}

			#endregion

			// If the impact isn't found, kill the bullet (TankManager told me to do this)
			if(bullet != null && !bullet.Rules.Penetrating) {
				// The client can wait till the server says to kill it...
				Bullets.Remove(bullet.UniqueID);
			}

			return false;
		}
	}
}
