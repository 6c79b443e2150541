using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Halfling.Audio;
using Halfling.Errors;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Windows;

namespace Halfling.Application
{
    /// <summary>
    /// Creates the window and the devices of a platform. The SdlOpenGL classes live in the
    /// backend assembly, Backend.dll next to this one, which is loaded by reflection because it
    /// builds on this assembly.
    /// </summary>
    public class DeviceFactory
    {
        private const string BackendAssemblyFile = "Backend.dll";

        private static readonly object _sync = new object();
        private static DeviceFactory _currentPlatform;
        private static Assembly _backend;

        /// <summary>
        /// Gets the factory for the platform this process runs on.
        /// </summary>
        public static DeviceFactory CurrentPlatform
        {
            get
            {
                lock (_sync)
                {
                    if (_currentPlatform == null)
                        _currentPlatform = new DeviceFactory(DevicePlatform.SdlOpenGL);
                    return _currentPlatform;
                }
            }
        }

        public DeviceFactory(DevicePlatform platform)
        {
            if (platform != DevicePlatform.SdlOpenGL)
                throw new NotSupportedException("Unknown device platform '" + platform + "'.");
        }

        /// <summary>
        /// Creates the application window. SDL 1.2 places the window itself, so the location and
        /// maximized state are not applied; the icon is set when a path is given.
        /// </summary>
        public Window CreateWindow(string caption, Point location, Size size, bool maximized, bool resizable, string iconPath)
        {
            var window = (Window)CreateBackend("Halfling.Windows.SDLWindow", caption, size, resizable);
            if (iconPath != null)
                window.GetType().GetMethod("SetIcon").Invoke(window, new object[] { iconPath });
            return window;
        }

        /// <summary>
        /// Creates the display of a window made by this factory; SDL 1.2 has one adapter, so the
        /// adapter number is not used.
        /// </summary>
        public Display CreateDisplay(Window window, bool windowed, DisplayMode fullscreenMode, bool verticalSync, AntialiasMode antialiasMode, int adapter)
        {
            if (window == null) throw new ArgumentNullException("window");
            return (Display)CreateBackend("Halfling.Graphics.GLDisplay", window, windowed, fullscreenMode, verticalSync, antialiasMode);
        }

        /// <summary>
        /// Creates the sound mixer, or returns null when no sound device can be opened.
        /// </summary>
        public Squawker CreateSquawker(Window window)
        {
            if (window == null) throw new ArgumentNullException("window");
            try
            {
                return (Squawker)CreateBackend("Halfling.Audio.ALSquawker", window);
            }
            catch (Exception e)
            {
                if (e is DllNotFoundException || e.GetType().Name == "ALCException")
                    return null;
                throw;
            }
        }

        public Mouse CreateMouse(Window window, bool hideCursor)
        {
            if (window == null) throw new ArgumentNullException("window");
            return (Mouse)CreateBackend("Halfling.Input.StandardMouse", window, hideCursor);
        }

        public Keyboard CreateKeyboard(Window window)
        {
            if (window == null) throw new ArgumentNullException("window");
            return (Keyboard)CreateBackend("Halfling.Input.StandardKeyboard", window);
        }

        /// <summary>
        /// SDL 1.2 has no touch input, so this returns null and the application emulates touches
        /// with the mouse.
        /// </summary>
        public TouchSurface CreateTouchSurface(Window window, Clock clock)
        {
            return null;
        }

        /// <summary>
        /// Shows the error box for an exception and waits until it is closed.
        /// </summary>
        public void ShowErrorBox(Exception e)
        {
            ErrorBox.Show(e);
        }

        private static Assembly LoadBackend()
        {
            lock (_sync)
            {
                if (_backend == null)
                {
                    // CodeBase is where the assembly was loaded from, also when a test runner
                    // runs a shadow copy of it.
                    string dir = System.IO.Path.GetDirectoryName(new Uri(typeof(DeviceFactory).Assembly.CodeBase).LocalPath);
                    string file = System.IO.Path.Combine(dir, BackendAssemblyFile);
                    if (!File.Exists(file))
                        throw new FileNotFoundException("The device backend '" + file + "' was not found.", file);
                    _backend = Assembly.LoadFrom(file);
                }
                return _backend;
            }
        }

        /// <summary>
        /// Constructs a backend class; an exception from its constructor is rethrown as it is.
        /// </summary>
        private static object CreateBackend(string typeName, params object[] args)
        {
            Type type = LoadBackend().GetType(typeName, true);
            try
            {
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
