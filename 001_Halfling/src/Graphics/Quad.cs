using System;
using Halfling.Geometry.Dim2;

namespace Halfling.Graphics
{
    /// <summary>
    /// A four-cornered polygon, drawn by <see cref="Display.Draw(ref Quad)"/>.
    /// </summary>
    /// <remarks>
    /// The corners are in reading order, not around the edge: for an upright rectangle V1 is the
    /// top left, V2 the top right, V3 the bottom left and V4 the bottom right.
    /// </remarks>
    public struct Quad
    {
        public Vert V1;
        public Vert V2;
        public Vert V3;
        public Vert V4;

        public Quad(Vert v1, Vert v2, Vert v3, Vert v4)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
            V4 = v4;
        }

        /// <summary>
        /// Covers <paramref name="rect"/> at depth 0 with one colour, drawing the
        /// <paramref name="source"/> area of both textures.
        /// </summary>
        public Quad(Rect rect, IntColor color, Rect source)
            : this(rect, 0f, 0d, 0d, 0d, Vector.Zero, color, source, source)
        {
        }

        /// <summary>
        /// Covers <paramref name="rect"/> at depth 0 with one colour, drawing the
        /// <paramref name="source"/> area of the first texture and <paramref name="source2"/>
        /// of the second.
        /// </summary>
        public Quad(Rect rect, IntColor color, Rect source, Rect source2)
            : this(rect, 0f, 0d, 0d, 0d, Vector.Zero, color, source, source2)
        {
        }

        /// <summary>
        /// As the overload with two sources, drawing the same area of both textures.
        /// </summary>
        public Quad(Rect rect, float depth, double xBend, double yBend, double rotation, Vector pivot,
            IntColor color, Rect source)
            : this(rect, depth, xBend, yBend, rotation, pivot, color, source, source)
        {
        }

        /// <summary>
        /// Covers <paramref name="rect"/>, bent and then turned.
        /// </summary>
        /// <param name="rect">The area covered before bending and rotation.</param>
        /// <param name="depth">The Z of every corner.</param>
        /// <param name="xBend">How far the top edge is moved right of the bottom edge (a slant, as
        /// for italics).</param>
        /// <param name="yBend">How far the right edge is moved down from the left edge.</param>
        /// <param name="rotation">The angle in radians to turn the corners by, the way
        /// <see cref="Vector.Rotate"/> turns a vector.</param>
        /// <param name="pivot">The point turned about, as a fraction of the rectangle's size from
        /// its top left: (0.5, 0.5) is the centre.</param>
        /// <param name="color">The colour of every corner.</param>
        /// <param name="source">The area of the first texture, in texture pixels.</param>
        /// <param name="source2">The area of the second texture, in texture pixels.</param>
        public Quad(Rect rect, float depth, double xBend, double yBend, double rotation, Vector pivot,
            IntColor color, Rect source, Rect source2)
        {
            Vector p1 = new Vector(rect.Left + xBend, rect.Top);
            Vector p2 = new Vector(rect.Right + xBend, rect.Top + yBend);
            Vector p3 = new Vector(rect.Left, rect.Bottom);
            Vector p4 = new Vector(rect.Right, rect.Bottom + yBend);
            if (rotation != 0)
            {
                Vector center = new Vector(rect.Left + pivot.X * rect.Width, rect.Top + pivot.Y * rect.Height);
                p1 = p1.RotateAround(center, rotation);
                p2 = p2.RotateAround(center, rotation);
                p3 = p3.RotateAround(center, rotation);
                p4 = p4.RotateAround(center, rotation);
            }
            V1 = MakeVert(p1, depth, color, source.TopLeft, source2.TopLeft);
            V2 = MakeVert(p2, depth, color, source.TopRight, source2.TopRight);
            V3 = MakeVert(p3, depth, color, source.BottomLeft, source2.BottomLeft);
            V4 = MakeVert(p4, depth, color, source.BottomRight, source2.BottomRight);
        }

        private static Vert MakeVert(Vector pos, float depth, IntColor color, Vector tex, Vector tex2)
        {
            Vert v = new Vert(new Vec3((float)pos.X, (float)pos.Y, depth), color, tex);
            v.Tex2 = tex2;
            return v;
        }
    }
}
