/*
 * Drop-down list of colour buttons whose closed face shows the first selected item's colour,
 * falling back to the normal drop button centre when nothing is selected.
 */
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Serialization;

namespace Halfling.Gui {
	public class ColorDropper
		: ListDropper<DataButton<IntColor>, DataBox<IntColor>> {
		#region Construction

		public ColorDropper(Display dis)
			: this(dis, DropButton.DropButtonSettings.Default) {
		}
		public ColorDropper(Display dis, DropButton.DropButtonSettings settings)
			: base(dis, settings) {
		}

		#endregion

		#region Methods

		protected override void DrawCenter(Display dis, ISprite sprite, Vector scale, IntRect pos) {
			// Draw the currently selected item in the middle
			if (Target.SelectedChildren.Count > 0) {
				GuiRenderer.DrawSprite(dis, new Sprite(null, TextureMode.Point, Target.SelectedChildren[0].Data, Vector.Zero, Geometry.Dim2.Rect.Zero), scale, pos, this, 4);
			} else {
				base.DrawCenter(dis, sprite, scale, pos);
			}
		}

		#endregion

	}
}
