/*
 * Describes the look of the HUD's own bars and of the bars drawn for each tank, as read-only data
 * that is deserialized once. Health, Ammo and the two reload bars use HudBarRules, which adds
 * screen alignment. The four Tank* bars use the plain BarRules, with no alignment. The nested
 * enums give the choices for bar growth direction, color ramp and alignment.
 */
using Halfling.Auto;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Timing;

namespace TankyTank.Game.Hud
{
	[AutoSerializable, DeserializeOnce, AutoPortableHashable]
	public class HudRules
	{
		public enum ExpandMode { Horizontal, Vertical }
		public enum ColorizeMode { None, RedToYellowToGreen, BlackToWhite }
		public enum HAlignment { Left, Center, Right }
		public enum VAlignment { Top, Center, Bottom }

		/// <summary>
		/// The class is marked AutoPortableHashable, yet none of its fields carries PortableHash;
		/// they are only serialized.
		/// </summary>
		[Serial]
		public readonly HudBarRules Health;
		[Serial]
		public readonly HudBarRules Ammo;
		[Serial]
		public readonly HudBarRules ReloadPrimary;
		[Serial]
		public readonly HudBarRules ReloadSecondary;

		[Serial]
		public readonly BarRules TankHealth;
		[Serial]
		public readonly BarRules TankAmmo;
		[Serial]
		public readonly BarRules TankReloadPrimary;
		[Serial]
		public readonly BarRules TankReloadSecondary;

		/// <summary>
		/// Holds the sprites, the flash settings, the offsets, the growth direction and the color
		/// ramp shared by every bar.
		/// </summary>
		[AutoSerializable, DeserializeOnce]
		public class BarRules
		{
			[Serial]
			public readonly Sprite ForegroundFull;
			[Serial]
			public readonly Sprite ForegroundPartial;
			[Serial]
			public readonly Sprite Background;
			[Serial]
			public readonly Sprite BackgroundFlash;
			[Serial]
			public readonly double FlashThreshold;
			[Serial]
			public readonly Time FlashInterval;
			[Serial]
			public readonly Vector ForegroundOffset;
			[Serial]
			public readonly Vector BackgroundOffset;
			[Serial]
			public readonly ExpandMode ExpandMode;
			[Serial]
			public readonly ColorizeMode ColorizeMode;
		}
		/// <summary>
		/// Extends BarRules with a horizontal and a vertical alignment, used for the four HUD bars
		/// above.
		/// </summary>
		[AutoSerializable, DeserializeOnce]
		public class HudBarRules : BarRules
		{
			[Serial]
			public readonly HAlignment HAlignment;
			[Serial]
			public readonly VAlignment VAlignment;
		}
	}
}
