/*
 * Captures a tank's full state as one serializable value: identity, ownership, position and input,
 * and timed effect factors with their end times. TankManager.Add passes it to makeTank to build a
 * Tank, and TankManager.GetInitData collects one per live tank. The constructor copies each
 * argument into a read-only field.
 */
using System.Drawing;

using Halfling.Geometry.Dim2;
using Halfling.Random;
using Halfling.Serialization;


namespace TankyTank.Game.Tanks
{

	[AutoSerializable]
	class TankInit
	{

		#region Serialized fields

		[Serial] public readonly int TankID;
		[Serial] public readonly int Type;
		[Serial] public readonly int Owner;
		[Serial] public readonly Color Color;
		[Serial] public readonly int Player;
		[Serial] public readonly int Team;
		[Serial] public readonly TankPos Position;
		[Serial] public readonly TankInput Input;

		[Serial] public readonly int Health;
		[Serial] public readonly int Ammo;
		[Serial] public readonly int NextBulletID;
		[Serial] public readonly int InvisibleUntil;
		[Serial] public readonly double SpeedyFactor;
		[Serial] public readonly int SpeedyUntil;
		[Serial] public readonly double PowerfulFactor;
		[Serial] public readonly int PowerfulUntil;
		[Serial] public readonly double ArmorFactor;
		[Serial] public readonly int ArmoredUntil;
		[Serial] public readonly double GooLevel;
		/// <summary>
		/// A per-tank random source carried with the rest of the state.
		/// </summary>
		[Serial] public readonly CurranRand TankRand;

		#endregion // Serialized fields

		/// <summary>
		/// Parameters follow field order, except that pos maps to Position. Position, Input and
		/// TankRand keep the references passed in, so later changes to a mutable TankInput show
		/// through this object.
		/// </summary>
		public TankInit(
			int tankID, int type, int owner,
			Color color, int player, int team,
			TankPos pos, TankInput input,
			int health, int ammo, int nextBulletID,
			int invisibleUntil,
			double speedyFactor, int speedyUntil,
			double powerfulFactor, int powerfulUntil,
			double armorFactor, int armoredUntil,
			double gooLevel,
			CurranRand tankRand)
		{
			TankID = tankID;
			Type = type;
			Owner = owner;

			Color = color;
			Player = player;
			Team = team;
			Position = pos;
			Input = input;

			Health = health;
			Ammo = ammo;
			NextBulletID = nextBulletID;
			InvisibleUntil = invisibleUntil;
			SpeedyFactor = speedyFactor;
			SpeedyUntil = speedyUntil;
			PowerfulFactor = powerfulFactor;
			PowerfulUntil = powerfulUntil;
			ArmorFactor = armorFactor;
			ArmoredUntil = armoredUntil;
			GooLevel = gooLevel;
			TankRand = tankRand;
		}

	}
}
