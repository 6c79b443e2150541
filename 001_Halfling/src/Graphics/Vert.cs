namespace Halfling.Graphics
{
    /// <summary>
    /// One vertex: position, normal, colour and the coordinates on the first and second
    /// textures, in texture pixels.
    /// </summary>
    public struct Vert
    {
        /// <summary>
        /// The normal of a flat surface facing the viewer, who looks along +Z.
        /// </summary>
        public static readonly Vec3 FlatNormal = new Vec3(0f, 0f, -1f);

        public Vec3 Pos;
        public Vec3 Norm;
        public IntColor Col;
        public Vec2 Tex;
        public Vec2 Tex2;

        /// <summary>
        /// Makes a vertex with the flat normal, using <paramref name="tex"/> for both textures.
        /// </summary>
        public Vert(Vec3 pos, IntColor col, Vec2 tex)
        {
            Pos = pos;
            Norm = FlatNormal;
            Col = col;
            Tex = tex;
            Tex2 = tex;
        }
    }
}
