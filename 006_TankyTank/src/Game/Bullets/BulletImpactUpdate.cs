using Halfling.Serialization;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// An update on the impact of a bullet.
	/// </summary>
	[AutoSerializable]
	class BulletImpactUpdate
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
		/// The unique ID of the bullet that was impacted by the bullet.
		/// </summary>
		[Serial]
		public readonly BulletID VictimID;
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
		/// The powerup factor of the bullet.
		/// </summary>
		[Serial]
		public readonly double PowerupFactor;

		/// <summary>
		/// Constructs a new bullet impact update.
		/// </summary>
		public BulletImpactUpdate(BulletType bulletType, BulletID bulletID, BulletID victimID, int sourcePlayer, int sourceTeam, double powerupFactor)
		{
			// The receiver resolves the victim bullet by its ID; the powerup factor is sent along
			// with the hit.
			this.BulletType = bulletType;
			this.BulletID = bulletID;
			this.VictimID = victimID;
			this.SourcePlayer = sourcePlayer;
			this.SourceTeam = sourceTeam;
			this.PowerupFactor = powerupFactor;
		}
	}
}
