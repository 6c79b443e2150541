namespace Halfling.Graphics
{
    /// <summary>
    /// An array of quads kept in memory and mirrored in an OpenGL vertex buffer (see
    /// <see cref="GlVertexBuffer{T}"/>).
    /// </summary>
    internal sealed class GlQuadArray : QuadArray
    {
        private readonly GlVertexBuffer<GLQuad> _quads;

        public GlQuadArray(int size, GLDisplay display)
        {
            _quads = new GlVertexBuffer<GLQuad>(size, display, GetType());
        }

        public override Quad this[int i]
        {
            get { return (Quad)_quads[i]; }
            set { _quads[i] = (GLQuad)value; }
        }

        public override int Size
        {
            get { return _quads.Size; }
        }

        public override void Resize(int size)
        {
            _quads.Resize(size);
        }

        /// <summary>
        /// Binds the vertex buffer and points the vertex arrays into it. Call on the context thread.
        /// </summary>
        public void Bind()
        {
            _quads.Bind();
        }

        public void OnSdlReset()
        {
            _quads.OnSdlReset();
        }

        protected override void Dispose(bool disposing)
        {
            _quads.Dispose();
            base.Dispose(disposing);
        }
    }
}
