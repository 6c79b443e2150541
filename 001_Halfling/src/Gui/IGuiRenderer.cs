using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Gui
{
    /// <summary>
    /// Draws the pieces of guis. Positions are absolute and already scaled.
    /// </summary>
    public interface IGuiRenderer
    {
        /// <summary>
        /// Draws a sprite filling pos. Tile ids: 0 to 8 the border grid row by row (4 the centre),
        /// 9 a check box, 10 a dropper, 11 a scrollbar paddle, 12 the state sprite.
        /// </summary>
        void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos, IGui gui, int tileID);

        void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IGui gui);

        /// <summary>
        /// Limits further drawing to pos, until the display state is popped.
        /// </summary>
        void Clip(Display dis, Vector scale, IntRect pos, IGui gui);

        /// <summary>
        /// Called for a gui that is not drawn this frame because it is out of view.
        /// </summary>
        void OutOfView(IGui gui);
    }

    /// <summary>
    /// Picks the renderer to use for a gui.
    /// </summary>
    public delegate IGuiRenderer GuiRendererPicker(IGui gui);
}
