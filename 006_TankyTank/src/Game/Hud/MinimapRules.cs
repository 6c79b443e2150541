/*
 * Holds read-only minimap settings: pixel size, color, sprites for the radar, screen area, user,
 * friendly, enemy and bullet markers, a cursor, and a scaled background sprite. The class is
 * marked AutoPortableHashable, but its fields carry only Serial.
 */
using System.Drawing;

using Halfling.Auto;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Dim3;
using Halfling.Graphics;
using Halfling.Cursors;

namespace TankyTank.Game.Hud
{
	[AutoSerializable, AutoPortableHashable]
	public class MinimapRules
	{
		[Serial]
		public readonly int Size;
		[Serial]
		public readonly Color Color;
		[Serial]
		public readonly Sprite RadarSprite;
		[Serial]
		public readonly Sprite ScreenSprite;
		[Serial]
		public readonly Sprite UserSprite;
		[Serial]
		public readonly Sprite FriendlySprite;
		[Serial]
		public readonly Sprite EnemySprite;
		[Serial]
		public readonly Sprite BulletSprite;
		[Serial]
		public readonly Cursor Cursor;
		[Serial]
		public readonly Sprite Background;
		[Serial]
		public readonly double BackgroundScale;
	}
}
