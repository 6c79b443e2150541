/*
 * Snapshot of a bullet's motion that Bullet.Update sends only for the owner's own live bullet
 * after its input changed. On receipt, HandlePosUpdate overwrites both the owner and local
 * location and direction, plus the distance travelled, from these fields.
 */
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// Position update of a bullet in-game.
	/// </summary>
	[AutoSerializable]
	class BulletPosUpdate
	{
		[Serial]
		public readonly BulletID BulletID;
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
		/// <summary>
		/// Applied through SetNewInput, so the receiver's dirty flag is set only when this differs
		/// from its current input.
		/// </summary>
		[Serial]
		public readonly BulletInput Input;

		public BulletPosUpdate(BulletID bulletID, Vector ownerLoc, Vector localLoc, Direction ownerDirection, Direction localDirection, double distanceTravelled, BulletInput input)
		{
			this.BulletID = bulletID;
			this.OwnerLocation = ownerLoc;
			this.LocalLocation = localLoc;
			this.OwnerDirection = ownerDirection;
			this.LocalDirection = localDirection;
			this.DistanceTravelled = distanceTravelled;
			this.Input = input;
		}
	}
}
