using Halfling.Geometry.Dim2;

namespace Halfling.Graphics
{
    /// <summary>
    /// A line between two vertices, drawn by <see cref="Display.Draw(ref Seg)"/>.
    /// </summary>
    public struct Seg
    {
        public Vert V1;
        public Vert V2;

        public Seg(Vert v1, Vert v2)
        {
            V1 = v1;
            V2 = v2;
        }

        /// <summary>
        /// Runs along <paramref name="segment"/> at the given depth in one colour, drawing the
        /// texture along <paramref name="source"/> (in texture pixels) on both textures.
        /// </summary>
        public Seg(Segment segment, float depth, IntColor color, Segment source)
        {
            V1 = new Vert(new Vec3((float)segment.Point1.X, (float)segment.Point1.Y, depth), color, source.Point1);
            V2 = new Vert(new Vec3((float)segment.Point2.X, (float)segment.Point2.Y, depth), color, source.Point2);
        }
    }
}
