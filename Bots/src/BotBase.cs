using System;
using Halfling.Geometry.Dim2;
using TankyTank.AI;
using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;

namespace TankyTank.AIBots
{
	/// <summary>
	/// Drives one tank at a time: picks the nearest enemy it can reach or hit, follows the map's
	/// path towards it, aims ahead of it and fires the turrets that reach it. The settings below
	/// shape the behaviour; subclasses set them.
	/// </summary>
	public abstract class BotBase : IBot
	{
		/// <summary>
		/// Steps between two path searches towards a goal that has not moved, and the fewest steps
		/// between two searches when it moves.
		/// </summary>
		private const int ReplanSteps = 60;
		private const int MovedReplanSteps = 10;

		/// <summary>
		/// The chassis must point this close to the next waypoint before the tank drives forward.
		/// </summary>
		private const double DriveArc = Math.PI / 4;

		/// <summary>
		/// Headings within this of the wanted one count as right, so the tank does not wobble.
		/// </summary>
		private const double TurnTolerance = 0.05;

		/// <summary>
		/// Steps of pushing forward without speed before the tank backs off, and how long it backs
		/// off.
		/// </summary>
		private const int StuckSteps = 30;
		private const int BackOffSteps = 20;

		/// <summary>
		/// A chasing tank stops once a turret reaches the target within this share of its range.
		/// </summary>
		private const double HoldRangeShare = 0.6;

		protected readonly IGame game;

		/// <summary>
		/// Whether the tank drives after its target; otherwise it stays at its post and only turns
		/// and fires.
		/// </summary>
		protected bool chase = true;

		/// <summary>
		/// Whether the tank fires at its target.
		/// </summary>
		protected bool attack = true;

		/// <summary>
		/// Enemies further away than this are not noticed; 0 notices them anywhere.
		/// </summary>
		protected double sightRange;

		/// <summary>
		/// When above 0, the tank only chases enemies within this distance of the point where it
		/// spawned, and drives back there when it has none.
		/// </summary>
		protected double guardRadius;

		private ITank tank;
		private Vector home;
		private int targetID = -1;

		private Path path;
		private bool planned;
		private Vector pathGoal;
		private int pathAge;

		private int stuck;
		private int backOff;

		protected BotBase(IGame game)
		{
			this.game = game;
		}

		public void Spawn(ITank tank)
		{
			this.tank = tank;
			home = tank.Location;
			targetID = -1;
			path = null;
			planned = false;
			stuck = 0;
			backOff = 0;
		}

		public void GetInput(ref bool forward, ref bool reverse, ref bool left, ref bool right, ref bool fireMouseLeft, ref bool fireMouseRight, ref Vector aimLoc)
		{
			forward = reverse = left = right = false;
			fireMouseLeft = fireMouseRight = false;

			ITank target = pickTarget();
			targetID = target != null ? target.UniqueID : -1;

			bool hold = false;
			if (target != null)
			{
				aimLoc = leadAim(target);
				hold = canHit(target, HoldRangeShare);
				if (attack)
					fire(target, aimLoc, ref fireMouseLeft, ref fireMouseRight);
			}

			if (target != null && chase && isGuarded(target.Location))
			{
				// Close enough to shoot: stand and turn the front armour towards the target.
				if (hold)
					steer(target.Location, false, ref left, ref right, ref forward);
				else
					driveTo(target.Location, ref forward, ref reverse, ref left, ref right);
			}
			else if ((!chase || guardRadius > 0) && tank.Location.DistanceTo(home) > arriveDistance())
			{
				driveTo(home, ref forward, ref reverse, ref left, ref right);
			}
			else
			{
				path = null;
				planned = false;
				stuck = 0;
			}
		}

		public string GetDebugInfo()
		{
			return "target " + targetID
				+ (path != null ? ", waypoint " + path.CurrentNode : ", no path")
				+ (backOff > 0 ? ", backing off" : "");
		}

		/// <summary>
		/// The nearest noticed enemy that the tank can hit from here, or can reach and may chase.
		/// </summary>
		private ITank pickTarget()
		{
			ITank best = null;
			double bestDist = double.MaxValue;
			foreach (ITank other in game.Tanks)
			{
				if (!isEnemy(other))
					continue;
				double dist = tank.Location.DistanceTo(other.Location);
				if (dist >= bestDist || (sightRange > 0 && dist > sightRange))
					continue;
				bool chaseable = chase && isGuarded(other.Location) && game.Map.CheckPathExists(tank.Location, other.Location);
				if (chaseable || canHit(other, 1.0))
				{
					best = other;
					bestDist = dist;
				}
			}
			return best;
		}

		/// <summary>
		/// Team 0 is no team, so in free-for-all everyone but the tank's own player is an enemy.
		/// Fully invisible tanks are not seen.
		/// </summary>
		private bool isEnemy(ITank other)
		{
			return other.UniqueID != tank.UniqueID && other.Player != tank.Player && other.Health > 0
				&& other.Invisibility != TankInvisibility.Full
				&& (tank.Team == 0 || other.Team != tank.Team);
		}

