using System;
using Tao.OpenGl;

namespace Halfling.Graphics
{
    /// <summary>
    /// An array of primitives kept in memory and mirrored in an OpenGL vertex buffer; the storage
    /// behind <see cref="GlQuadArray"/> and <see cref="GlTriArray"/>.
    /// </summary>
    /// <remarks>
    /// Writes go to the memory copy and reach the vertex buffer at the next <see cref="Bind"/>,
    /// which runs on the context thread; so the array can be filled from any thread, and after a
    /// context reset the buffer is rebuilt from the memory copy.
    /// </remarks>
    internal sealed class GlVertexBuffer<T> where T : unmanaged
    {
        private readonly GLDisplay _display;
        private readonly Type _owner;
        private T[] _items;

        /// <summary>
        /// The vertex buffer name, or 0 when none exists in the current context.
        /// </summary>
        private int _buffer;

        /// <summary>
        /// Set when the memory copy holds primitives the vertex buffer has not been sent.
        /// </summary>
        private bool _dirty = true;

        private bool _disposed;
        private readonly object _lock = new object();

        /// <summary>
        /// owner is the array type named when a disposed buffer is bound.
        /// </summary>
        public GlVertexBuffer(int size, GLDisplay display, Type owner)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException("size");
            if (display == null)
                throw new ArgumentNullException("display");
            _items = new T[size];
            _display = display;
            _owner = owner;
        }

        public T this[int i]
        {
            get
            {
                lock (_lock)
                    return _items[i];
            }
            set
            {
                lock (_lock)
                {
                    _items[i] = value;
                    _dirty = true;
                }
            }
        }

        public int Size
        {
            get { return _items.Length; }
        }

        public void Resize(int size)
        {
            if (size < 0)
                throw new ArgumentOutOfRangeException("size");
            lock (_lock)
            {
                Array.Resize(ref _items, size);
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
                    throw new ObjectDisposedException(_owner.FullName);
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
                    fixed (T* items = _items)
                        Gl.glBufferData(Gl.GL_ARRAY_BUFFER, (IntPtr)(_items.Length * sizeof(T)), (IntPtr)items, Gl.GL_DYNAMIC_DRAW);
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

        public void Dispose()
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
        }

        /// <summary>
        /// Points the vertex arrays at the fields of the GLVert layout in the bound buffer.
        /// </summary>
        private static unsafe void SetPointers()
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
