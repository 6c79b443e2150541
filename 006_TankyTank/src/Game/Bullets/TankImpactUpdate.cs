using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// Information about a bullet impact of a tank.
	/// </summary>
	[AutoSerializable]
	class TankImpactUpdate
	{
		/// <summary>
		/// The type of the bullet that caused the update.
		/// </summary>
		[Serial]
		public readonly BulletType BulletType;
		/// <summary>
		/// The unique ID of the bullet that caused the update.
		/// </summary>
		[Serial]
		public readonly BulletID BulletID;
		/// <summary>
		/// The unique ID of the tank that was impacted by the bullet.
		/// </summary>
		[Serial]
		public readonly int VictimID;
		/// <summary>
		/// The networking ID of the player who fired the bullet.
		/// </summary>
		[Serial]
		public readonly int SourcePlayer;
		/// <summary>
		/// The team that the bullet belongs to.
		/// </summary>
		[Serial]
		public readonly int SourceTeam;
		/// <summary>
		/// The relative location of the impacted object in relation to the location of the impacted object.
		/// </summary>
		[Serial]
		public readonly Direction RelativeVictimLoc;
		/// <summary>
		/// The powerup factor of the bullet.
		/// </summary>
		[Serial]
		public readonly double PowerupFactor;

		/// <summary>
		/// Constructs a new bullet impact update.
		/// </summary>
		public TankImpactUpdate(BulletType bulletType, BulletID bulletID, int victimID, int sourcePlayer, int sourceTeam, Direction relativeVictimLoc, double powerupFactor)
		{
			// Sent only by the owner of the bullet, once per tank hit.
			this.BulletType = bulletType;
			this.BulletID = bulletID;
			this.VictimID = victimID;
			this.SourcePlayer = sourcePlayer;
			this.SourceTeam = sourceTeam;
			// Side of the victim that was struck, relative to the victim's facing, used for
			// side-based damage.
			this.RelativeVictimLoc = relativeVictimLoc;
			this.PowerupFactor = powerupFactor;
		}
	}
}
