using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Tao.OpenGl;

namespace Halfling.Graphics
{
    /// <summary>
    /// An OpenGL texture that keeps a copy of its pixels in memory.
    /// </summary>
    /// <remarks>
    /// The memory copy is the master: pixel reads come from it, writes go to it and are sent to
    /// OpenGL the next time the texture is bound, and after a context reset the texture is
    /// rebuilt from it. A texture made off the context thread queues its upload through
    /// <see cref="GLDisplay.DelayAction"/>. The stored size is the source size rounded up to
    /// powers of two; the extra pixels are transparent. Texture coordinates are in pixels: Bind
    /// scales them by the texture matrix of the active unit.
    /// </remarks>
    internal sealed class GLTexture : Texture, IGLTexture
    {
        private readonly GLDisplay _display;
        private readonly Size _sourceSize;
        private readonly Size _actualSize;

        /// <summary>
        /// ARGB pixels, row after row, at the actual size.
        /// </summary>
        private readonly int[] _pixels;

        /// <summary>
        /// The OpenGL texture name, or 0 when none exists in the current context.
        /// </summary>
        private int _glName;

        /// <summary>
        /// Set when the memory copy holds pixels OpenGL has not been sent.
        /// </summary>
        private bool _dirty = true;

        private bool _disposed;
        private readonly object _lock = new object();

        /// <summary>
        /// Makes a transparent texture of the given size.
        /// </summary>
        public GLTexture(GLDisplay display, Size size)
            : base(null, new IntColor(), false)
        {
            if (display == null)
                throw new ArgumentNullException("display");
            if (size.Width <= 0 || size.Height <= 0)
                throw new ArgumentOutOfRangeException("size", "A texture needs a positive width and height.");
            _display = display;
            _sourceSize = size;
            _actualSize = new Size(NextPowerOfTwo(size.Width), NextPowerOfTwo(size.Height));
            _pixels = new int[_actualSize.Width * _actualSize.Height];
            _display.DelayAction(Upload);
        }

        /// <summary>
        /// Loads the image file at <paramref name="path"/>.
        /// </summary>
        public GLTexture(GLDisplay display, AbsolutePath path, IntColor colorKey, bool processAlpha)
            : this(display, LoadBitmap(path), colorKey, processAlpha, path, true)
        {
        }

        /// <summary>
        /// Copies the pixels of <paramref name="bmp"/>; the bitmap is not kept.
        /// </summary>
        public GLTexture(GLDisplay display, Bitmap bmp, GLColor colorKey, bool processAlpha)
            : this(display, bmp, colorKey, processAlpha, null, false)
        {
        }

        /// <summary>
        /// Copies another texture's pixels and settings (see <see cref="Clone"/>).
        /// </summary>
        private GLTexture(GLTexture source)
            : base(source.FilePath, source.ColorKey, source.AlphaProcessed)
        {
            _display = source._display;
            _sourceSize = source._sourceSize;
            _actualSize = source._actualSize;
            lock (source._lock)
                _pixels = (int[])source._pixels.Clone();
            _display.DelayAction(Upload);
        }

        private GLTexture(GLDisplay display, Bitmap bmp, IntColor colorKey, bool processAlpha, AbsolutePath path, bool ownsBitmap)
            : base(path, colorKey, processAlpha)
        {
            if (display == null)
                throw new ArgumentNullException("display");
            if (bmp == null)
                throw new ArgumentNullException("bmp");
            try
            {
                _display = display;
                _sourceSize = bmp.Size;
                _actualSize = new Size(NextPowerOfTwo(bmp.Width), NextPowerOfTwo(bmp.Height));
                _pixels = new int[_actualSize.Width * _actualSize.Height];
                CopyPixels(bmp, _pixels, _actualSize.Width);
            }
            finally
            {
                if (ownsBitmap)
                    bmp.Dispose();
            }
            bool keyed = colorKey.A != 0;
            int key = colorKey.ToArgb() & 0x00FFFFFF;
            for (int i = 0; i < _pixels.Length; i++)
            {
                int p = _pixels[i];
                // A colour key matches on red, green and blue; the matching pixels become fully
                // transparent.
                if (keyed && (p & 0x00FFFFFF) == key)
                    _pixels[i] = 0;
                else if (processAlpha)
                    _pixels[i] = Premultiply(p);
            }
            _display.DelayAction(Upload);
        }

