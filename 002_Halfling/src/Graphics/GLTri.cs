namespace Halfling.Graphics
{
    /// <summary>
    /// A triangle laid out for OpenGL vertex arrays, drawn with GL_TRIANGLES.
    /// </summary>
    internal struct GLTri
    {
        public GLVert V1;
        public GLVert V2;
        public GLVert V3;

        public static explicit operator GLTri(Tri t)
        {
            return new GLTri { V1 = (GLVert)t.V1, V2 = (GLVert)t.V2, V3 = (GLVert)t.V3 };
        }

        public static explicit operator Tri(GLTri t)
        {
            return new Tri { V1 = (Vert)t.V1, V2 = (Vert)t.V2, V3 = (Vert)t.V3 };
        }
    }
}
