using System.Drawing;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;

namespace Halfling.Gui
{
    /// <summary>
    /// The vertical scrollbar. It paddle goes up and down.
    /// </summary>
    public class VerticalScrollbar : Scrollbar
    {
        /// <summary>
        /// Make a new one with the default settings.
        /// </summary>
        /// <param name="dis"></param>
        public VerticalScrollbar(Display dis)
            : base(dis)
        {

        }

        /// <summary>
        /// Make a new one with the given settings
        /// </summary>
        /// <param name="dis"></param>
        /// <param name="settings"></param>
        public VerticalScrollbar(Display dis, ScrollbarSettings settings)
            : base(dis, settings)
        {

        }
        /// <summary>
        /// Gets the area of the paddle.
        /// </summary>
        /// <returns></returns>
        protected override IntRect GetAbsoluteUnscaledPaddleArea()
        {
            IntRect area = AbsoluteInnerPosition;
            IntRect less, more;
            GetButtonPositions(out less, out more);
            // Button positions are relative to the inner area, so they are shifted into absolute
            // coordinates before their edges are used.
            less.X += area.X;
            more.X += area.X;
            less.Y += area.Y;
            more.Y += area.Y;
            // The paddle moves within the gap between the bottom of the upper button and the top
            // of the lower one, across the full width of the inner area.
            return IntRect.FromEdges(area.Left, less.Bottom, area.Right, more.Top);
        }
        /// <summary>
        /// Gets the size of the paddle from the <paramref name="unscaledPaddleArea"/>.
        /// </summary>
        /// <param name="unscaledPaddleArea"></param>
        /// <returns></returns>
        protected override Size GetUnscaledPaddleSize(IntRect unscaledPaddleArea)
        {
            // A square paddle is only used when the track is taller than it is wide; otherwise the
            // configured PaddleSize is used as its height.
            if (unscaledPaddleArea.Height > unscaledPaddleArea.Width &&
                PaddleShape == PaddleShape.Square)
                return new Size(unscaledPaddleArea.Width, unscaledPaddleArea.Width);
            else
                return new Size(unscaledPaddleArea.Width, PaddleSize);
        }

        /// <summary>
        /// Gets the scaled paddle size.
        /// </summary>
        /// <param name="scaledPaddleArea"></param>
        /// <param name="unscaledPaddleSize"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        protected override Size GetScaledPaddleSize(Size unscaledPaddleSize, IntRect scaledPaddleArea, Vector scale)
        {
            return new Size(scaledPaddleArea.Width, (int)(unscaledPaddleSize.Height * scale.Y));
        }

        /// <summary>
        /// Gets the scaled area that the paddle can be in.
        /// </summary>
        /// <param name="scaledPaddleArea"></param>
        /// <param name="scaledPaddleSize"></param>
        /// <returns></returns>
        protected override IntRect GetScaledValidArea(IntRect scaledPaddleArea, Size scaledPaddleSize)
        {
            // The valid area is inset by half the paddle height at each end.
            return IntRect.FromEdges(scaledPaddleArea.Left,
                scaledPaddleArea.Top + scaledPaddleSize.Height / 2,
                scaledPaddleArea.Right, scaledPaddleArea.Bottom - scaledPaddleSize.Height / 2);
        }
        /// <summary>
        /// Gets the area of the paddle.
        /// </summary>
        /// <param name="scaledPaddleArea"></param>
        /// <param name="scaledValidArea"></param>
        /// <param name="scaledPaddleSize"></param>
        /// <returns></returns>
        protected override IntRect GetScaledPaddlePos(IntRect scaledPaddleArea, IntRect scaledValidArea, Size scaledPaddleSize)
        {
            int delta = MaxValue - MinValue;
            int y;
            // The range scales the value into the valid height. For example, with Min 0, Max 10,
            // Value 5 and a valid height of 80, y is Top + 40. An empty or inverted range pins the
            // paddle at the top.
            if (delta > 0)
                y = scaledPaddleArea.Top + (Value - MinValue) * scaledValidArea.Height / delta;
            else
                y = scaledPaddleArea.Top;
            return new IntRect(scaledPaddleArea.X, y, scaledPaddleSize.Width, scaledPaddleSize.Height);
        }

        /// <summary>
        /// Gets the offset that the paddle can be in.
        /// </summary>
        /// <param name="scaledValidArea"></param>
        /// <returns></returns>
        protected override int GetScaledValidOffset(IntRect scaledValidArea)
        {
            return scaledValidArea.Y;
        }
        /// <summary>
        /// Gets the length of the scaled area that the paddle can be in.
        /// </summary>
        /// <param name="scaledValidArea"></param>
        /// <returns></returns>
        protected override int GetScaledValidLength(IntRect scaledValidArea)
        {
            return scaledValidArea.Height;
        }

        /// <summary>
        /// Gets the coordinate that corresponds with the scrollbar's orientation.
        /// </summary>
        /// <param name="mouseLoc"></param>
        /// <returns></returns>
        protected override int GetMouseCooord(Point mouseLoc)
        {
            return mouseLoc.Y;
        }

        /// <summary>
        /// Checks if the button positions are too short.
        /// </summary>
        /// <returns></returns>
        protected override bool CheckTooShort()
        {
            IntRect inner = InnerPosition;
            // Too short when two square buttons, each as tall as the bar is wide, would leave no
            // room between them.
            return inner.Height <= inner.Width * 2;
        }

        /// <summary>
        /// Gets the scaled position of it's two buttons.
        /// </summary>
        /// <param name="lessPos"></param>
        /// <param name="morePos"></param>
        protected override void GetButtonPositions(out IntRect lessPos, out IntRect morePos)
        {
            IntRect inner = InnerPosition;
            if (ShowPaddle && !CheckTooShort())
            {
                lessPos = new IntRect(0, 0, inner.Width, inner.Width);
                morePos = new IntRect(0, inner.Height - inner.Width, inner.Width, inner.Width);
            }
            else
            {
                // Without room for a paddle, the two buttons split the height in half; with an odd
                // height, one pixel at the bottom is left uncovered.
                lessPos = new IntRect(0, 0, inner.Width, inner.Height / 2);
                morePos = new IntRect(0, inner.Height / 2, inner.Width, inner.Height / 2);
            }
        }
    }
}
