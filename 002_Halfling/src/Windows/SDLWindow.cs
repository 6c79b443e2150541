/*
 * Wraps SDL's single video surface as an OpenGL window. The constructor claims the static context
 * flag from GLWindow, starts SDL video and audio, caches the fullscreen modes and sets the
 * caption. The windowed, fullscreen-mode, vsync and antialias setters only store values, and
 * ResetContext reads them to set GL attributes and call SDL_SetVideoMode, so they apply at the
 * next reset. HandleEvents drains SDL's queue and turns focus, minimize, wheel, Unicode key,
 * resize and quit events into the base class events. Close shuts SDL down and frees the flag;
 * afterwards members that check _closed throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using Halfling.Graphics;
using Tao.Sdl;

namespace Halfling.Windows
{
    public sealed class SDLWindow : GLWindow
    {
        /// <summary>
        /// Client size in pixels for windowed mode; changed by the Size setter and by SDL resize
        /// events.
        /// </summary>
        private Size _size;
        /// <summary>
        /// Starts true, so a reset opens a window unless SetWindowed(false) was called first.
        /// </summary>
        private bool _windowed = true;
        private readonly bool _resizable;
        /// <summary>
        /// Read only when _windowed is false; its width, height and ColorDepth go to
        /// SDL_SetVideoMode.
        /// </summary>
        private DisplayMode _fullscreenMode;
        private bool _vsync;
        private AntialiasMode _aa;
        private string _caption;
        /// <summary>
        /// Filled once in the constructor with the sorted 16-bit and 32-bit fullscreen modes.
        /// </summary>
        private DisplayMode[] _availableFullscreenModes;
        private bool _closed;


        //// Events

        public event EventHandler<CharTypedEventArgs> CharTyped;


        //// Constructors

        public SDLWindow(string caption, Size size, bool resizable)
        {
            // IsContextCreated is static on GLWindow, so a second instance throws until Close
            // clears the flag.
            if (IsContextCreated) throw new InvalidOperationException(
                "Only one SDLWindow may be created at a time.");
            IsContextCreated = true;
            _size = size;
            _resizable = resizable;
            // A nonzero return means failure; the one-argument SDLException reads SDL's error
            // text.
            if (Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO | Sdl.SDL_INIT_AUDIO) != 0)
                throw new SDLException("SDL_Init");
            PopulateAvailableFullscreenModes();
            // Key repeat starts after 250 ms and then repeats every 1000 ms.
            Sdl.SDL_EnableKeyRepeat(250, 1000);
            // Enables Unicode translation so keysym.unicode is filled for the KEYDOWN handling in
            // HandleEvents.
            Sdl.SDL_EnableUNICODE(1);
            // Goes through the property so both the field and SDL's window title are set.
            Caption = caption;
        }


        //// Overriden Members

        /// <summary>
        /// Terminates SDL and all of the resources consumed by this <see cref="Window"/>.
        ///	</summary>
        public override void Close()
        {
            // SDL_Quit shuts down every SDL subsystem; clearing the static flag then lets a new
            // SDLWindow be created.
            Sdl.SDL_Quit();
            IsContextCreated = false;
            _closed = true;
            InvokeClosed();
        }

        public override Size Size
        {
            get { return _size; }
            set
            {
                if (_closed) throw new ObjectDisposedException(GetType().FullName);

                // An equal size skips the reset and the event, e.g. setting 800x600 on an 800x600
                // window does nothing.
                if (_size != value)
                {
                    _size = value;
                    // The surface is recreated at the new size before Resized fires, so handlers
                    // see the new context.
                    ResetContext();
                    InvokeResized();
                }
            }
        }

        public override Point Location
        {
            // Location is not tracked: it reads as the origin, and the setter only checks for
            // closure.
            get { return new Point(0, 0); }
            set { if (_closed) throw new ObjectDisposedException(GetType().FullName); }
        }

        public override string Caption
        {
            get { return _caption; }
            set
            {
                if (_closed) throw new ObjectDisposedException(GetType().FullName);
                if (value == null) throw new ArgumentNullException("value");

                _caption = value;
                // SDL takes a window title and an icon title; the same string is used for both.
                Sdl.SDL_WM_SetCaption(value, value);
            }
        }

        public override bool Maximized
        {
            // Maximized state is not tracked and reads as false.
            get { return false; }
            set { if (_closed) throw new ObjectDisposedException(GetType().FullName); }
        }

        public override unsafe Size AdapterSize
        {
            get
            {
                if (_closed) throw new ObjectDisposedException(GetType().FullName);
                // Reads current_w and current_h from SDL's video info struct through an unsafe
                // pointer.
                Sdl.SDL_VideoInfo* vi = (Sdl.SDL_VideoInfo*)Sdl.SDL_GetVideoInfo();
                return new Size(vi->current_w, vi->current_h);
            }
        }

        public override unsafe DisplayMode CurrentMode
        {
            get
            {
                if (_closed) throw new ObjectDisposedException(GetType().FullName);
                // Windowed gives the window size plus the desktop's bits per pixel, e.g. 800x600
                // on a 32-bit desktop gives 800x600x32; fullscreen gives the stored mode, which
                // may not be applied yet.
                return _windowed ? // if in windowed mode, return size and desktop depth
                    new DisplayMode(Size.Width, Size.Height,
                    ((Sdl.SDL_PixelFormat*)((Sdl.SDL_VideoInfo*)Sdl.SDL_GetVideoInfo())->vfmt)->BitsPerPixel) :
                    _fullscreenMode; // else return fullscreen mode
            }
        }


        //// Methods

        public override IEnumerable<DisplayMode> AvailableFullscreenModes
        {
            get
            {
                if (_closed) throw new ObjectDisposedException(GetType().FullName);
                // Because this is an iterator, the closed check runs when enumeration starts, not
                // when the property is read; callers get the items but not the array.
                foreach (DisplayMode mode in _availableFullscreenModes) yield return mode;
            }
        }

        /// <summary>
        /// Net wheel clicks since the last reset: each wheel-up press adds one and each wheel-down
        /// press subtracts one, so three up and one down give 2.
        /// </summary>
        public int WheelVelocity { get; private set; }

        /// <summary>
        /// Sets the window icon from an image file; it shows only if set before the display
        /// creates the video mode.
        /// </summary>
        public void SetIcon(string iconPath)
        {
            if (_closed) throw new ObjectDisposedException(GetType().FullName);
            if (iconPath == null) throw new ArgumentNullException("iconPath");

            // SDL_image loads the file into a surface; a zero pointer is failure, reported with
            // IMG_GetError text.
            IntPtr icon = SdlImage.IMG_Load(iconPath);
            if (icon == IntPtr.Zero)
                throw new SDLException("IMG_Load", SdlImage.IMG_GetError());
            // A null mask is passed; the loaded surface is freed right after the call.
            Sdl.SDL_WM_SetIcon(icon, null);
            Sdl.SDL_FreeSurface(icon);
        }

        public void ResetWheelVelocity()
        {
            if (_closed) throw new ObjectDisposedException(GetType().FullName);
            WheelVelocity = 0;
        }

        public override string GetDebugText()
        {
            if (_closed) throw new ObjectDisposedException(GetType().FullName);
            // Lists the type name and client size, each on its own line.
            StringBuilder sb = new StringBuilder("");
            sb.Append(GetType().Name + "\n");
            sb.Append("  client size: " + _size + "\n");
            return sb.ToString();
        }


        //// Protected "Virtual" Members

        protected override unsafe void HandleEvents()
        {
            if (_closed) throw new ObjectDisposedException(GetType().FullName);
            // SDL_PollEvent returns 0 once the queue is empty, so each call processes every
            // pending event and then returns.
            for (Sdl.SDL_Event e; Sdl.SDL_PollEvent(out e) != 0; )
            {
                switch (e.type)
                {
                    case Sdl.SDL_ACTIVEEVENT:
                        // One active event can carry both the visibility and the input-focus bits,
                        // so both are checked independently; a nonzero gain means the state was
                        // gained.
                        if ((e.active.state & Sdl.SDL_APPACTIVE) != 0)
                        {
                            if (e.active.gain != 0) InvokeRestored();
                            else InvokeMinimized();
                        }
                        if ((e.active.state & Sdl.SDL_APPINPUTFOCUS) != 0)
                        {
                            if (e.active.gain != 0) InvokeActivated();
                            else InvokeDeactivated();
                        }
                        break;

                    case Sdl.SDL_MOUSEBUTTONDOWN:
                        // SDL reports wheel motion as button presses; other buttons are ignored.
                        switch (e.button.button)
                        {
                            case Sdl.SDL_BUTTON_WHEELUP: WheelVelocity++; break;
                            case Sdl.SDL_BUTTON_WHEELDOWN: WheelVelocity--; break;
                        } break;

                    case Sdl.SDL_KEYDOWN:
                        // Keys with no character, such as Shift, give unicode 0 and raise no
                        // CharTyped.
                        if (e.key.keysym.unicode != 0) InvokeCharTyped((char)e.key.keysym.unicode);
                        break;

                    case Sdl.SDL_VIDEORESIZE:
                        // A user resize bypasses the Size setter and its equality check and writes
                        // the field directly, then recreates the context at the new size.
                        _size = new Size(e.resize.w, e.resize.h);
                        ResetContext();
                        InvokeResized();
                        break;

                    // InvokeClosing returning true vetoes the quit: continue moves to the next
                    // event without closing.
                    case Sdl.SDL_QUIT: if (InvokeClosing()) continue; Close(); break;
                }
            }
        } 
        

        private void InvokeCharTyped(char character)
        {
            // Handlers run synchronously on the thread calling HandleEvents.
            if (CharTyped != null) CharTyped(this, new CharTypedEventArgs(character));
        }

        protected internal override void SwapBuffers() { Sdl.SDL_GL_SwapBuffers(); }
        /// <summary>
        /// These setters only store values; they take effect at the next ResetContext.
        /// </summary>
        protected internal override void SetWindowed(bool windowed) { _windowed = windowed; }
        protected internal override void SetFullscreenMode(DisplayMode mode) { _fullscreenMode = mode; }
        protected internal override void SetVSync(bool enabled) { _vsync = enabled; }
        protected internal override void SetAA(AntialiasMode aa) { _aa = aa; }

        protected internal override void TestCompatibility() { }

        protected internal override void ResetContext()
        {
            // SDL_OPENGL makes SDL_SetVideoMode create an OpenGL context instead of a plain
            // drawing surface.
            int flags = Sdl.SDL_HWSURFACE | Sdl.SDL_OPENGL; // flags for SDL_SetVideoMode
            int width, height, depth;

            if (_windowed)
            {
                if (_resizable) flags |= Sdl.SDL_RESIZABLE; // user resizable window flag

                width = _size.Width;
                height = _size.Height;
                // A depth of 0 tells SDL_SetVideoMode to use the display's current bit depth.
                depth = 0;
            }
            else
            {
                flags |= Sdl.SDL_FULLSCREEN;

                width = _fullscreenMode.Width;
                height = _fullscreenMode.Height;
                depth = _fullscreenMode.ColorDepth;
            }

            // X2, X4 and X8 enable one multisample buffer with 2, 4 or 8 samples.
            if (_aa != AntialiasMode.None)
            {
                Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_MULTISAMPLEBUFFERS, 1);
                switch (_aa)
                {
                    case AntialiasMode.X2:
                        Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_MULTISAMPLESAMPLES, 2);
                        break;
                    case AntialiasMode.X4:
                        Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_MULTISAMPLESAMPLES, 4);
                        break;
                    case AntialiasMode.X8:
                        Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_MULTISAMPLESAMPLES, 8);
                        break;
                }
            }
            else
            {
                // GL attributes from an earlier reset stay set, so multisampling is cleared here
                // explicitly.
                Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_MULTISAMPLEBUFFERS, 0);
                Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_MULTISAMPLESAMPLES, 0);
            }

            // Each context requests 24-bit depth, 8-bit stencil and double buffering, with swap
            // control set to 1 or 0 from the vsync flag.
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_DEPTH_SIZE, 24);
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_STENCIL_SIZE, 8);
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_DOUBLEBUFFER, 1);
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_SWAP_CONTROL, _vsync ? 1 : 0);
            // A zero surface pointer means the mode could not be set.
            if (Sdl.SDL_SetVideoMode(width, height, depth, flags) == IntPtr.Zero) 
                throw new SDLException("SDL_SetVideoMode");
            // Records the creating thread in the static ContextThread, then notifies ContextReset
            // listeners that the context was recreated.
            ContextThread = Thread.CurrentThread;
            InvokeContextReset();
        }

        private unsafe void PopulateAvailableFullscreenModes()
        {
            var modes = new System.Collections.Generic.List<DisplayMode>();

            // Each query format sets only the bit depth; its other fields stay zero.
            var format16bit = new Sdl.SDL_PixelFormat { BitsPerPixel = 16 };
            var format32bit = new Sdl.SDL_PixelFormat { BitsPerPixel = 32 };

            // A null result from the binding becomes an empty array, so the loop adds nothing.
            foreach (Sdl.SDL_Rect rect in Sdl.SDL_ListModes(
                (IntPtr)(void*)&format16bit,
                (int)(Sdl.SDL_HWSURFACE | Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF | Sdl.SDL_FULLSCREEN)) ?? new Sdl.SDL_Rect[0])
                modes.Add(new DisplayMode(rect.w, rect.h, 16));

            foreach (Sdl.SDL_Rect rect in Sdl.SDL_ListModes(
                (IntPtr)(void*)&format32bit,
                (int)(Sdl.SDL_HWSURFACE | Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF | Sdl.SDL_FULLSCREEN)) ?? new Sdl.SDL_Rect[0])
                modes.Add(new DisplayMode(rect.w, rect.h, 32));

            // Sort uses DisplayMode's default ordering.
            modes.Sort();
            _availableFullscreenModes = modes.ToArray();
        }
    }
}
