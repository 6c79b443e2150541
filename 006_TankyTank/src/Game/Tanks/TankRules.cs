using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Timing;

using TankyTank.Game.Effects;


namespace TankyTank.Game.Tanks
{
	/// <summary>
	/// Loaded rules of one tank type, an element of the rules file's Tanks list. Fields marked
	/// PortableHash feed the rules hash that host and joiner compare; the name, effects and
	/// graphics do not.
	/// </summary>
	[AutoSerializable, AutoPortableHashable]
	public class TankRules
	{

		#region Serialized fields

		/// <summary>
		/// Shown where a tank type is chosen.
		/// </summary>
		[Serial] public readonly string Name;

		/// <summary>
		/// Radius of the hull against tanks and bullets; TileCollisionRadius is the one used
		/// against tiles and the map edge.
		/// </summary>
		[Serial, PortableHash] public readonly double Radius;
		[Serial, PortableHash] public readonly double TileCollisionRadius;
		[Serial, PortableHash] public readonly double RadarRange;

		/// <summary>
		/// Size of the world area the view shows while this tank is driven.
		/// </summary>
		[Serial, PortableHash] public readonly Vector ViewScale;

		[Serial, PortableHash] public readonly CombatRules Combat;
		[Serial, PortableHash] public readonly MovementRules Movement;
		[Serial, PortableHash] public readonly TurretRules[] Turrets;

		[Serial] public readonly SpecialEffectRules DeathEffect;
		[Serial] public readonly GraphicsRules Graphics;

		#endregion // Serialized fields

		/// <summary>
		/// Compared against squared distances, so range checks need no square root.
		/// </summary>
		public double RadarRangeSquared { get { return RadarRange * RadarRange; } }

		/// <summary>
		/// Health, ammo and the armour that divides the damage of a hit on each zone. Hits within
		/// half of FrontArc of straight ahead strike the front, hits within half of RearArc of
		/// straight behind strike the rear, and the rest strike a side; TopArmor takes blasts
		/// that start inside the hull.
		/// </summary>
		[AutoSerializable, AutoPortableHashable]
		public class CombatRules
		{
			[Serial, PortableHash] public readonly int MaxHealth;
			[Serial, PortableHash] public readonly int MaxAmmo;

			[Serial, PortableHash] public readonly double FrontArmor;
			[Serial, PortableHash] public readonly double SideArmor;
			[Serial, PortableHash] public readonly double RearArmor;
			[Serial, PortableHash] public readonly double TopArmor;

			[Serial, PortableHash] public readonly Angle FrontArc;
			[Serial, PortableHash] public readonly Angle RearArc;
		}

		/// <summary>
		/// Per-update speeds and accelerations; each friction is the share of speed lost per update
		/// or per collision.
		/// </summary>
		[AutoSerializable, AutoPortableHashable]
		public class MovementRules
		{
			[Serial, PortableHash] public readonly double Acceleration;
			[Serial, PortableHash] public readonly double ReverseAcceleration;
			[Serial, PortableHash] public readonly double MaxVelocity;
			[Serial, PortableHash] public readonly double Friction;

			/// <summary>
			/// The tank turns with MovingRotAcceleration while it drives and with
			/// StandingRotAcceleration while it stands.
			/// </summary>
			[Serial, PortableHash] public readonly double MovingRotAcceleration;
			[Serial, PortableHash] public readonly double StandingRotAcceleration;
			[Serial, PortableHash] public readonly double MaxRotVelocity;
			[Serial, PortableHash] public readonly double RotFriction;

			[Serial, PortableHash] public readonly double TankCollisionFriction;
			[Serial, PortableHash] public readonly double DoodadCollisionFriction;
			[Serial, PortableHash] public readonly double TileCollisionFriction;
		}

		/// <summary>
		/// Chassis layers, the track mark left on trackable ground and the two team circles drawn
		/// under the tank, each turning once per its interval.
		/// </summary>
		[AutoSerializable]
		public class GraphicsRules
		{
			[Serial] public readonly ChassisSpriteRules[] ChassisSprites;
			[Serial] public readonly Sprite Tracks;
			[Serial] public readonly Sprite TeamCircle1;
			[Serial] public readonly Time TeamCircle1RotInterval;
			[Serial] public readonly Sprite TeamCircle2;
			[Serial] public readonly Time TeamCircle2RotInterval;
		}
	}
}
