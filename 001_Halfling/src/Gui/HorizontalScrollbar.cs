/*
 * Supplies the horizontal geometry behind Scrollbar's layout hooks. The less and more buttons sit
 * at the left and right ends of the bar, and the paddle moves along X between them. When the
 * paddle is shown and the bar is more than twice as wide as it is tall, each button is a square as
 * wide as the bar is tall. Otherwise the bar is split into two equal halves. The paddle's left
 * edge is mapped linearly from Value within MinValue to MaxValue onto the valid area.
 */
using System;
using System.Drawing;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Audio;

namespace Halfling.Gui
{
    public class HorizontalScrollbar : Scrollbar
    {
        public HorizontalScrollbar(Display dis)
            : base(dis)
        {
        }

        public HorizontalScrollbar(Display dis, ScrollbarSettings settings)
            : base(dis, settings)
        {
        }


        //Variation of Abstract Scrollbar Methods


        protected override IntRect GetAbsoluteUnscaledPaddleArea()
        {
            IntRect inner = AbsoluteInnerPosition;

            //Actually absolute
            IntRect less;
            IntRect more;
            // The local named more receives the left (less) button and less receives the right
            // one. The area therefore runs from the left button's right edge to the right button's
            // left edge: a 200x20 bar at X=10 gives 30 to 190.
            GetButtonPositions(out more, out less);

            //Convert to global
            less.X = less.X + inner.X;
            more.X = more.X + inner.X;

            less.Y = less.Y + inner.Y;
            more.Y = more.Y + inner.Y;

            return IntRect.FromEdges(more.Right, inner.Top, less.Left, inner.Bottom);
        }

        protected override Size GetUnscaledPaddleSize(IntRect unscaledPaddleArea)
        {
            // A square paddle is as wide as the area is tall, but only when the area is wider than
            // it is tall; otherwise PaddleSize sets the width.
            if (unscaledPaddleArea.Width > unscaledPaddleArea.Height && PaddleShape == PaddleShape.Square)
            {
                return new Size(unscaledPaddleArea.Height, unscaledPaddleArea.Height);
            }
            else
            {
                return new Size(PaddleSize, unscaledPaddleArea.Height);
            }
        }

        protected override Size GetScaledPaddleSize(Size unscaledPaddleSize, IntRect scaledPaddleArea, Vector scale)
        {
            return new Size((int)(unscaledPaddleSize.Width * scale.X), scaledPaddleArea.Height);
        }

        protected override IntRect GetScaledValidArea(IntRect scaledPaddleArea, Size scaledPaddleSize)
        {
            // Pulls in half a paddle width from each end: an area from 30 to 190 with a 20-pixel
            // paddle gives a valid area from 40 to 180, with width 140.
            return IntRect.FromEdges(scaledPaddleArea.Left + scaledPaddleSize.Width / 2, scaledPaddleArea.Top, scaledPaddleArea.Right - scaledPaddleSize.Width / 2, scaledPaddleArea.Bottom);
        }

        protected override IntRect GetScaledPaddlePos(IntRect scaledPaddleArea, IntRect scaledValidArea, Size scaledPaddleSize)
        {
            int maxMinusMin = this.MaxValue - MinValue;

            int width;

            if (maxMinusMin > 0)
            {
                // The local named width holds the paddle's left X. With range 0 to 100, Value 50,
                // area Left 30 and valid width 140, it is 30 + 50*140/100 = 100. Multiplying
                // before the integer division keeps the precision.
                width = scaledPaddleArea.Left + (this.Value - this.MinValue) * scaledValidArea.Width / maxMinusMin;
            }
            else
            {
                // An empty or inverted range (MaxValue not greater than MinValue) pins the paddle
                // to the left edge and avoids dividing by zero.
                width = scaledPaddleArea.Left;
            }


            return new IntRect(width, scaledPaddleArea.Y, scaledPaddleSize.Width, scaledPaddleSize.Height);
        }

        protected override int GetScaledValidOffset(IntRect scaledValidArea)
        {
            return scaledValidArea.X;
        }

        protected override int GetScaledValidLength(IntRect scaledValidArea)
        {
            return scaledValidArea.Width;
        }

        protected override int GetMouseCooord(Point mouseLoc)
        {
            return mouseLoc.X;
        }

        protected override bool CheckTooShort()
        {
            IntRect local = InnerPosition;

            // For example, a 40x20 bar counts as too short, while a 41x20 bar does not.
            return local.Width <= local.Height * 2;
        }

        protected override void GetButtonPositions(out IntRect lessPos, out IntRect morePos)
        {
            IntRect local = InnerPosition;

            if (this.ShowPaddle && !CheckTooShort())
            {
                lessPos = new IntRect(0, 0, local.Height, local.Height);
                morePos = new IntRect(local.Width - local.Height, 0, local.Height, local.Height);
            }
            else
            {
                // Without a paddle, or when the bar is too short, the two buttons split the width
                // in half; for an odd width the last pixel is left uncovered.
                lessPos = new IntRect(0, 0, local.Width / 2, local.Height);
                morePos = new IntRect(local.Width / 2, 0, local.Width / 2, local.Height);
            }
        }
    }
}
