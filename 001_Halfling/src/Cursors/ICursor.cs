using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using DrawingPoint = System.Drawing.Point;

namespace Halfling.Cursors
{
    /// <summary>
    /// A mouse pointer that can draw itself.
    /// </summary>
    public interface ICursor
    {
        /// <summary>
        /// Gets the size of the cursor in screen pixels.
        /// </summary>
        Vector Size { get; }

        /// <summary>
        /// Draws the cursor with its hot spot at <paramref name="loc"/>.
        /// </summary>
        void Draw(DrawingPoint loc, Display dis);
    }
}
