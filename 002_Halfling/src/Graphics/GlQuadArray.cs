using System;
using Tao.OpenGl;

namespace Halfling.Graphics
{
    /// <summary>
    /// An array of quads kept in memory and mirrored in an OpenGL vertex buffer.
    /// </summary>
    /// <remarks>
    /// Writes go to the memory copy and reach the vertex buffer at the next <see cref="Bind"/>,
    /// which runs on the context thread; so the array can be filled from any thread, and after a
    /// context reset the buffer is rebuilt from the memory copy.
    /// </remarks>
    internal sealed class GlQuadArray : QuadArray
    {
        private readonly GLDisplay _display;
        private GLQuad[] _quads;

        /// <summary>
        /// The vertex buffer name, or 0 when none exists in the current context.
        /// </summary>
        private int _buffer;

        /// <summary>
        /// Set when the memory copy holds quads the vertex buffer has not been sent.
        /// </summary>
        private bool _dirty = true;

        private bool _disposed;
        private readonly object _lock = new object();

        public GlQuadArray(int size, GLDisplay display)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException("size");
            if (display == null)
                throw new ArgumentNullException("display");
            _quads = new GLQuad[size];
            _display = display;
        }

        public override Quad this[int i]
        {
            get
            {
                lock (_lock)
                    return (Quad)_quads[i];
            }
            set
            {
                lock (_lock)
                {
                    _quads[i] = (GLQuad)value;
                    _dirty = true;
                }
            }
        }

        public override int Size
        {
            get { return _quads.Length; }
        }

        public override void Resize(int size)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException("size");
            lock (_lock)
            {
                Array.Resize(ref _quads, size);
                _dirty = true;
            }
        }

        /// <summary>
        /// Binds the vertex buffer, sending it the memory copy first if needed, and points the
        /// vertex, normal, colour and both texture coordinate arrays into it. Call on the context
        /// thread.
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
                    fixed (GLQuad* quads = _quads)
                        Gl.glBufferData(Gl.GL_ARRAY_BUFFER, (IntPtr)(_quads.Length * sizeof(GLQuad)), (IntPtr)quads, Gl.GL_DYNAMIC_DRAW);
                    _dirty = false;
                }
            }
            SetPointers();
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

        /// <summary>
        /// Points the vertex arrays at the fields of the GLVert layout in the bound buffer.
        /// </summary>
        internal static unsafe void SetPointers()
        {
            Gl.glVertexPointer(3, Gl.GL_FLOAT, sizeof(GLVert), IntPtr.Zero);
            Gl.glNormalPointer(Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)sizeof(Vec3));
            Gl.glColorPointer(4, Gl.GL_UNSIGNED_BYTE, sizeof(GLVert), (IntPtr)(2 * sizeof(Vec3)));
            Gl.glClientActiveTexture(Gl.GL_TEXTURE0);
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(2 * sizeof(Vec3) + sizeof(GLColor)));
            Gl.glClientActiveTexture(Gl.GL_TEXTURE1);
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, sizeof(GLVert), (IntPtr)(2 * sizeof(Vec3) + sizeof(GLColor) + sizeof(Vec2)));
        }
    }
}
