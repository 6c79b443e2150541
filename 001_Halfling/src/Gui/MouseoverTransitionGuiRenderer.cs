using System;
using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Gui
{
    /// <summary>
    /// Decorator over another renderer: when the sprite drawn for a piece of a gui changes, for
    /// example because the mouse moved over it, the old sprite fades out while the new one fades
    /// in, instead of switching at once.
    /// </summary>
    public class MouseoverTransitionGuiRenderer : IGuiRenderer
    {
        private readonly Clock _clock;
        private readonly IRand _rand;
        private readonly Time _transitionDuration;
        private readonly Time _timeVariance;
        private readonly IGuiRenderer _nextRenderer;

        /// <summary>
        /// The sprites last drawn per gui and tile id. Guis not drawn during a frame are dropped
        /// when it ends, so a gui that comes back starts without a transition.
        /// </summary>
        private readonly Dictionary<IGui, Dictionary<int, TileInfo>> _renderedGuis = new Dictionary<IGui, Dictionary<int, TileInfo>>();
        private readonly HashSet<IGui> _renderedThisFrame = new HashSet<IGui>();

        private class TileInfo
        {
            public ISprite Current;
            public ISprite Previous;
            public bool Transitioning;
            public Time StartTime;
        }

        ///<summary>
        /// Creates a new MouseoverTransitionGuiRenderer.
        ///</summary>
        ///<param name="dis">The Display whose frames end the bookkeeping of undrawn guis.</param>
        ///<param name="clock">The Clock used to time the transitions.</param>
        ///<param name="rand">Randomizes each transition's start within the variance. May be null.</param>
        ///<param name="transitionDuration">How long a cross-fade takes.</param>
        ///<param name="timeVariance">How much earlier or later than the change a cross-fade may start.</param>
        ///<param name="nextRenderer">The next renderer in the chain.</param>
        public MouseoverTransitionGuiRenderer(Display dis, Clock clock, IRand rand, Time transitionDuration, Time timeVariance, IGuiRenderer nextRenderer)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");
            if (clock == null)
                throw new ArgumentNullException("clock");
            if (nextRenderer == null)
                throw new ArgumentNullException("nextRenderer");

            _clock = clock;
            _rand = rand;
            _transitionDuration = transitionDuration;
            _timeVariance = timeVariance;
            _nextRenderer = nextRenderer;

            dis.FrameEnding += OnFrameEnding;
        }

        public virtual void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos, IGui gui, int tileID)
        {
            if (gui == null)
                throw new ArgumentNullException("gui");

            TileInfo info = GetTileInfo(gui, tileID, sprite);
            // Sprites are compared by value, so a sprite rebuilt each frame with the same
            // settings does not restart the transition.
            if (!Equals(info.Current, sprite))
            {
                Time variance = _rand == null ? Time.Zero : _rand.Time(-_timeVariance, _timeVariance);
                info.Previous = info.Current;
                info.Current = sprite;
                info.StartTime = _clock.Time + variance;
                info.Transitioning = _transitionDuration > Time.Zero;
            }

            double progress = 1;
            if (info.Transitioning)
            {
                progress = (_clock.Time - info.StartTime) / _transitionDuration;
                if (progress >= 1)
                {
                    info.Transitioning = false;
                    info.Previous = null;
                }
            }

            if (!info.Transitioning)
            {
                _nextRenderer.DrawSprite(dis, sprite, scale, pos, gui, tileID);
                return;
            }

            // A start in the future, from the variance, keeps the old sprite fully shown.
            if (progress < 0)
                progress = 0;
            if (info.Previous != null)
                _nextRenderer.DrawSprite(dis, GetFaded(info.Previous, 1 - progress), scale, pos, gui, tileID);
            if (sprite != null)
                _nextRenderer.DrawSprite(dis, GetFaded(sprite, progress), scale, pos, gui, tileID);
        }

        public virtual void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IGui gui)
        {
            _nextRenderer.DrawText(dis, tr, textAppearance, scale, pos, gui);
        }

        public virtual void Clip(Display dis, Vector scale, IntRect pos, IGui gui)
        {
            _nextRenderer.Clip(dis, scale, pos, gui);
        }

        public void OutOfView(IGui gui)
        {
            _nextRenderer.OutOfView(gui);
        }

        /// <summary>
        /// Returns a copy of the sprite with its alpha multiplied by the given factor.
        /// </summary>
        protected virtual ISprite GetFaded(ISprite sprite, double factor)
        {
            IntColor mod = new IntColor((byte)(factor * 255), 255, 255, 255);
            return new Sprite(sprite) { Color = sprite.Color * mod };
        }

        /// <summary>
        /// Gets the record of a gui's tile. A new record starts with the given sprite and no
        /// transition, so a gui appears without fading.
        /// </summary>
        private TileInfo GetTileInfo(IGui gui, int tileID, ISprite sprite)
        {
            _renderedThisFrame.Add(gui);

            Dictionary<int, TileInfo> tiles;
            if (!_renderedGuis.TryGetValue(gui, out tiles))
            {
                tiles = new Dictionary<int, TileInfo>();
                _renderedGuis.Add(gui, tiles);
            }

            TileInfo info;
            if (!tiles.TryGetValue(tileID, out info))
            {
                info = new TileInfo { Current = sprite };
                tiles.Add(tileID, info);
            }

            return info;
        }

        /// <summary>
        /// Forgets the guis not drawn during the frame that is ending.
        /// </summary>
        private void OnFrameEnding(object sender, EventArgs e)
        {
            List<IGui> removeGui = new List<IGui>();
            foreach (IGui gui in _renderedGuis.Keys)
            {
                if (!_renderedThisFrame.Contains(gui))
                    removeGui.Add(gui);
            }

            foreach (IGui gui in removeGui)
                _renderedGuis.Remove(gui);

            _renderedThisFrame.Clear();
        }
    }
}
