/*
 * Sits in a chain of IGuiRenderer objects: every sprite, text and clip call has its rectangle
 * remapped and is then handed unchanged in all other respects to the next renderer. For each
 * Control it keeps a TerpRect of the control's scaled absolute rectangle; when that target
 * changes, a timed transition starts (offset by optional random variance), and later frames draw
 * at the interpolated rectangle. Each drawn rect is carried from the control's real rectangle onto
 * its animated one with a per-axis mode. State lives only while a control is drawn every frame,
 * and is pruned on the display's FrameEnding event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling.Graphics;
using Halfling.Interpolation;
using Halfling.Timing;
using Halfling.Graphics.Text;
using Halfling.Random;
using Halfling.Geometry.Dim2;

namespace Halfling.Gui
{
    public class PositionTransitionGuiRenderer : IGuiRenderer
    {
        /// <summary>
        /// Chooses how a drawn rect's horizontal edges move from the control's target rectangle to
        /// its animated one; GetRectPos implements each mode.
        /// </summary>
        protected enum XInterpolateMode
        {
            TranslateAndScale,
            MaintainMargins,
            DockLeft,
            DockRight,
        }

        protected enum YInterpolateMode
        {
            TranslateAndScale,
            MaintainMargins,
            DockTop,
            DockBottom,
        }

        private readonly Clock _clock;
        private readonly IRand _rand;
        /// <summary>
        /// Length of every transition; a retargeted transition ends this long after its possibly
        /// shifted start.
        /// </summary>
        private readonly Time _transitionDuration;
        /// <summary>
        /// Bound of the random start shift, drawn from -_timeVariance to +_timeVariance; ignored
        /// when _rand is null.
        /// </summary>
        private readonly Time _timeVariance;
        private readonly IGuiRenderer _nextRenderer;

        /// <summary>
        /// Per-control animation state, kept across frames and dropped in OnFrameEnding for
        /// controls not drawn since the previous frame end.
        /// </summary>
        private readonly Dictionary<Control, GuiInfo> _renderedGuis = new Dictionary<Control, GuiInfo>();
        /// <summary>
        /// Controls seen by GetGuiInfo since the last FrameEnding; OnFrameEnding compares it
        /// against _renderedGuis and then empties it.
        /// </summary>
        private readonly HashSet<Control> _renderedThisFrame = new HashSet<Control>();

        /// <summary>
        /// ScaledPosition stays null until the control's first draw. ChildOffset is the last scaled
        /// offset its parent reported for it, used to detect offset changes.
        /// </summary>
        private class GuiInfo
        {
            public Nullable<TerpRect> ScaledPosition;
            public Point ChildOffset;
        }

        /// <summary>
        /// rand may be null, which disables variance; the FrameEnding subscription is what prunes
        /// stale entries, so state only stays bounded while the display raises that event.
        /// </summary>
        public PositionTransitionGuiRenderer(Display dis, Clock clock, IRand rand, Time transitionDuration, Time timeVariance, IGuiRenderer nextRenderer)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (clock == null)
            {
                throw new ArgumentNullException("clock");
            }
            if (nextRenderer == null)
            {
                throw new ArgumentNullException("nextRenderer");
            }
            this._clock = clock;
            this._rand = rand;
            this._transitionDuration = transitionDuration;
            this._timeVariance = timeVariance;
            this._nextRenderer = nextRenderer;

            dis.FrameEnding += OnFrameEnding;
        }

        /// <summary>
        /// Ids 0 to 8 read as a 3x3 grid: column id%3 picks dock left, stretch or dock right, row
        /// id/3 picks dock top, stretch or dock bottom, so corner pieces keep their size; id 12
        /// stretches on both axes and other ids scale.
        /// </summary>
        public virtual void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos, IGui gui, int tileID)
        {
            if (gui == null)
            {
                throw new ArgumentNullException("gui");
            }
            this._nextRenderer.DrawSprite(dis, sprite, scale, GetRectPos(scale, pos, gui, GetXInterpolateMode(tileID), GetYInterpolateMode(tileID)), gui, tileID);
        }

        public virtual void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IGui gui)
        {
            if (gui == null)
            {
                throw new ArgumentNullException("gui");
            }
            // Text always keeps its margins, so its box stretches or shrinks with the animated
            // control.
            this._nextRenderer.DrawText(dis, tr, textAppearance, scale, GetRectPos(scale, pos, gui, XInterpolateMode.MaintainMargins, YInterpolateMode.MaintainMargins), gui);
        }

        public virtual void Clip(Display dis, Vector scale, IntRect pos, IGui gui)
        {
            if (gui == null)
            {
                throw new ArgumentNullException("gui");
            }
            this._nextRenderer.Clip(dis, scale, GetRectPos(scale, pos, gui, XInterpolateMode.MaintainMargins, YInterpolateMode.MaintainMargins), gui);
        }

        /// <summary>
        /// Passes through only; the control's entry is dropped at frame end if it was not drawn.
        /// </summary>
        public void OutOfView(IGui gui)
        {
            this._nextRenderer.OutOfView(gui);
        }

        /// <summary>
        /// Without stored state, each control's next draw records its target and returns it
        /// unanimated.
        /// </summary>
        public void Reset()
        {
            this._renderedGuis.Clear();
        }

        protected virtual XInterpolateMode GetXInterpolateMode(int tileID)
        {
            switch (tileID)
            {
                case 0:
                case 3:
                case 6:
                    return XInterpolateMode.DockLeft;
                case 1:
                case 4:
                case 7:
                case 12:
                    return XInterpolateMode.MaintainMargins;
                case 2:
                case 5:
                case 8:
                    return XInterpolateMode.DockRight;
                default:
                    return XInterpolateMode.TranslateAndScale;
            }
        }

        protected virtual YInterpolateMode GetYInterpolateMode(int tileID)
        {
            switch (tileID)
            {
                case 0:
                case 1:
                case 2:
                    return YInterpolateMode.DockTop;
                case 3:
                case 4:
                case 5:
                case 12:
                    return YInterpolateMode.MaintainMargins;
                case 6:
                case 7:
                case 8:
                    return YInterpolateMode.DockBottom;
                default:
                    return YInterpolateMode.TranslateAndScale;
            }
        }

        /// <summary>
        /// Non-Control guis are returned untouched. wt is the control's real scaled rectangle and
        /// it is its animated one; pos is expressed relative to wt and rebuilt relative to it.
        /// </summary>
        protected virtual IntRect GetRectPos(Vector scale, IntRect pos, IGui gui, XInterpolateMode xMode, YInterpolateMode yMode)
        {
            if (!(gui is Control))
            {
                return pos;
            }

            Control ctrl = (Control)gui;

            IntRect wt = ctrl.AbsolutePosition.Scaled(scale);
            IntRect it = GetControlPos(scale, wt, ctrl);

            int newLeft, newRight;
            switch (xMode)
            {
                // Example: wt x 100..300, it x 150..250 gives ratio 0.5; pos x 120 width 40 gives
                // offset 10, so 160..180.
                case XInterpolateMode.TranslateAndScale:
                    double xRatio = it.Width / (double)wt.Width;
                    int xOffset = (int)((pos.X - wt.X) * xRatio);
                    newLeft = it.X + xOffset;
                    newRight = newLeft + (int)(pos.Width * xRatio);
                    break;
                // Example: wt 100..300, it 150..250, pos 110..290 keeps margins 10 and 10, giving
                // 160..240; if it narrows below the margins the edges cross.
                case XInterpolateMode.MaintainMargins:
                    int leftMargin = pos.Left - wt.Left;
                    int rightMargin = wt.Right - pos.Right;
                    newLeft = it.Left + leftMargin;
                    newRight = it.Right - rightMargin;
                    break;
                // Keeps pos's width and its distance from the left edge, so the piece slides with
                // the edge instead of resizing.
                case XInterpolateMode.DockLeft:
                    int leftMargin2 = pos.Left - wt.Left;
                    newLeft = it.Left + leftMargin2;
                    newRight = newLeft + pos.Width;
                    break;
                case XInterpolateMode.DockRight:
                    int rightMargin2 = wt.Right - pos.Right;
                    newRight = it.Right - rightMargin2;
                    // Same as newRight minus pos.Width: the right margin and width are kept.
                    newLeft = newRight + -pos.Width;
                    break;
                default:
                    throw new NotSupportedException("XInterpolateMode '" + xMode + "' not supported.");
            }

            int newTop, newBottom;
            switch (yMode)
            {
                case YInterpolateMode.TranslateAndScale:
                    double yRatio = it.Height / (double)wt.Height;
                    int yOffset = (int)((pos.Y - wt.Y) * yRatio);
                    newTop = it.Y + yOffset;
                    newBottom = newTop + (int)(pos.Height * yRatio);
                    break;
                case YInterpolateMode.MaintainMargins:
                    int topMargin = pos.Top - wt.Top;
                    int bottomMargin = wt.Bottom - pos.Bottom;
                    newTop = it.Top + topMargin;
                    newBottom = it.Bottom - bottomMargin;
                    break;
                case YInterpolateMode.DockTop:
                    int topMargin2 = pos.Top - wt.Top;
                    newTop = it.Top + topMargin2;
                    newBottom = newTop + pos.Height;
                    break;
                case YInterpolateMode.DockBottom:
                    int bottomMargin2 = wt.Bottom - pos.Bottom;
                    newBottom = it.Bottom - bottomMargin2;
                    newTop = newBottom - pos.Height;
                    break;
                default:
                    throw new NotSupportedException("YInterpolateMode '" + yMode + "' not supported.");
            }

            return IntRect.FromEdges(newLeft, newTop, newRight, newBottom);
        }

        /// <summary>
        /// The first call only records pos and returns it, so a control's first appearance never
        /// animates. Comparison is against EndValue, so a transition already heading to the same
        /// target is not restarted each frame.
        /// </summary>
        protected virtual IntRect GetControlPos(Vector scale, IntRect pos, Control ctrl)
        {
            GuiInfo info = GetGuiInfo(scale, ctrl);

            if (info.ScaledPosition == null)
            {
                info.ScaledPosition = new TerpRect((Rect)pos);
                return pos;
            }
            else
            {
                if ((Rect)pos != info.ScaledPosition.Value.EndValue)
                {
                    // Variance can place start before or after now, so a transition may begin
                    // partway through or hold briefly, staggering controls.
                    Time variance = _rand == null ? default(Time) : _rand.Time(-this._timeVariance, this._timeVariance);
                    Time start = _clock.Time + variance;
                    Time end = start + _transitionDuration;

                    TerpRect updatedTerp = info.ScaledPosition.Value;
                    updatedTerp.SetValue(start, (Rect)pos, end);
                    info.ScaledPosition = updatedTerp;
                }

                // Every call returns the interpolation at the current clock time, whether or not
                // the target changed.
                return (IntRect)info.ScaledPosition.Value.Interpolate(_clock.Time);
            }
        }

        /// <summary>
        /// Marks the control as drawn this frame. A new entry records the parent's current offset
        /// only when the control is an IParent; otherwise ChildOffset starts at (0,0) and the check
        /// below adopts the current value.
        /// </summary>
        private GuiInfo GetGuiInfo(Vector scale, Control gui)
        {
            _renderedThisFrame.Add(gui);

            GuiInfo info;
            if (_renderedGuis.ContainsKey(gui))
            {
                info = _renderedGuis[gui];
            }
            else
            {
                info = new GuiInfo();
                if (gui is IParent)
                {
                    info.ChildOffset = gui.Parent.GetRelativeChildOffset(gui).Scaled(scale);
                }

                _renderedGuis.Add(gui, info);
            }

            HandleModifiedChildOffset(scale, info, gui);
            return info;
        }

        /// <summary>
        /// Example: offset moves from (0,0) to (0,-30), giving diff (0,-30); the control and each
        /// tracked descendant with a transition has both start and end moved up 30, so the move is
        /// applied at once instead of being animated.
        /// </summary>
        private void HandleModifiedChildOffset(Vector scale, GuiInfo info, IGui gui)
        {
            Point currentOffset = gui.SettableParent.GetRelativeChildOffset(gui).Scaled(scale);
            if (currentOffset == info.ChildOffset)
            {
                return;
            }

            // assuming child offset is the same for all children. if something changes it for one child, it will change it for the other.
            // note: this most likely does not work with IParents that are also GUIs
            Point offsetDiff = new Point(currentOffset.X - info.ChildOffset.X, currentOffset.Y - info.ChildOffset.Y);

            foreach (Control ctrl in EnumerateSpecifiedAndAllDescendents(gui))
            {
                if (_renderedGuis.ContainsKey(ctrl))
                {
                    GuiInfo childInfo = _renderedGuis[ctrl];
                    if (childInfo.ScaledPosition != null)
                    {
                        Point start = (Point)childInfo.ScaledPosition.Value.StartValue.Location;
                        Point end = (Point)childInfo.ScaledPosition.Value.EndValue.Location;
                        start = new Point(start.X + offsetDiff.X, start.Y + offsetDiff.Y);
                        end = new Point(end.X + offsetDiff.X, end.Y + offsetDiff.Y);

                        Rect startRect = new Rect((Vector)start, childInfo.ScaledPosition.Value.StartValue.Size);
                        Rect endRect = new Rect((Vector)end, childInfo.ScaledPosition.Value.EndValue.Size);

                        // Rebuilt with the X start time and Y end time, so transitions whose axes
                        // had different times end up sharing these two.
                        childInfo.ScaledPosition = new TerpRect(startRect, childInfo.ScaledPosition.Value.X.StartTime, endRect, childInfo.ScaledPosition.Value.Y.EndTime);
                    }
                }
            }
            
            info.ChildOffset = currentOffset;
        }

        /// <summary>
        /// Enumerates the specified gui, its children if it is an IParent, and the descendents of its children.
        /// </summary>
        private static IEnumerable<IGui> EnumerateSpecifiedAndAllDescendents(IGui gui)
        {
            yield return gui;
            if (gui is IParent)
            {
                foreach (IGui child in ((IParent)gui).GetChildren())
                {
                    foreach (IGui desc in EnumerateSpecifiedAndAllDescendents(child))
                    {
                        yield return desc;
                    }
                }
            }
        }

        /// <summary>
        /// Removal is done from a separate list because removing keys while enumerating the
        /// dictionary throws. A control skipped for one frame loses its state and reappears at its
        /// target without animation.
        /// </summary>
        private void OnFrameEnding(object sender, EventArgs e)
        {
            List<IGui> removeGui = new List<IGui>();

            foreach (Control gui in this._renderedGuis.Keys)
            {
                if (!this._renderedThisFrame.Contains(gui))
                {
                    removeGui.Add(gui);
                }
            }

            foreach (Control gui in removeGui)
            {
                this._renderedGuis.Remove(gui);
            }

            // Emptied so the next frame's tracking starts fresh.
            this._renderedThisFrame.Clear();
        }
    }
}
