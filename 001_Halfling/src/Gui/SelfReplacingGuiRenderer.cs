using System;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Gui
{
    ///<summary>
    /// A GuiRenderer designed for use with my Guis by forwarding calls to another GuiRenderer.
    ///</summary>
    public class SelfReplacingGuiRenderer : IGuiRenderer
    {
        private readonly GuiRendererPicker _picker;

        ///<summary>
        /// Constructs a new SelfReplacingGuiRenderer
        ///</summary>
        ///<param name="picker">The delegate responsible for picking the next GuiRenderer.</param>
        public SelfReplacingGuiRenderer(GuiRendererPicker picker)
        {
            if (picker == null)
                throw new ArgumentNullException("picker");
            _picker = picker;
        }

        ///<summary>
        /// Draws a sprite.
        ///</summary>
        /// <param name="dis">The Display to draw this sprite to.</param>
        ///<param name="sprite">The sprite.</param>
        ///<param name="scale">The scale.</param>
        ///<param name="pos">The position.</param>
        ///<param name="gui">The gui to render.</param>
        ///<param name="tileID">The tileID of this gui. Is equal to 0 if this gui is not tesselated.</param>
        public virtual void DrawSprite(Display dis, ISprite sprite, Vector scale, 
                                                IntRect pos, IGui gui, int tileID)
        {
            // A new renderer is picked on every call, and it becomes the Control's own renderer,
            // so later draws of that Control skip this forwarder unless the picker returns it
            // again.
            IGuiRenderer nextRenderer = _picker(gui);
            // Gui objects that are not a Control get a pick on every call, since there is nowhere
            // to store one.
            if(gui is Control)
                ((Control) gui).GuiRenderer = nextRenderer;
            nextRenderer.DrawSprite(dis, sprite, scale, pos, gui, tileID);
        }

        ///<summary>
        /// Draws some text.
        ///</summary>
        /// <param name="dis">The Display to draw this sprite to.</param>
        ///<param name="tr">The TextRenderer.</param>
        ///<param name="textAppearance">The appearance of the text.</param>
        ///<param name="scale">The scale.</param>
        ///<param name="pos">The position.</param>
        ///<param name="gui">The gui to render.</param>
        public virtual void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale,
                                        IntRect pos, IGui gui)
        {
            IGuiRenderer nextRenderer = _picker(gui);
            if (gui is Control)
                ((Control)gui).GuiRenderer = nextRenderer;
            nextRenderer.DrawText(dis, tr, textAppearance, scale, pos, gui);
        }

        ///<summary>
        /// Clips the current rendering to a specified window.
        ///</summary>
        /// <param name="dis">The Display to draw this sprite to.</param>
        ///<param name="scale">The scale.</param>
        ///<param name="pos">The window to use to clip. It doesn't have to be in the bounds of this gui.</param>
        ///<param name="gui">The gui to render.</param>
        public virtual void Clip(Display dis, Vector scale, IntRect pos, IGui gui)
        {
            IGuiRenderer nextRenderer = _picker(gui);
            if (gui is Control)
                ((Control)gui).GuiRenderer = nextRenderer;
            nextRenderer.Clip(dis, scale, pos, gui);
        }

        ///<summary>
        /// Called when this Gui is no longer being used.
        ///</summary>
        ///<param name="gui">The Gui that is out of view.</param>
        public void OutOfView(IGui gui)
        {
            // Forwarding happens even here, so the picked renderer can clean up its own state for
            // this gui.
            IGuiRenderer nextRenderer = _picker(gui);
            if (gui is Control)
                ((Control)gui).GuiRenderer = nextRenderer;
            nextRenderer.OutOfView(gui);
        }
    }
}
