using System;
using Tao.OpenGl;

namespace Halfling.Graphics
{
    /// <summary>
    /// An array of triangles kept in memory and mirrored in an OpenGL vertex buffer; it works as
    /// <see cref="GlQuadArray"/> does.
    /// </summary>
    internal sealed class GlTriArray : TriArray
    {
        private readonly GLDisplay _display;
        private GLTri[] _tris;

        /// <summary>
        /// The vertex buffer name, or 0 when none exists in the current context.
        /// </summary>
        private int _buffer;

        /// <summary>
        /// Set when the memory copy holds triangles the vertex buffer has not been sent.
        /// </summary>
        private bool _dirty = true;

        private bool _disposed;
        private readonly object _lock = new object();

        public GlTriArray(int size, GLDisplay display)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException("size");
            if (display == null)
                throw new ArgumentNullException("display");
            _tris = new GLTri[size];
            _display = display;
        }

        public override Tri this[int i]
        {
            get
            {
                lock (_lock)
                    return (Tri)_tris[i];
            }
            set
            {
                lock (_lock)
                {
                    _tris[i] = (GLTri)value;
                    _dirty = true;
                }
            }
        }

        public override int Size
        {
            get { return _tris.Length; }
        }

        public override void Resize(int size)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException("size");
            lock (_lock)
            {
                Array.Resize(ref _tris, size);
                _dirty = true;
            }
        }

        /// <summary>
        /// Binds the vertex buffer, sending it the memory copy first if needed, and points the
        /// vertex arrays into it. Call on the context thread.
        /// </summary>
        public unsafe void Bind()
        {
            lock (_lock)
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().FullName);
                if (_buffer == 0)
                {
                    int name;
                    Gl.glGenBuffers(1, out name);
                    _buffer = name;
                    _dirty = true;
                }
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, _buffer);
                if (_dirty)
                {
                    fixed (GLTri* tris = _tris)
                        Gl.glBufferData(Gl.GL_ARRAY_BUFFER, (IntPtr)(_tris.Length * sizeof(GLTri)), (IntPtr)tris, Gl.GL_DYNAMIC_DRAW);
                    _dirty = false;
                }
            }
            GlQuadArray.SetPointers();
        }

        /// <summary>
        /// Called by GLDisplay after the context was rebuilt: the old buffer is gone, so the next
        /// Bind makes a new one.
        /// </summary>
        public void OnSdlReset()
        {
            lock (_lock)
                _buffer = 0;
        }

        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    int name = _buffer;
                    _buffer = 0;
                    if (name != 0)
                        _display.DelayAction(delegate { Gl.glDeleteBuffers(1, ref name); });
                }
            }
            base.Dispose(disposing);
        }
    }
}
