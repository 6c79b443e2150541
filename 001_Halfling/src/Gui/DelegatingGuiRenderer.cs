/*
 * Forwards every GUI rendering call to another renderer, which the picker delegate chooses from
 * the gui being drawn.
 */
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Gui
{
	public class DelegatingGuiRenderer : IGuiRenderer
	{
		/// <summary>
		/// Called anew on every draw, clip or out-of-view call, so each control and each call can
		/// reach a different renderer.
		/// </summary>
		private readonly GuiRendererPicker _picker;

		public DelegatingGuiRenderer(GuiRendererPicker picker)
		{
			_picker = picker;
		}

		public void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos, IGui gui, int tileID)
		{
			_picker(gui).DrawSprite(dis, sprite, scale, pos, gui, tileID);
		}

		public void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IGui gui)
		{
			_picker(gui).DrawText(dis, tr, textAppearance, scale, pos, gui);
		}
		
		public void Clip(Display dis, Vector scale, IntRect pos, IGui gui)
		{
			// Clipping goes to the same picker, so a gui's clip and draw calls reach the renderer
			// picked for that gui each time.
			_picker(gui).Clip(dis,scale,pos,gui);
		}

		public void OutOfView(IGui gui)
		{
			_picker(gui).OutOfView(gui);
		}
	}
}
