/*
 * Defines the serializable messages that describe changes to a single tank: position with input,
 * turret aim, damage taken, applied powerups, team change and self-destruct. Each message names
 * its tank by TankID. Each constructor copies its arguments into matching read-only fields, with
 * no checks.
 */
#region Using Statements


using Halfling.Geometry.Dim2;
using Halfling.Serialization;

#endregion // Using Statements


namespace TankyTank.Game.Tanks
{
	#region TankPosUpdate

	/// <summary>
	/// Carries the same TankPos and TankInput types that TankInit uses. Input keeps the reference
	/// passed in, and TankInput's fields are mutable, so later edits to that object show in the
	/// message.
	/// </summary>
	[AutoSerializable]
	class TankPosUpdate
	{

		#region Serialized fields

		[Serial] public readonly int TankID;
		[Serial] public readonly TankPos Position;
		[Serial] public readonly TankInput Input;

		#endregion // Serialized fields

		public TankPosUpdate(int tankID, TankPos pos, TankInput input)
		{
			TankID = tankID;
			Position = pos;
			Input = input;
		}
	}

	#endregion // TankPosUpdate

	#region TankTurretUpdate

	/// <summary>
	/// Sends a new aim location together with an integer interval over which to interpolate toward
	/// it.
	/// </summary>
	[AutoSerializable]
	class TankTurretUpdate
	{

		#region Serialized fields

		[Serial] public readonly int TankID;
		[Serial] public readonly Vector AimLoc;
		[Serial] public readonly int InterpolateInterval;

		#endregion // Serialized fields

		public TankTurretUpdate(int tankID, Vector aimLoc, int interpolateInterval)
		{
			TankID = tankID;
			AimLoc = aimLoc;
			InterpolateInterval = interpolateInterval;
		}
	}

	#endregion // TankTurretUpdate

	#region TankDamageUpdate

	/// <summary>
	/// Besides the damage amount, it records the source player and team, a goo amount as a double,
	/// and a kick vector.
	/// </summary>
	[AutoSerializable]
	class TankDamageUpdate
	{

		#region Serialized fields

		[Serial] public readonly int TankID;
		[Serial] public readonly int SourcePlayer;
		[Serial] public readonly int SourceTeam;
		[Serial] public readonly int Damage;
		[Serial] public readonly double Goo;
		[Serial] public readonly Vector Kick;

		#endregion // Serialized fields

		public TankDamageUpdate(int tankID, int sourcePlayer, int sourceTeam,
			int damage, double goo, Vector kick)
		{
			TankID = tankID;
			SourcePlayer = sourcePlayer;
			SourceTeam = sourceTeam;
			Damage = damage;
			Goo = goo;
			Kick = kick;
		}
	}

	#endregion // TankDamageUpdate

	#region TankApplyPowerupUpdate

	/// <summary>
	/// Speedy, powerful and armored effects each pair a duration with a factor, while invisibility
	/// has only a duration. TankInit holds the matching factor and "Until" fields.
	/// </summary>
	[AutoSerializable]
	class TankApplyPowerupUpdate
	{

		#region Serialized fields

		[Serial] public readonly int TankID;
		[Serial] public readonly int InvisibilityDuration;
		[Serial] public readonly int SpeedyDuration;
		[Serial] public readonly double SpeedyFactor;
		[Serial] public readonly int PowerfulDuration;
		[Serial] public readonly double PowerfulFactor;
		[Serial] public readonly int ArmoredDuration;
		[Serial] public readonly double ArmoredFactor;

		#endregion // Serialized fields

		public TankApplyPowerupUpdate(int tankID,
			int invisibilityDuration,
			int speedyDuration, double speedyFactor,
			int powerfulDuration, double powerfulFactor,
			int armoredDuration, double armoredFactor)
		{
			TankID = tankID;
			InvisibilityDuration = invisibilityDuration;
			SpeedyDuration = speedyDuration;
			SpeedyFactor = speedyFactor;
			PowerfulDuration = powerfulDuration;
			PowerfulFactor = powerfulFactor;
			ArmoredDuration = armoredDuration;
			ArmoredFactor = armoredFactor;
		}
	}

	#endregion // TankApplyPowerupUpdate

	#region TankTeamUpdate

	/// <summary>
	/// Carries only the tank and the team it moves to.
	/// </summary>
	[AutoSerializable]
	class TankTeamUpdate
	{

		#region Serialized fields

		[Serial] public readonly int TankID;
		[Serial] public readonly int NewTeam;

		#endregion // Serialized fields

		public TankTeamUpdate(int tankID, int newTeam)
		{
			TankID = tankID;
			NewTeam = newTeam;
		}
	}

	#endregion // TankTeamUpdate

	#region TankDestructRequest

	/// <summary>
	/// Carries nothing but the tank's ID.
	/// </summary>
	[AutoSerializable]
	class TankDestructRequest
	{
		#region Serialized fields

		[Serial] public readonly int TankID;

		#endregion // Serialized fields

		public TankDestructRequest(int tankID)
		{
			TankID = tankID;
		}
	}

	#endregion // TankDestructRequest
}
