namespace Halfling.Graphics
{
    /// <summary>
    /// A vertex laid out for OpenGL vertex arrays. GLDisplay and the buffers hard-code the field
    /// offsets (position, normal, colour, first and second texture coordinates), so the order
    /// must not change.
    /// </summary>
    internal struct GLVert
    {
        public Vec3 Pos;
        public Vec3 Norm;
        public GLColor Col;
        public Vec2 Tex;
        public Vec2 Tex2;

        public static explicit operator GLVert(Vert v)
        {
            return new GLVert { Pos = v.Pos, Norm = v.Norm, Col = (GLColor)v.Col, Tex = v.Tex, Tex2 = v.Tex2 };
        }

        public static explicit operator Vert(GLVert v)
        {
            return new Vert { Pos = v.Pos, Norm = v.Norm, Col = v.Col, Tex = v.Tex, Tex2 = v.Tex2 };
        }
    }
}
