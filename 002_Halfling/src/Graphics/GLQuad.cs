namespace Halfling.Graphics
{
    /// <summary>
    /// A quad laid out for OpenGL vertex arrays, drawn with GL_QUADS. GL_QUADS takes the corners
    /// around the edge, while <see cref="Quad"/> lists them in reading order, so the conversions
    /// swap the last two: Quad's V3 (bottom left) is stored in V4 and its V4 (bottom right) in V3.
    /// </summary>
    internal struct GLQuad
    {
        public GLVert V1;
        public GLVert V2;
        public GLVert V3;
        public GLVert V4;

        public static explicit operator GLQuad(Quad q)
        {
            return new GLQuad { V1 = (GLVert)q.V1, V2 = (GLVert)q.V2, V3 = (GLVert)q.V4, V4 = (GLVert)q.V3 };
        }

        public static explicit operator Quad(GLQuad q)
        {
            return new Quad((Vert)q.V1, (Vert)q.V2, (Vert)q.V4, (Vert)q.V3);
        }
    }
}
