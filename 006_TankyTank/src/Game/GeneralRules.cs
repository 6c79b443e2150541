/*
 * Holds read-only, game-wide tuning values that the Halfling serializer fills in from rules data.
 * The fields fall into two groups. The first group, from UpdatesPerSecond to
 * SelfDestructCheckRadius, carries both PortableHash and Serial. The rest carry only Serial:
 * effect range, colors, cursor, HUD offsets, fade times, alphas, volume, clip buffer and acre
 * size. The class has no methods. MaxEffectsRangeSquared is derived from MaxEffectsRange on every
 * read.
 */
using System.Drawing;

using Halfling;
using Halfling.Auto;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Cursors;
using Halfling.Timing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.PortableHashing;

namespace TankyTank.Game
{
	[AutoSerializable, AutoPortableHashable]
	public class GeneralRules
	{
		[PortableHash, Serial]
		public readonly int UpdatesPerSecond;
		[PortableHash, Serial]
		public readonly int PartialInvisibilityDuration;
		[PortableHash, Serial]
		public readonly double DoodadDropChance;
		[PortableHash, Serial]
		public readonly double MaxGooLevel;
		[PortableHash, Serial]
		public readonly double GooLevelRestoreRate;
		[PortableHash, Serial]
		public readonly double SpawnLogicProximity;
		[PortableHash, Serial]
		public readonly double SmoothVelocityInterpolateFraction;
		[PortableHash, Serial]
		public readonly double SmoothLocationInterpolateFraction;
		[PortableHash, Serial]
		public readonly double SmoothRotationVelocityInterpolateFraction;
		[PortableHash, Serial]
		public readonly double SmoothRotationInterpolateFraction;
		[PortableHash, Serial]
		public readonly double TankLeadVelocityFactor;
		[PortableHash, Serial]
		public readonly double SelfDestructCheckRadius;

		/// <summary>
		/// Carries only Serial, so it sits outside the portable-hash group, unlike the simulation
		/// values above.
		/// </summary>
		[Serial]
		public readonly double MaxEffectsRange;
		/// <summary>
		/// Recomputed on each access. For example, a MaxEffectsRange of 40 gives 1600, which can be
		/// compared directly against a squared distance without taking a square root.
		/// </summary>
		public double MaxEffectsRangeSquared { get { return MaxEffectsRange * MaxEffectsRange; } }

		[Serial]
		public readonly Color BackgroundColor;
		[Serial]
		public readonly Color LetterboxColor;
		[Serial]
		public readonly Cursor ReticleCursor;

		[Serial]
		public readonly double TankInfoVerticalOffset;
		[Serial]
		public readonly double TankNameVerticalOffset;

		[Serial]
		public readonly Time BarInterpolateInterval;

		[Serial]
		public readonly double TankInfoProximityFull;
		[Serial]
		public readonly double TankInfoProximityNone;

		/// <summary>
		/// Both alpha values are bytes, so they are limited to 0–255.
		/// </summary>
		[Serial]
		public readonly byte PartialInvisibilityAlpha;
		[Serial]
		public readonly byte TotalInvisibilityAlpha;

		[Serial]
		public readonly double GlobalEffectVolume;

		[Serial]
		public readonly double DrawClipBuffer;

		[Serial]
		public readonly Effects.SpecialEffectRules TankSpawnEffect;
		[Serial]
		public readonly Time TankSpawnFadeInTime;

		[Serial]
		public readonly Time RoofFadeInTime;
		[Serial]
		public readonly Time RoofFadeOutTime;

		[Serial]
		public readonly Time InvShadowFadeInTime;
		[Serial]
		public readonly Time InvShadowFadeOutTime;
		[Serial]
		public readonly int InvShadowRadius;
		[Serial]
		public readonly double InvShadowThreshold;

		[Serial]
		public readonly int AcreSize;
	}
}
