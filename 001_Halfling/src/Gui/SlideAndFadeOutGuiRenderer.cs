using System;
using System.Collections.Generic;
using Halfling.Application;
using Halfling.Geometry.Dim2;
using Matrix = Halfling.Geometry.Dim3.Matrix;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Gui
{
    /// <summary>
    /// This slides and fades out the gui
    /// </summary>
    public class SlideAndFadeOutGuiRenderer : IGuiRenderer
    {
        private enum CallType
        {
            DrawSprite,
            DrawText
        }

        private struct TimeCallParams
        {
            public readonly Time StartTime;
            public readonly CallParams Parameters;

            public TimeCallParams(Time startTime, CallParams parameters)
            {
                StartTime = startTime;
                Parameters = parameters;
            }
        }
        private struct CallParams
        {
            /// <summary>
            /// The type of call this instance is for (the rest of the members might not be valid, or relevant if the type doesn't match)
            /// </summary>
            public CallType CallType { get; private set; }

            /// <summary>
            /// The scale. Valid if CallType is either Text or Sprite.
            /// </summary>
            public Vector Scale { get; private set; }

            /// <summary>
            /// The Display. Valid if CallType is either Text or Sprite.
            /// </summary>
            public Display Display { get; private set; }

            /// <summary>
            /// The TextRenderer. Valid if CallType is Text.
            /// </summary>
            public TextRenderer TextRenderer { get; private set; }

            /// <summary>
            /// The Text appearence settings. Valid if CallType is Text.
            /// </summary>
            public GuiTextSettings TextAppearance { get; private set; }

            /// <summary>
            /// The Position. Valid if CallType is either Text or Sprite.
            /// </summary>
            public IntRect Position { get; private set; }

            /// <summary>
            /// The sprite. Valid if CallType is Sprite.
            /// </summary>
            public ISprite Sprite { get; private set; }

            /// <summary>
            /// The Tile ID. Valid if CallType is Sprite.
            /// </summary>
            public int TileID { get; private set; }

            /// <summary>
            /// The Gui this was called from. Valid if CallType is either Text or Sprite.
            /// </summary>
            public IGui Gui { get; private set; }

            /// <summary>
            /// The Clipper currently in place.
            /// </summary>
            public IntRect? Clipper { get; private set; }

            /// <summary>
            /// Make an instance for the DrawSpriteCalls.
            /// </summary>
            /// <param name="dis"></param>
            /// <param name="sprite"></param>
            /// <param name="scale"></param>
            /// <param name="pos"></param>
            /// <param name="clipper"></param>
            /// <param name="gui"></param>
            /// <param name="tileID"></param>
            /// <returns></returns>
            public static CallParams MakeDrawSpriteParams(Display dis, ISprite sprite, Vector scale, IntRect pos, IntRect? clipper, IGui gui, int tileID)
            {
                return new CallParams
                {
                    CallType = CallType.DrawSprite,
                    Display = dis,
                    Position = pos,
                    Scale = scale,
                    Sprite = sprite,
                    TileID = tileID,
                    Gui = gui,
                    Clipper = clipper
                };
            }
            /// <summary>
            /// Make an instance for the DrawTextCalls.
            /// </summary>
            /// <param name="dis"></param>
            /// <param name="tr"></param>
            /// <param name="textAppearance"></param>
            /// <param name="scale"></param>
            /// <param name="pos"></param>
            /// <param name="clipper"></param>
            /// <param name="gui"></param>
            public static CallParams MakeDrawTextParams(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IntRect? clipper, IGui gui)
            {
                return new CallParams
                {
                    CallType = CallType.DrawText,
                    Scale = scale,
                    Display = dis,
                    TextRenderer = tr,
                    TextAppearance = textAppearance,
                    Position = pos,
                    Gui = gui,
                    Clipper = clipper
                };
            }
        }

        /// <summary>
        /// Keeps every recorded call in draw order, and indexes the list nodes by gui so that all
        /// of one gui's calls can be dropped at once without scanning the list.
        /// </summary>
        private class CallStore : IEnumerable<CallParams>
        {
            private readonly LinkedList<CallParams> _items = new LinkedList<CallParams>();
            private readonly Dictionary<IGui, List<LinkedListNode<CallParams>>> _guis = new Dictionary<IGui, List<LinkedListNode<CallParams>>>();

            public void Add(IGui gui, CallParams item)
            {
                _items.AddLast(item);
                LinkedListNode<CallParams> newNode = _items.Last;
                if (!_guis.ContainsKey(gui))
                    _guis.Add(gui, new List<LinkedListNode<CallParams>>());
                _guis[gui].Add(newNode);
            }

            public void Remove(IGui gui)
            {
                if (_guis.ContainsKey(gui))
                {
                    List<LinkedListNode<CallParams>> nodes = _guis[gui];
                    _guis.Remove(gui);
                    foreach (var node in nodes)
                        _items.Remove(node);
                }
            }

            public IEnumerator<CallParams> GetEnumerator()
            {
                return _items.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private readonly Clock _clock;
        private readonly IRand _rand;
        private readonly Vector _slideOffset;
        private readonly Time _slideDuration;
        private readonly Time _fadeDuration;
        private readonly Time _timeVariance;
        private readonly IGuiRenderer _nextRenderer;

        private CallStore _prevCalls = new CallStore();
        private CallStore _curCalls = new CallStore();

        private readonly LinkedList<TimeCallParams> _callsToMake = new LinkedList<TimeCallParams>();

        /// <summary>
        /// Makes a new one.
        /// </summary>
        /// <param name="clock"></param>
        /// <param name="rand"></param>
        /// <param name="slideOffset"></param>
        /// <param name="slideDuration"></param>
        /// <param name="fadeDuration"></param>
        /// <param name="timeVariance"></param>
        /// <param name="nextRenderer"></param>
        public SlideAndFadeOutGuiRenderer(Controller con, Display dis, Clock clock, IRand rand, Vector slideOffset, Time slideDuration, Time fadeDuration, Time timeVariance, IGuiRenderer nextRenderer)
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
            con.DrawEnded += OnFrameEnding;
        }

        public virtual void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos, IGui gui, int tileID)
        {
            if (gui == null)
                throw new ArgumentNullException("gui");
            _nextRenderer.DrawSprite(dis, sprite, scale, pos, gui, tileID);
            // Drawing a gui again this frame cancels any pending fade-out for it from the last
            // frame.
            _prevCalls.Remove(gui);
            _curCalls.Add(gui, CallParams.MakeDrawSpriteParams(dis, sprite, scale, pos, dis.State.Clipper, gui, tileID));
        }

        public virtual void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IGui gui)
        {
            if (gui == null)
                throw new ArgumentNullException("gui");
            _nextRenderer.DrawText(dis, tr, textAppearance, scale, pos, gui);
            _prevCalls.Remove(gui);
            _curCalls.Add(gui, CallParams.MakeDrawTextParams(dis, tr, textAppearance, scale, pos, dis.State.Clipper, gui));
        }

        public virtual void Clip(Display dis, Vector scale, IntRect pos, IGui gui)
        {
            _nextRenderer.Clip(dis, scale, pos, gui);
        }

        public void OutOfView(IGui gui)
        {
            if (gui == null)
                throw new ArgumentNullException("gui");
            // A gui that leaves view on purpose is dropped from the previous frame's store, so it
            // disappears at once rather than fading.
            _prevCalls.Remove(gui);
            _nextRenderer.OutOfView(gui);
        }

        /// <summary>
        /// Reset the renderer (e.g. removing all the fading)
        /// </summary>
        public void Reset()
        {
            // Drops both stores, so no gui that vanishes now will fade; calls already fading carry
            // on until they finish.
            _prevCalls = new CallStore();
            _curCalls = new CallStore();
        }

        private void OnFrameEnding(object sender, EventArgs e)
        {
            // Anything still in the previous frame's store was not drawn again this frame, so its
            // gui has gone; each of its calls starts fading now, shifted by a random offset in
            // [-variance, variance] so that pieces do not vanish in lockstep.
            foreach (CallParams p in _prevCalls)
            {
                Time time = (_rand != null ? _rand.Time(-_timeVariance, _timeVariance) : new Time());
                _callsToMake.AddLast(new TimeCallParams(_clock.Time + time, p));
            }
            // Swap the stores: this frame's calls become the ones checked next frame, and a fresh
            // store collects the new calls.
            _prevCalls = _curCalls;
            _curCalls = new CallStore();

            Display dis = ((Controller)sender).Display;
            using (dis.PushState())
            {
                // Fading calls are replayed in screen space, so the transforms are reset inside a
                // pushed state that is restored after the loop.
                dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
                dis.State.ViewTransform = Matrix.Identity;
                dis.State.WorldTransform = Matrix.Identity;

                // Nodes are collected and removed after the walk, because removing a node while
                // stepping to node.Next would lose the position.
                List<LinkedListNode<TimeCallParams>> toRemove = new List<LinkedListNode<TimeCallParams>>();
                for (LinkedListNode<TimeCallParams> node = _callsToMake.First; node != null; node = node.Next)
                {
                    TimeCallParams p = node.Value;
                    // A call is finished once both the slide and the fade have run their full
                    // length from its start time.
                    if (_clock.Time > p.StartTime + Time.Max(_slideDuration, _fadeDuration))
                    {
                        toRemove.Add(node);
                        continue;
                    }

                    CallParams a = p.Parameters;
                    switch (a.CallType)
                    {
                        case CallType.DrawSprite:
                            Sprite s = new Sprite(a.Sprite) { Color = GetColor(a.Sprite.Color, p.StartTime) };
                            // The clipper saved with the call slides along with the content, so
                            // the clipped area stays over what is drawn.
                            dis.State.Clipper = GetPosition(a.Clipper, p.StartTime);
                            _nextRenderer.DrawSprite(a.Display, s, a.Scale,
                                GetPosition(a.Position, p.StartTime), a.Gui, a.TileID);
                            break;
                        case CallType.DrawText:
                            // The text renderer is shared with live drawing, so its colour is
                            // tinted only for this call and then put back.
                            IntColor oldColor = a.TextRenderer.Color;
                            a.TextRenderer.Color = GetColor(oldColor, p.StartTime);
                            dis.State.Clipper = GetPosition(a.Clipper, p.StartTime);
                            _nextRenderer.DrawText(a.Display, a.TextRenderer, a.TextAppearance, a.Scale,
                                GetPosition(a.Position, p.StartTime), a.Gui);
                            a.TextRenderer.Color = oldColor;
                            break;
                    }
                }
                foreach (LinkedListNode<TimeCallParams> node in toRemove)
                    _callsToMake.Remove(node);
            }
        }

        /// <summary>
        /// Gets the position of the rectangle for the given <paramref name="startTime"/>
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        protected virtual IntRect GetPosition(IntRect pos, Time startTime)
        {
            return new IntRect((System.Drawing.Point)GetLoc(pos.Location, startTime), pos.Size);
        }

        /// <summary>
        /// Gets the position of the rectangle for the given <paramref name="startTime"/>
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        protected virtual IntRect? GetPosition(IntRect? pos, Time startTime)
        {
            if (pos.HasValue)
                return new IntRect((System.Drawing.Point)GetLoc(pos.Value.Location, startTime), pos.Value.Size);
            else
                return null;
        }

        /// <summary>
        /// Gets the position of the location at the given time.
        /// </summary>
        /// <param name="loc"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        protected virtual Vector GetLoc(Vector loc, Time startTime)
        {
            Vector dest = loc + _slideOffset;
            // The slide is delayed so that it ends together with the fade. For example, with a 1s
            // fade and a 0.4s slide, the slide starts 0.6s after the start time.
            Time delayTime = Time.Max(_fadeDuration - _slideDuration, Time.Zero);
            startTime += delayTime;
            if (_clock.Time < startTime)
                return loc;
            if (_clock.Time < startTime + _slideDuration)
            {
                // Linear blend from loc to loc plus the offset. Weight is 0 at the start of the
                // slide and approaches 1 at its end.
                double weight = (_clock.Time - startTime) / _slideDuration;
                return dest * weight + loc * (1-weight);
            }
            else
                return dest;
        }

        /// <summary>
        /// Gets the color of the color at the given time.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        protected virtual IntColor GetColor(IntColor color, Time startTime)
        {
            // The fade is delayed by however much longer the slide is than the fade, so that both
            // end at the same time.
            Time delayTime = Time.Max(_slideDuration - _fadeDuration, Time.Zero);
            startTime += delayTime;
            if (_clock.Time < startTime)
                return color;
            if (_clock.Time < startTime + _fadeDuration)
            {
                double weight = (_clock.Time - startTime) / _fadeDuration;
                if (weight < 0)
                    weight = 0;
                else if (weight > 1)
                    weight = 1;
                // Only the alpha is scaled. For example, weight 0.25 gives alpha (byte)191, and R,
                // G and B are kept.
                IntColor mult = new IntColor((byte)((1d - weight) * (double)255), 255, 255, 255);
                return color * mult;
            }
            else
                return new IntColor(0, color.R, color.G, color.B);
        }
    }
}
