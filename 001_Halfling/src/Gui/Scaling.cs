using System.Drawing;
using Halfling.Geometry.Dim2;

namespace Halfling.Gui
{
    /// <summary>
    /// Holds methods for scaling Halfling Framework and .NET coordinate and vector types to resolution independent values.
    /// </summary>
    /// <remarks>
    /// Scaled(Vector) multiplies by the passed value.
    /// </remarks>
    internal static class Scaling
    {
        /// <summary>
        /// Returns a Point that is scaled by <paramref name="scale"/>
        /// </summary>
        public static Point Scaled(this Point loc, Vector scale)
        {
            // Each coordinate is truncated toward zero, so 3 * 1.5 gives 4 and -3 * 1.5 gives -4.
            return new Point((int)(loc.X * scale.X), (int)(loc.Y * scale.Y));
        }

        /// <summary>
        /// Returns a Size scaled by <paramref name="scale"/>.
        /// </summary>
        public static Size Scaled(this Size size, Vector scale)
        {
            return new Size((int)(size.Width * scale.X), (int)(size.Height * scale.Y));
        }

        /// <summary>
        /// Returns an IntRect scaled by <paramref name="scale"/>.
        /// </summary>
        public static IntRect Scaled(this IntRect pos, Vector scale)
        {
            // Edges are scaled separately rather than the size, so adjacent rectangles still share
            // edges after truncation. The width can then differ by one from Size scaling.
            return IntRect.FromEdges((int)(pos.Left * scale.X), (int)(pos.Top * scale.Y), (int)(pos.Right * scale.X), (int)(pos.Bottom * scale.Y));
        }
    }
}
