/*
 * Holds an immutable snapshot of a tank's motion and aim: location, velocity, chassis rotation,
 * rotational velocity and aim point. Because every field is read-only, a change means building a
 * new TankPos.
 */
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;


namespace TankyTank.Game.Tanks
{

	[AutoSerializable]
	public class TankPos
	{

		#region Serialized fields

		[Serial] public readonly Vector Location;
		[Serial] public readonly Vector Velocity;
		[Serial] public readonly Direction ChassisRot;
		[Serial] public readonly double RotVelocity;
		[Serial] public readonly Vector AimLoc;

		#endregion // Serialized fields

		public TankPos(
			Vector loc, Vector velocity,
			Direction chassisRot, double rotVelocity,
			Vector aimLoc)
		{
			Location = loc;
			Velocity = velocity;
			ChassisRot = chassisRot;
			RotVelocity = rotVelocity;
			AimLoc = aimLoc;
		}
	}
}
