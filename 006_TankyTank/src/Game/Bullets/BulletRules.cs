using System;
using System.Linq;
using Halfling.Auto;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using TankyTank.Game.Effects;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// Describes all of the variable properties of a Bullet.
	/// </summary>
	[AutoSerializable]
	public class BulletRules
	{
		#region Fields

		/// <summary>
		/// The radius of the bullet's hitbox.
		/// </summary>
		[Serial, Hashable]
		public readonly double Radius;


		/// <summary>
		/// The velocity of the bullet.
		/// </summary>
		[Serial, Hashable]
		public readonly double Velocity;
		
		/// <summary>
		/// The rotational velocity of a bullet.
		/// </summary>
		[Serial, Hashable]
		public readonly double RotVelocity;
	
		/// <summary>
		/// The range of the bullet.
		/// </summary>
		[Serial, Hashable]
		public readonly double Range;
		
		/// <summary>
		/// The minimum distance to travel before hitting another bullet.
		/// </summary>
		[Serial, Hashable]
		public readonly double MinRange;


		/// <summary>
		/// The damage inflicted by each hit of the bullet.
		/// </summary>
		[Serial, Hashable]
		public readonly int Damage;

		/// <summary>
		/// The area of effect of a bullet's special power, if any.
		/// </summary>
		[Serial, Hashable]
		public readonly double AreaOfEffect;

		/// <summary>
		/// The factor of damage of area-of-effect splash damage.
		/// </summary>
		[Serial, Hashable]
		public readonly double AreaDamageFactor;

		/// <summary>
		/// The effect of GOO damage from the bullet's effect (0 = no GOO).
		/// </summary>
		[Serial, Hashable, Optional(0.0)]
		public readonly double GooEffect;


		/// <summary>
		/// Indicates whether or not the bullet is stopped upon contact with a tank or terrain.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool Penetrating;

		/// <summary>
		/// Indicates whether or not the bullet causes the crash effect upon contact with the hull of a tank.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool Crashing;
		
		/// <summary>
		/// Indicates whether or not the bullet gets decremented upon death.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool PreciselyRanged;		

		/// <summary>
		/// Indicates whether or not the bullet flies above the terrain.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool High;

		
		/// <summary>
		/// Indicates whether or not the bullet can hit the team's tank.
		/// </summary>
		[Serial, Hashable, Optional(true)]
		public readonly bool SelfLethal;
		
		/// <summary>
		/// The distance between the bullet's spawner and the bullet at which self-collision begins.
		/// </summary>
		[Serial, Hashable, Optional(0)]
		public readonly double SelfCollisionDistance;
		
		/// <summary>
		/// Indicates whether or not the bullet is displayed on the radar.
		/// </summary>
		[Serial, Hashable, Optional(true)]
		public readonly bool ShowOnRadar;


		/// <summary>
		/// Indicates whether or not the bullet can intercept other bullets.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool Intercepting;
		
		/// <summary>
		/// Indicates whether or not the bullet can be intercepted.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool Interceptable;


		/// <summary>
		/// The amount of bullet redirection per bullet collision.
		/// </summary>
		[Serial, Hashable, Optional(0.0)]
		public readonly double Kick;


		/// <summary>
		/// The number of update ticks between oscillations of the bullet's rotational velocity (sidewinder bullets only).
		/// </summary>
		[Serial, Hashable, Optional(0)]
		public readonly int SidewinderInterval;
		
		/// <summary>
		/// The rotational velocity at a sidewinder wave peak (sidewinder bullets only).
		/// </summary>
		[Serial, Hashable, Optional(0.0)]
		public readonly double SidewinderRotVelocity;
		
		/// <summary>
		/// The seek mode used by seeker & follower bullets.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly BulletSeekMode SeekMode;

		/// <summary>
		/// The acceptable seek error (seeker and weak follower bullets only).
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly Angle SeekConeSatisfied;
		
		/// <summary>
		/// The cone in which heat-seeking bullets can find their target.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly Angle HeatSeekCone;

		/// <summary>
		/// The range of heat-seeking bullets.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly double HeatSeekRange;

		/// <summary>
		/// Indicates whether or not heat-seeking bullets will be reoriented toward friendly tanks.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly bool HeatSeekFriendlies;

		/// <summary>
		/// Indicates whether or not heat-seeking bullets will be reoriented toward enemy tanks.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly bool HeatSeekEnemies;

		/// <summary>
		/// Indicates whether or not heat-seeking bullets will be reoriented toward invisible enemy tanks.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly bool HeatSeekInvisible;


		/// <summary>
		/// Indicates whether or not the bullet can lead other bullets.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool Leader;

		/// <summary>
		/// Indicates whether or not the bullet can be led by other bullets.
		/// </summary>
		[Serial, Hashable, Optional(false)]
		public readonly bool Follower;

		/// <summary>
		/// The seek cone of the follower bullet.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly Angle FollowSeekCone;

		/// <summary>
		/// The seek range of the follower bullet.
		/// </summary>
		[Serial, Hashable, Optional]
		public readonly double FollowSeekRange;


		/// <summary>
		/// The general graphics rules.
		/// </summary>
		[Serial]
		public readonly GraphicsRules Graphics;

		/// <summary>
		/// The impact effect rules.
		/// </summary>
		[Serial]
		public readonly ImpactEffectsRules ImpactEffects;

		/// <summary>
		/// Overrides the damage used to scale impact effects (-1 = no override).
		/// </summary>
		[Serial, Optional(-1)]
		public readonly int OverrideEffectDamageScaling;

		/// <summary>
		/// Indicates whether or not impact effects are oriented along the bullet's direction.
		/// </summary>
		[Serial, Optional(false)]
		public readonly bool BulletRelativeEffectOrientation;

		#endregion



		#region Methods

		/// <summary>
		/// Gets the effect hash.
		/// </summary>
		public override int GetHashCode()
		{
			// Only fields marked Hashable feed the hash, so graphics and effect settings do not
			// change it.
			return AutoHasher.HashAttributedObject(this);
		}

		#endregion

		/// <summary>
		/// Nested rules are serialized with the parent but are not marked Hashable, so they take no
		/// part in GetHashCode.
		/// </summary>
		[AutoSerializable]
		public class GraphicsRules
		{
			/// <summary>
			/// A set of sprites associated with this bullet rule.
			/// </summary>
			[Serial]
			public readonly BulletSpriteRules[] BulletSprites;
		}


		[AutoSerializable]
		public class ImpactEffectsRules
		{
			/// <summary>
			/// The typical damage amount to use when calculating particle amount.
			/// </summary>
			[Serial]
			public readonly int TypicalDamageGFX;

			/// <summary>
			/// The typical damage amount to use when calculating sound volume.
			/// </summary>
			[Serial]
			public readonly int TypicalDamageSFX;

			/// <summary>
			/// The sprite effect when hitting front of a tank.
			/// </summary>
			[Serial]
			public readonly SpecialEffectRules Front;
			
			/// <summary>
			/// The sprite effect when hitting side of a tank.
			/// </summary>
			[Serial]
			public readonly SpecialEffectRules Side;
			
			/// <summary>
			/// The sprite effect when hitting behind a tank or a wall.
			/// </summary>
			[Serial]
			public readonly SpecialEffectRules Rear;
		}
	}
}