        public override IntColor this[int x, int y]
        {
            get
            {
                CheckPixel(x, y);
                lock (_lock)
                    return IntColor.FromArgb(_pixels[y * _actualSize.Width + x]);
            }
            set
            {
                CheckPixel(x, y);
                lock (_lock)
                {
                    _pixels[y * _actualSize.Width + x] = value.ToArgb();
                    _dirty = true;
                }
            }
        }

        public override Size ActualSize
        {
            get { return _actualSize; }
        }

        public override Size SourceSize
        {
            get { return _sourceSize; }
        }

        /// <summary>
        /// Binds the texture to the active texture unit, sending it to OpenGL first if needed, and
        /// sets that unit's texture matrix to take coordinates in pixels. Call on the context
        /// thread.
        /// </summary>
        public void Bind()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            if (_glName == 0 || _dirty)
                Upload();
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, _glName);
            Gl.glMatrixMode(Gl.GL_TEXTURE);
            Gl.glLoadIdentity();
            Gl.glScalef(1f / _actualSize.Width, 1f / _actualSize.Height, 1f);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }

        /// <summary>
        /// Called by GLDisplay after the context was rebuilt: the old texture name is gone, so the
        /// texture is made again from the memory copy.
        /// </summary>
        public void OnSdlReset()
        {
            lock (_lock)
                _glName = 0;
            Upload();
        }

        public override Texture Clone()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            GLTexture clone = new GLTexture(this);
            _display.AddTexture(clone);
            return clone;
        }

        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    int name = _glName;
                    _glName = 0;
                    if (name != 0)
                        _display.DelayAction(delegate { Gl.glDeleteTextures(1, ref name); });
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sends the memory copy to OpenGL, making the texture name first if there is none. The
        /// binding of the active unit is left as it was. Runs on the context thread.
        /// </summary>
        private unsafe void Upload()
        {
            lock (_lock)
            {
                if (_disposed || (_glName != 0 && !_dirty))
                    return;
                int previous;
                Gl.glGetIntegerv(Gl.GL_TEXTURE_BINDING_2D, out previous);
                fixed (int* pixels = _pixels)
                {
                    if (_glName == 0)
                    {
                        int name;
                        Gl.glGenTextures(1, out name);
                        _glName = name;
                        Gl.glBindTexture(Gl.GL_TEXTURE_2D, _glName);
                        // Without mipmaps the default minifying filter would leave the texture
                        // incomplete; the display sets the filters it wants on every bind.
                        Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
                        Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);
                        Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA8, _actualSize.Width, _actualSize.Height, 0,
                            Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, (IntPtr)pixels);
                    }
                    else
                    {
                        Gl.glBindTexture(Gl.GL_TEXTURE_2D, _glName);
                        Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, _actualSize.Width, _actualSize.Height,
                            Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, (IntPtr)pixels);
                    }
                }
                _dirty = false;
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, previous);
            }
        }

        private void CheckPixel(int x, int y)
        {
            if (x < 0 || x >= _actualSize.Width)
                throw new ArgumentOutOfRangeException("x");
            if (y < 0 || y >= _actualSize.Height)
                throw new ArgumentOutOfRangeException("y");
        }

        private static Bitmap LoadBitmap(AbsolutePath path)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            return new Bitmap((string)path);
        }

        /// <summary>
        /// Copies the bitmap into the top left of <paramref name="pixels"/>, converting it to ARGB.
        /// </summary>
        private static void CopyPixels(Bitmap bmp, int[] pixels, int stride)
        {
            Rectangle all = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData data = bmp.LockBits(all, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * stride, bmp.Width);
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        private static int Premultiply(int argb)
        {
            int a = (argb >> 24) & 0xFF;
            int r = ((argb >> 16) & 0xFF) * a / 255;
            int g = ((argb >> 8) & 0xFF) * a / 255;
            int b = (argb & 0xFF) * a / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        private static int NextPowerOfTwo(int n)
        {
            int p = 1;
            while (p < n)
                p <<= 1;
            return p;
        }
    }
}
