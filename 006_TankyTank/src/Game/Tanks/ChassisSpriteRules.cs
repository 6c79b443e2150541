/*
 * Holds read-only, serializable rules for one chassis sprite: where it sits, how it is drawn and
 * animated, the damage and armor bands it belongs to, and what debris it throws. DebrisRules is
 * nested inside ChassisSpriteRules through its Debris field. No constructor assigns the fields, so
 * the values come from deserialization or stay at their defaults.
 */
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Timing;

using TankyTank.Game.Effects;


namespace TankyTank.Game.Tanks
{
	[AutoSerializable]
	public class ChassisSpriteRules
	{

		#region Serialized fields

		[Serial] public readonly Vector Offset;
		[Serial, Optional] public readonly Vector ShadowOffset;

		[Serial] public readonly bool Colorize;
		[Serial] public readonly DepthLevel DepthLevel;
		[Serial] public readonly ChassisAnimateMode AnimateMode;
		[Serial] public readonly bool Static;
		[Serial] public readonly bool HighDetail;

		/// <summary>
		/// When omitted, the damage band defaults to 0 through 1. The armor band defaults to -1
		/// through 1, so its default low end sits below the damage band's.
		/// </summary>
		[Serial, Optional(0f)] public readonly double DamageLow;
		[Serial, Optional(1f)] public readonly double DamageHigh;
		[Serial] public readonly bool Goo;
		[Serial, Optional(-1f)] public readonly double ArmorLow;
		[Serial, Optional(1f)] public readonly double ArmorHigh;

		[Serial] public readonly DebrisRules Debris;
		[Serial] public readonly AnimatedSprite Animation;
		/// <summary>
		/// Each of the three rotation flags defaults to false. Each is paired with an optional
		/// interval that has no explicit default.
		/// </summary>
		[Serial, Optional(false)] public readonly bool Rotating;
		[Serial, Optional] public readonly Time RotateInterval;
		[Serial, Optional(false)] public readonly bool Source1Rotating;
		[Serial, Optional] public readonly Time Source1RotateInterval;
		[Serial, Optional(false)] public readonly bool Source2Rotating;
		[Serial, Optional] public readonly Time Source2RotateInterval;

		#endregion // Serialized fields
	}

	[AutoSerializable]
	public class DebrisRules
	{

		#region Serialized fields

		[Serial] public readonly bool CreatesDebris;
		/// <summary>
		/// X and Y are given as Low/High integer pairs. Nothing here checks that Low is not greater
		/// than High.
		/// </summary>
		[Serial] public readonly int XLow;
		[Serial] public readonly int XHigh;
		[Serial] public readonly int YLow;
		[Serial] public readonly int YHigh;
		[Serial] public readonly ParticlePhysicsRules Physics;

		#endregion // Serialized fields
	}
}
