/*
 * Carries every value a Bullet needs to be rebuilt: Bullet.GetInitData fills it from a live
 * bullet, and the Bullet constructor copies each field back. Any field added here must be handled
 * on both of those sides. The class is marked for automatic serialization, and only the fields
 * tagged Serial take part.
 */
using System.Drawing;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// Dependencies for a new bullet.
	/// </summary>
	[AutoSerializable]
	class BulletInit
	{
		[Serial]
		public readonly BulletID BulletID;
		[Serial]
		public readonly BulletType Type;
		[Serial]
		public readonly int Owner;
		[Serial]
		public readonly Color Color;
		[Serial]
		public readonly int Player;
		[Serial]
		public readonly int Team;
		[Serial]
		public readonly Vector OwnerLocation;
		[Serial]
		public readonly Vector LocalLocation;
		[Serial]
		public readonly Direction OwnerDirection;
		[Serial]
		public readonly Direction LocalDirection;
		[Serial]
		public readonly double DistanceTravelled;
		[Serial]
		public readonly BulletInput Input;
		[Serial]
		public readonly double ActualRange;
		/// <summary>
		/// Holds the bullet's age in frames, not an absolute frame, so the receiver rebuilds
		/// spawnFrame from its own clock. For example, a bullet spawned at frame 100 and packed at
		/// frame 130 gives 30, and a receiver at frame 135 then sets spawnFrame to 105.
		/// </summary>
		[Serial]
		public readonly int SpawnFrameOffset;
		[Serial]
		public readonly int SidewindingOffset;
		[Serial]
		public readonly double PowerupFactor;

		public BulletInit(BulletID bulletID, BulletType type, int owner, Color color, int player, int team, Vector ownerLoc, Vector localLoc, Direction ownerDirection, Direction localDirection, double distanceTravelled, BulletInput input, double actualRange, int spawnFrameOffset, int sidewindingOffset, double powerupFactor)
		{
			this.BulletID = bulletID;
			this.Type = type;
			this.Owner = owner;
			this.Color = color;
			this.Player = player;
			this.Team = team;
			this.OwnerLocation = ownerLoc;
			this.LocalLocation = localLoc;
			this.OwnerDirection = ownerDirection;
			this.LocalDirection = localDirection;
			this.DistanceTravelled = distanceTravelled;
			this.Input = input;
			this.ActualRange = actualRange;
			this.SpawnFrameOffset = spawnFrameOffset;
			this.SidewindingOffset = sidewindingOffset;
			this.PowerupFactor = powerupFactor;
		}
	}
}
