using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Halfling.Graphics;

namespace Halfling.Windows
{
    /// <summary>
    /// Provides an OpenGL-specific implementation of <see cref="Window"/>.
    /// </summary>
    public abstract class GLWindow : Window
    {
        /// <summary>
        /// Static because only one graphics context may exist per process; SDLWindow refuses a
        /// second instance while this is set.
        /// </summary>
        private static bool _contextCreated;
        /// <summary>
        /// Recorded each time the context is rebuilt, so code can check whether it is running on
        /// the thread that owns the GL context.
        /// </summary>
        private static Thread _contextThread;

        /// <summary>
        /// The current size of the display adapter the window resides on.
        /// </summary>
        public abstract Size AdapterSize { get; }

        /// <summary>
        /// The current display mode.
        /// </summary>
        /// <remarks>
        /// <list type="bullet">
        ///     <item>
        ///         When the value of <see cref="Window.Windowed"/> is <see langword="true"/>, this simply evaluates
        ///         to a <see cref="DisplayMode"/> which consists of the current <see cref="Window.Size"/> and the
        ///         current pixel depth of the desktop. 
        ///     </item>
        ///     <item>
        ///         When the value of <see cref="Window.Windowed"/> is <see langword="false"/>, this evaulates to the
        ///         mode of fullscreen display this <see cref="Window"/> will attempt set when its context is
        ///         created.
        ///     </item>
        /// </list>
        /// </remarks>
        public abstract DisplayMode CurrentMode { get; }

        /// <summary>
        /// Gets a collection of all the fullscreen modes suppored by the display adapter the window resides on.
        /// </summary>
        public abstract IEnumerable<DisplayMode> AvailableFullscreenModes { get; }


        /// <summary>
        /// Writes the back buffer to the front of this <see cref="Window"/>.
        /// </summary>
        protected internal abstract void SwapBuffers();
        /// <summary>
        /// These setters may only record the request; on SDLWindow they take effect at the next
        /// ResetContext.
        /// </summary>
        protected internal abstract void SetWindowed(bool windowed);
        protected internal abstract void SetFullscreenMode(DisplayMode mode);
        protected internal abstract void SetVSync(bool enabled);
        protected internal abstract void SetAA(AntialiasMode aa);
        protected internal abstract void TestCompatibility();
        /// <summary>
        /// Rebuilds the drawing surface from the stored settings and raises ContextReset; GL
        /// resources made before the call must be recreated by its listeners.
        /// </summary>
        protected internal abstract void ResetContext();

        //// Events

        internal event EventHandler<EventArgs> ContextReset;

        /// <summary>
        /// Gets or protects the value of whether the current thread contains is owned by or has
        /// exclusive access to a graphics context.
        /// </summary>
        public static bool IsContextCreated
        {
            get { return _contextCreated; }
            protected set { _contextCreated = value; }
        }

        /// <summary>
        /// Gets or protects the current thread which owns or has exclusive acess of a graphics context.
        /// </summary>
        public static Thread ContextThread
        {
            get { return _contextThread; }
            protected set { _contextThread = value; }
        }

        /// <summary>
        /// Raised after every rebuild, so listeners can reload textures and other GL state the new
        /// surface no longer holds.
        /// </summary>
        protected void InvokeContextReset() { if (ContextReset != null) ContextReset(this, EventArgs.Empty); }
    }
}
