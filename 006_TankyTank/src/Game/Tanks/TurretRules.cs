using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.PortableHashing;
using Halfling.Serialization;

using TankyTank.Game.Bullets;


namespace TankyTank.Game.Tanks
{
	/// <summary>
	/// Loaded rules of one turret of a tank type. Frame counts are in updates; directions and
	/// offsets are relative to the chassis.
	/// </summary>
	[AutoSerializable, AutoPortableHashable]
	public class TurretRules
	{

		#region Serialized fields

		[Serial] public readonly BulletRules Bullet;

		/// <summary>
		/// The mouse button that fires this turret.
		/// </summary>
		[Serial, PortableHash] public readonly FireButton FireButton;

		/// <summary>
		/// Updates from one shot until the turret can fire again.
		/// </summary>
		[Serial, PortableHash] public readonly int FireInterval;

		/// <summary>
		/// A shot fires Burst bullets, the first FireDelay updates after the click and each further
		/// one BurstInterval updates after the one before; every bullet costs Ammo.
		/// </summary>
		[Serial, PortableHash, Optional(0.0)] public readonly double FireDelay;
		[Serial, PortableHash, Optional(1)] public readonly int Burst;
		[Serial, PortableHash, Optional(0.0)] public readonly double BurstInterval;
		[Serial, PortableHash] public readonly int Ammo;

		/// <summary>
		/// The turret aims within Arc, centred on Direction. With LimitToArc, a shot aimed
		/// outside the arc is not fired at all.
		/// </summary>
		[Serial, PortableHash, Optional(false)] public readonly bool LimitToArc;
		[Serial, PortableHash] public readonly Angle Arc;
		[Serial, PortableHash] public readonly Direction Direction;

		/// <summary>
		/// Bullets leave up to half of Spread to either side of the aim.
		/// </summary>
		[Serial, PortableHash, Optional] public readonly Angle Spread;

		[Serial, PortableHash] public readonly Vector TurretOffset;
		[Serial, PortableHash] public readonly Vector BulletOffset;

		/// <summary>
		/// Push given to the tank per bullet, against the firing direction.
		/// </summary>
		[Serial, PortableHash, Optional] public readonly Vector KickbackVelocity;
		[Serial, PortableHash, Optional(0.0)] public readonly double KickbackRotVelocity;

		/// <summary>
		/// Whether the HUD shows this turret's reload bar.
		/// </summary>
		[Serial, Optional(true)] public readonly bool ShowReadiness;

		/// <summary>
		/// Whether the firing effect plays once per burst instead of once per bullet.
		/// </summary>
		[Serial, Optional(false)] public readonly bool EffectOnBurst;

		[Serial] public readonly SoundsRules Sounds;
		[Serial] public readonly GraphicsRules Graphics;

		#endregion // Serialized fields

		/// <summary>
		/// The bullet enters the rules hash through its own hash, which covers only its gameplay
		/// fields.
		/// </summary>
		[PortableHash]
		private int BulletHash { get { return Bullet.GetHashCode(); } }

		[AutoSerializable]
		public class SoundsRules
		{
			[Serial] public readonly Effect Fire;
			[Serial] public readonly Effect NoAmmo;
		}

		[AutoSerializable]
		public class GraphicsRules
		{
			[Serial] public readonly TurretSpriteRules[] TurretSprites;
		}
	}
}
