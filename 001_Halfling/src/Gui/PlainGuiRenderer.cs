using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Gui
{
    /// <summary>
    /// Draws gui pieces directly, with no effects. It keeps no state, so one shared instance
    /// serves every gui.
    /// </summary>
    public class PlainGuiRenderer : IGuiRenderer
    {
        /// <summary>
        /// The shared instance.
        /// </summary>
        public static readonly PlainGuiRenderer Instance = new PlainGuiRenderer();

        /// <summary>
        /// Draws the sprite stretched over pos. A null sprite draws nothing.
        /// </summary>
        public void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos, IGui gui, int tileID)
        {
            if (sprite == null)
            {
                return;
            }

            dis.State.SetTo(sprite);
            var quad = new Quad(pos, sprite.Color, sprite.Source, sprite.Source2);
            dis.Draw(ref quad);
        }

        /// <summary>
        /// Draws the text in pos, with the appearance's text scale multiplied by the gui scale.
        /// </summary>
        public void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IGui gui)
        {
            tr.Position = pos;
            tr.XScale = textAppearance.XScale * scale.X;
            tr.YScale = textAppearance.YScale * scale.Y;
            tr.Draw(dis);
        }

        /// <summary>
        /// Narrows the display's clipper to pos, so an enclosing clip still applies.
        /// </summary>
        public void Clip(Display dis, Vector scale, IntRect pos, IGui gui)
        {
            dis.State.IntersectClippers(pos);
        }

        /// <summary>
        /// Nothing is kept per gui, so there is nothing to release.
        /// </summary>
        public void OutOfView(IGui gui)
        {
        }
    }
}