		private bool isGuarded(Vector loc)
		{
			return guardRadius <= 0 || home.DistanceTo(loc) <= guardRadius;
		}

		/// <summary>
		/// Whether some turret's bullets reach the target within the given share of their range,
		/// with no tall tile in between.
		/// </summary>
		private bool canHit(ITank target, double rangeShare)
		{
			for (int i = 0; i < tank.Rules.Turrets.Length; i++)
				if (inRange(i, target, rangeShare))
					return true;
			return false;
		}

		private bool inRange(int turret, ITank target, double rangeShare)
		{
			Vector from = tank.GetTurretLocation(turret);
			double dist = from.DistanceTo(target.Location);
			TurretRules rules = tank.Rules.Turrets[turret];
			return dist <= rules.Bullet.Range * rangeShare && dist >= rules.Bullet.MinRange
				&& !game.Map.IsTall(new Segment(from, target.Location));
		}

		/// <summary>
		/// Aims where the target will be when the first turret's bullet gets there.
		/// </summary>
		private Vector leadAim(ITank target)
		{
			double speed = tank.Rules.Turrets.Length > 0 ? tank.Rules.Turrets[0].Bullet.Velocity : 0;
			if (speed <= 0)
				return target.Location;
			double time = tank.GetTurretLocation(0).DistanceTo(target.Location) / speed;
			return target.Location + target.Velocity * time;
		}

		/// <summary>
		/// Presses the button of each turret that reaches the target, points at it and has the
		/// ammo for a shot.
		/// </summary>
		private void fire(ITank target, Vector aim, ref bool fireMouseLeft, ref bool fireMouseRight)
		{
			for (int i = 0; i < tank.Rules.Turrets.Length; i++)
			{
				TurretRules rules = tank.Rules.Turrets[i];
				if (!inRange(i, target, 1.0) || tank.Ammo < rules.Ammo)
					continue;
				Vector from = tank.GetTurretLocation(i);
				double dist = from.DistanceTo(target.Location);
				double tolerance = Math.Max(Math.Atan2(target.Position.Radius, dist), TurnTolerance);
				if (tank.GetTurretRot(i).AngularDistanceTo(from.DirectionTo(aim)) > tolerance)
					continue;
				if (rules.FireButton == FireButton.MouseLeft)
					fireMouseLeft = true;
				else if (rules.FireButton == FireButton.MouseRight)
					fireMouseRight = true;
			}
		}

		private double arriveDistance()
		{
			return Math.Max(tank.Position.Radius, game.Map.TileSize.X / 2);
		}

		/// <summary>
		/// Follows a path to the goal, searching again when the goal moves by a tile or the path
		/// grows old. Without a path it heads straight for the goal. A tank that pushes without
		/// moving backs off for a moment and searches again.
		/// </summary>
		private void driveTo(Vector goal, ref bool forward, ref bool reverse, ref bool left, ref bool right)
		{
			pathAge++;
			if (!planned || pathAge > ReplanSteps || (pathAge > MovedReplanSteps && pathGoal.DistanceTo(goal) > game.Map.TileSize.X))
			{
				path = game.Map.FindShortPath(tank.Location, goal);
				planned = true;
				pathGoal = goal;
				pathAge = 0;
			}

			while (path != null && !path.IsFinished && tank.Location.DistanceTo(path.CurrentNode) < arriveDistance())
			{
				Vector reached = path.CurrentNode;
				// A path that cannot see its next tile from the reached one stays put; head
				// straight for the goal until the next search.
				if (path.GetNextNode() == reached)
					path = null;
			}
			Vector waypoint = path != null ? path.CurrentNode : goal;

			if (backOff > 0)
			{
				backOff--;
				reverse = true;
				steer(waypoint, false, ref left, ref right, ref forward);
				return;
			}

			steer(waypoint, true, ref left, ref right, ref forward);

			if (forward && tank.Velocity.Magnitude < tank.Rules.Movement.MaxVelocity / 20)
				stuck++;
			else
				stuck = 0;
			if (stuck > StuckSteps)
			{
				stuck = 0;
				backOff = BackOffSteps;
				planned = false;
			}
		}

		/// <summary>
		/// Turns towards the point, allowing for the spin the chassis keeps without input, and
		/// drives forward when allowed and facing it.
		/// </summary>
		private void steer(Vector point, bool drive, ref bool left, ref bool right, ref bool forward)
		{
			Direction wanted = tank.Location.DirectionTo(point);
			double keep = Math.Min(tank.Rules.Movement.RotFriction, 0.99);
			Direction heading = tank.ChassisRot + (double)tank.RotVelocity * keep / (1 - keep);
			double turn = heading.SignedAngularDistanceTo(wanted);
			if (turn > TurnTolerance)
				right = true;
			else if (turn < -TurnTolerance)
				left = true;
			forward = drive && tank.ChassisRot.AngularDistanceTo(wanted) < DriveArc;
		}
	}
}
