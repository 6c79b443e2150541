/*
 * Holds network smoothing settings, all of them both hashed and serialized: a turret update
 * interval, plus per-tank and per-bullet interpolation fractions and "close enough" thresholds.
 * Tanks have velocity and rotation-velocity thresholds; bullets have only position and angle ones.
 */
using Halfling.Auto;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.PortableHashing;

namespace TankyTank.Game
{
	[AutoSerializable, AutoPortableHashable]
	public class NetworkRules
	{
		[PortableHash, Serial]
		public readonly int TurretUpdateInterval;

		[PortableHash, Serial]
		public readonly TankRules Tanks;
		/// <summary>
		/// Sets how strongly tank position and velocity are interpolated, and the distance,
		/// velocity, angle and rotation-velocity thresholds below which a tank counts as matched.
		/// </summary>
		[AutoSerializable, AutoPortableHashable]
		public class TankRules
		{
			[PortableHash, Serial]
			public readonly double PositionInterpolateFraction;
			[PortableHash, Serial]
			public readonly double VelocityInterpolateFraction;
			[PortableHash, Serial]
			public readonly double CloseEnoughDistance;
			[PortableHash, Serial]
			public readonly double CloseEnoughVelocity;
			[PortableHash, Serial]
			public readonly Angle CloseEnoughAngle;
			[PortableHash, Serial]
			public readonly double CloseEnoughRotVelocity;
		}

		[PortableHash, Serial]
		public readonly BulletRules Bullets;
		/// <summary>
		/// Works like TankRules for bullets, but has no velocity or rotation-velocity fields.
		/// </summary>
		[AutoSerializable, AutoPortableHashable]
		public class BulletRules
		{
			[PortableHash, Serial]
			public readonly double PositionInterpolateFraction;
			[PortableHash, Serial]
			public readonly double CloseEnoughDistance;
			[PortableHash, Serial]
			public readonly Angle CloseEnoughAngle;
		}
	}
}
