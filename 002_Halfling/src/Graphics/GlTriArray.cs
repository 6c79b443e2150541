namespace Halfling.Graphics
{
    /// <summary>
    /// An array of triangles kept in memory and mirrored in an OpenGL vertex buffer (see
    /// <see cref="GlVertexBuffer{T}"/>).
    /// </summary>
    internal sealed class GlTriArray : TriArray
    {
        private readonly GlVertexBuffer<GLTri> _tris;

        public GlTriArray(int size, GLDisplay display)
        {
            _tris = new GlVertexBuffer<GLTri>(size, display, GetType());
        }

        public override Tri this[int i]
        {
            get { return (Tri)_tris[i]; }
            set { _tris[i] = (GLTri)value; }
        }

        public override int Size
        {
            get { return _tris.Size; }
        }

        public override void Resize(int size)
        {
            _tris.Resize(size);
        }

        /// <summary>
        /// Binds the vertex buffer and points the vertex arrays into it. Call on the context thread.
        /// </summary>
        public void Bind()
        {
            _tris.Bind();
        }

        public void OnSdlReset()
        {
            _tris.OnSdlReset();
        }

        protected override void Dispose(bool disposing)
        {
            _tris.Dispose();
            base.Dispose(disposing);
        }
    }
}
