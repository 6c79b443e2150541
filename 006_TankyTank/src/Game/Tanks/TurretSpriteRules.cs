/*
 * Declares a data-only record for one turret sprite layer; it has no methods, and its readonly
 * fields have no constructor that sets them, so only serialization fills them.
 */
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Timing;


namespace TankyTank.Game.Tanks
{
	/// <summary>
	/// Loaded drawing rule for one turret sprite layer; Optional fields use the given default when
	/// absent.
	/// </summary>
	[AutoSerializable]
	public class TurretSpriteRules
	{

		#region Serialized fields

		[Serial] public readonly Vector Offset;
		[Serial, Optional] public readonly Vector ShadowOffset;

		[Serial] public readonly bool Colorize;
		[Serial] public readonly DepthLevel DepthLevel;
		[Serial] public readonly TurretAnimateMode AnimateMode;
		[Serial] public readonly bool Static;
		[Serial] public readonly bool HighDetail;

		/// <summary>
		/// When absent, DamageLow is 0.0 and DamageHigh is 1.0, so the pair spans 0 to 1.
		/// </summary>
		[Serial, Optional(0.0)] public readonly double DamageLow;
		[Serial, Optional(1.0)] public readonly double DamageHigh;

		[Serial] public readonly DebrisRules Debris;
		[Serial] public readonly AnimatedSprite Animation;
		/// <summary>
		/// Rotating is false when absent.
		/// </summary>
		[Serial, Optional(false)] public readonly bool Rotating;
		[Serial, Optional] public readonly Time RotateInterval;

		#endregion // Serialized fields
	}
}
