using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Gui
{
    ///<summary>
    /// A GuiRenderer that slides and fades in the first time each Gui is rendered.
    ///</summary>
    public class SlideAndFadeInGuiRenderer : IGuiRenderer
    {
        private readonly Clock _clock;
        private readonly IRand _rand;
        private readonly Vector _slideOffset;
        private readonly Time _slideDuration;
        private readonly Time _fadeDuration;
        private readonly Time _timeVariance;
        private readonly IGuiRenderer _nextRenderer;

        /// <summary>
        /// The start time of each gui is kept only while the gui keeps being drawn; OnFrameEnding
        /// drops any gui that was not touched during a frame, so it animates again when it comes
        /// back.
        /// </summary>
        private readonly Dictionary<IGui, GuiInfo> _renderedGuis = new Dictionary<IGui, GuiInfo>();
        private readonly HashSet<IGui> _renderedThisFrame = new HashSet<IGui>();

        ///<summary>
        /// Creates a new SlideAndFadeInGuiRenderer.
        ///</summary>
        ///<param name="dis">The Display to draw this to.</param>
        ///<param name="clock">The Clock used to time events.</param>
        ///<param name="rand">The rand used to randomize the start time for each Gui. May be null.</param>
        ///<param name="slideOffset">The offset from the destination that Guis start from.</param>
        ///<param name="slideDuration">The duration of the slide animation.</param>
        ///<param name="fadeDuration">The duration of the fade animation.</param>
        ///<param name="timeVariance">The variance in the start time for each Gui. A variance of 0 means Guis
        /// will start sliding and fading at the exact moment they are first Rendered.</param>
        ///<param name="nextRenderer">The next Renderer in the chain.</param>
        public SlideAndFadeInGuiRenderer(Display dis, Clock clock, IRand rand, Vector slideOffset, 
                                            Time slideDuration, Time fadeDuration, Time timeVariance,
                                            IGuiRenderer nextRenderer)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");
            if (clock == null)
                throw new ArgumentNullException("clock");
            if (nextRenderer == null)
                throw new ArgumentNullException("nextRenderer");

            _clock = clock;
            _rand = rand;
            _slideOffset = slideOffset;
            _slideDuration = slideDuration;
            _fadeDuration = fadeDuration;
            _timeVariance = timeVariance;
            _nextRenderer = nextRenderer;

            dis.FrameEnding += OnFrameEnding;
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
            if (sprite == null)
                throw new ArgumentNullException("sprite");
            if (gui == null)
                throw new ArgumentNullException("gui");
            
            // Sprites are copied so the fade never changes the caller's sprite.
            var mySprite = new Sprite(sprite) { Color = GetColor(sprite.Color, gui) };

            _nextRenderer.DrawSprite(dis, mySprite, scale, GetPosition(pos, gui), gui, tileID);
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
        public virtual void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance,
                                        Vector scale, IntRect pos, IGui gui)
        {
            if (tr == null)
                throw new ArgumentNullException("tr");
            if (gui == null)
                throw new ArgumentNullException("gui");

            IntColor oldColor = tr.Color;
            tr.Color = GetColor(tr.Color, gui);
            _nextRenderer.DrawText(dis, tr, textAppearance, scale, GetPosition(pos, gui), gui);
            // The caller's TextRenderer color is put back after drawing, because the faded color
            // is set on the shared renderer itself.
            tr.Color = oldColor;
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
            if (gui == null)
                throw new ArgumentNullException("gui");

            _nextRenderer.Clip(dis, scale, GetPosition(pos, gui), gui);
        }

        ///<summary>
        /// Called when this Gui is no longer being used.
        ///</summary>
        ///<param name="gui">The Gui that is out of view.</param>
        public void OutOfView(IGui gui)
        {
            //Make sure a GuiInfo is there
            GetGuiInfo(gui);

            _nextRenderer.OutOfView(gui);
        }

        ///<summary>
        /// Resets this SlideAndFadeInGuiRenderer, if it was previously a Guis start time they will
        /// generate a new start time.
        ///</summary>
        public void Reset()
        {
            // Clearing makes every gui get a new start time and animate again the next time it is
            // drawn.
            _renderedGuis.Clear();
        }

        ///<summary>
        /// Gets the position that should be actually rendered for the specified gui.
        ///</summary>
        ///<param name="pos">The destination position.</param>
        ///<param name="gui">The Gui.</param>
        ///<returns>The position that the sprite *should* be drawn at.</returns>
        protected virtual IntRect GetPosition(IntRect pos, IGui gui)
        {
            return new IntRect((System.Drawing.Point)GetLoc((Vector)pos.Location, gui), pos.Size);
        }

        ///<summary>
        /// Gets the position that should be actually rendered for the specified gui.
        ///</summary>
        ///<param name="loc">The destination location.</param>
        ///<param name="gui">The Gui.</param>
        ///<returns>The location that the sprite *should* be drawn at.</returns>
        protected virtual Vector GetLoc(Vector loc, IGui gui)
        {
            GuiInfo info = GetGuiInfo(gui);

            // Progress is not clamped here. A start time in the future gives progress below 0,
            // which places the gui further out than the offset; for example an offset of (0,50)
            // with progress −0.2 gives a shift of 60.
            if (_clock.Time < info.StartTime + _slideDuration)
            {
                Vector startPoint = loc + _slideOffset;
                // Example: with a slide of 0.5 s and 0.25 s gone, progress is 0.5 and the gui sits
                // halfway between loc+offset and loc.
                double progress = (_clock.Time - info.StartTime)/_slideDuration;
                return (startPoint*(1 - progress)) + (loc*progress);
            }
            return loc;
        }

        ///<summary>
        /// Gets the color to draw the specified Gui with.
        ///</summary>
        ///<param name="color">The color for the sprite/text.</param>
        ///<param name="gui">The Gui.</param>
        ///<returns>The color that should be rendered.</returns>
        protected virtual IntColor GetColor(IntColor color, IGui gui)
        {
            GuiInfo info = GetGuiInfo(gui);

            if (_clock.Time < info.StartTime + _fadeDuration)
            {
                // Alpha is clamped because a start time in the future gives a negative ratio.
                // Example: 0.3 s of a 1 s fade gives alpha 76.
                double alpha = (_clock.Time - info.StartTime)/_fadeDuration;
                if (alpha < 0)
                    alpha = 0;
                else if (alpha > 1)
                    alpha = 1;
                IntColor mod = new IntColor((byte) (alpha*255), 255, 255, 255);
                return color*mod;
            }
            return color;
        }

        ///<summary>
        /// Gets the GuiInfo for the specified Gui.
        ///</summary>
        ///<param name="gui">The Gui.</param>
        ///<returns>The GuiInfo for the specified Gui.</returns>
        private GuiInfo GetGuiInfo(IGui gui)
        {
            _renderedThisFrame.Add(gui);

            GuiInfo info;

            if (_renderedGuis.ContainsKey(gui))
            {
                info = _renderedGuis[gui];
            }
            else
            {
                // With variance v the start lands anywhere in [now−v, now+v]. A negative offset
                // starts the gui partway through its animation.
                Time startOffset = _rand != null ? _rand.Time(-_timeVariance, _timeVariance) : new Time();

                info = new GuiInfo(_clock.Time + startOffset);
                _renderedGuis.Add(gui, info);
            }
                    
            return info;
        }

        ///<summary>
        /// Invoked at the end of each frame to cleanup rendering information.
        ///</summary>
        ///<param name="sender">The Display.</param>
        ///<param name="e">The EventArgs.</param>
        private void OnFrameEnding(object sender, EventArgs e)
        {
            // The keys are copied with ToList first, because removing from a Dictionary while
            // enumerating it throws.
            foreach(IGui key in _renderedGuis.Keys.Where(gui => !_renderedThisFrame.Contains(gui)).ToList())
                _renderedGuis.Remove(key);

            _renderedThisFrame.Clear();
        }

        private struct GuiInfo
        {
            public readonly Time StartTime;

            public GuiInfo(Time startTime)
            {
                StartTime = startTime;
            }
        }
    }
}
