/*
 * Shows a colour as the button face: the colour is kept as the button's IntColor data, and
 * DrawCenter paints a flat sprite of that colour in place of the usual texture.
 */
using Halfling.Serialization;
using Halfling.Graphics;

using Sprite = Halfling.Graphics.Sprite;
using Vector = Halfling.Geometry.Dim2.Vector;
using IntRect = Halfling.Geometry.Dim2.IntRect;

namespace Halfling.Gui {
	public class ColorButton
		: DataButton<Graphics.IntColor> {

		#region Properties

		[Serial]
		[Optional]
		public System.Drawing.Color Color {
			// Color is a converted view of Data, so writing either one changes both.
			get { return (System.Drawing.Color) Data; }
			set { Data = (Graphics.IntColor) value; }
		}

		#endregion

		#region Construction

		public ColorButton(Display dis, System.Drawing.Color color)
			: this(dis, ButtonSettings.Default, color) {
		}
		public ColorButton(Display dis)
			: this(dis, ButtonSettings.Default) {
		}
		public ColorButton(Display dis, ButtonSettings settings, System.Drawing.Color color)
			: base(dis, settings, (IntColor) color) {
		}
		/// <summary>
		/// Without a colour the button starts from default(IntColor), converted to
		/// System.Drawing.Color for the chained constructor.
		/// </summary>
		public ColorButton(Display dis, ButtonSettings settings)
			: this(dis, settings, (System.Drawing.Color) default(IntColor)) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// The sprite has no texture and a zero offset and source rectangle, so only its colour
		/// reaches the renderer.
		/// </summary>
		protected override void DrawCenter(Display dis, ISprite sprite, Vector scale, IntRect pos) {
			// Draw the color instead of the texture
			GuiRenderer.DrawSprite(dis, new Sprite(null, TextureMode.Point, (IntColor) Color, Vector.Zero, Geometry.Dim2.Rect.Zero), scale, pos, this, 4);
		}

		#endregion

	}
}
