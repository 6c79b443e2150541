using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Developer;
using Halfling.Factories;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.Windows;

namespace Halfling.Application.Bases {
	/// <summary>
	/// A base class for all types of applications, whether
	/// graphical or command-line.
	/// </summary>
	public abstract class GenericApp : State, IDisposable {
		// Disposed state, to detect multiple dispose calls.
		private bool _disposed;

		/// <summary>
		/// Gets the initial working directory.
		/// </summary>
		public AbsolutePath InitWorkingDirectory { get; private set; }

		/// <summary>
		/// Gets the command line arguments.
		/// </summary>
		public string[] CommandLineArgs { get; private set; }

		/// <summary>
		/// Gets the Serializer.
		/// </summary>
		public Serializer Serializer { get; private set; }

		/// <summary>
		/// Gets the DeviceFactory, which will be used to construct Halfling objects.
		/// </summary>
		public DeviceFactory DeviceFactory { get; private set; }

		/// <summary>
		/// Gets the window.
		/// </summary>
		public Halfling.Windows.Window Window { get; private set; }

		/// <summary>
		/// Gets the display.
		/// </summary>
		public Display Display { get; private set; }

		/// <summary>
		/// Gets the texture factory.
		/// </summary>
		public ITextureFactory TextureFactory { get; private set; }

		/// <summary>
		/// Gets the sound mixer.
		/// </summary>
		public Squawker Squawker { get; private set; }

		/// <summary>
		/// Gets the sound factory.
		/// </summary>
		public ISoundFactory SoundFactory { get; private set; }

		/// <summary>
		/// Gets the mouse.
		/// </summary>
		public Halfling.Input.Mouse Mouse { get; private set; }

		/// <summary>
		/// Gets the keyboard.
		/// </summary>
		public Keyboard Keyboard { get; private set; }

		/// <summary>
		/// Gets the touch surface.
		/// </summary>
		public TouchSurface TouchSurface { get; private set; }

		/// <summary>
		/// Gets the clock.
		/// </summary>
		public Clock Clock { get; private set; }

		/// <summary>
		/// Gets the cursor manager.
		/// </summary>
		public CursorManager CursorManager { get; private set; }

		/// <summary>
		/// Gets the default cursor.
		/// </summary>
		public Halfling.Cursors.Cursor DefaultCursor { get; private set; }

		/// <summary>
		/// Gets the default font.
		/// </summary>
		public FontRenderer DefaultFont { get; private set; }

		/// <summary>
		/// Gets the controller.
		/// </summary>
		public Controller Controller { get; private set; }

		/// <summary>
		/// Gets the developer tools.
		/// </summary>
		public IState DeveloperTools { get; private set; }

		/// <summary>
		/// The main method of the application. Supplies the developer with info about
		/// command-line args and helps with multithreading and exceptions.
		/// Invokes ApplicationSubMain.
		/// </summary>
		/// <param name="args">The command-line args.</param>
		/// <param name="debug">Whether the application is in debug mode. This enables developer mode.</param>
		public void ApplicationMain(string[] args, bool debug = false) {
			// Throw exception if necessary
			if (args == null) throw new ArgumentNullException("args");
			CommandLineArgs = args;

			// Taken before any subclass hook runs, so RestoreInitWorkingDirectory can return to
			// this directory even after a hook changes it.
			InitWorkingDirectory = new AbsolutePath(".");

			// In debug mode exceptions propagate untouched: no error.txt and no error box.
			if (debug) {
				// In debug mode, don't catch exceptions
				ApplicationSubMain(args, debug);
			}
			else {
				// In release mode, catch exceptions
				try {
					ApplicationSubMain(args, debug);
				}
				catch (Exception e) {
					// Writes the log and shows the box; the bare throw then rethrows with the
					// original stack trace, so the failure still reaches the caller.
					HandleException(e);
					throw;
				}
			}
		}

		/// <summary>
		/// The main method of the application. Invoked from ApplicationMain.
		/// Handles thread-related stuff and invokes ApplicationMainIterator
		/// on whatever thread is appropriate for the specific platform and configuration.
		/// </summary>
		/// <param name="args">The command-line args.</param>
		/// <param name="debug">Whether the application is in debug mode. This enables developer mode.</param>
		private void ApplicationSubMain(string[] args, bool debug) {
			// Create the Serializer
			Serializer = new Serializer();

			// Subclass hook
			PreInitialize();

			// Create the DeviceFactory; or, don't.
			DeviceFactory = CreateDeviceFactory();

			// Create the window; or, invoke it.
			Window = CreateWindow();

			// ApplicationMainIterator is lazy (yield), so the clock, devices and controller are
			// only created once the window starts enumerating it. Exceptions from that code
			// surface through this call.
			Window.ApplicationMain(args, ApplicationMainIterator(debug));
		}

		// A hook to be able to do things before initialization begins.
		protected virtual void PreInitialize() {
		}
		
		// This is the main body of the application. It is responsible
		// for creating and destroying all the objects.
		protected IEnumerable<ApplicationMainIterationResult> ApplicationMainIterator(bool debug) {
			// Create objects
			Clock = CreateClock();

			Display = CreateDisplay();
			if (Display != null) {
				// Font and GUI deserializers need a display, so they are registered only when
				// CreateDisplay returns one.
				Serializer.RegisterCustomDeserializer(FontRenderer.CreateDeserializer(Display, true));

				var gf = new GuiFactory(Display);
				Serializer.RegisterCustomSerializer((IGenericSerializer)gf);
				Serializer.RegisterCustomDeserializer((IGenericDeserializer)gf);
			}

			// Clock is created first because CreateTouchSurface and the touch emulator below both
			// take it.
			Squawker = CreateSquawker();
			Mouse = CreateMouse();
			Keyboard = CreateKeyboard();
			TouchSurface = CreateTouchSurface();

			// Handle inter-object compatiblity
			if (Squawker == null) {
				// This fallback runs before CreateSoundFactory, so the default sound factory
				// always gets a non-null Squawker.
				Squawker = new DummySquawker();
			}
			
			// Order matters here. A real touch surface may stand in for the mouse first. Only a
			// real mouse can then feed the touch emulator, because dummies are assigned only after
			// both checks. With neither device, both become dummies.
			if (Mouse == null && TouchSurface != null) {
				Mouse = new MouseEmulatorWithTouchSurface(TouchSurface);
			}

			// The emulator needs the clock; if an override returns no clock, the touch surface
			// falls through to the dummy.
			if (TouchSurface == null && Mouse != null && Clock != null) {
				TouchSurface = new TouchSurfaceEmulatorWithMouse(Mouse, Clock);
			}

			// From here on Squawker, Mouse, Keyboard and TouchSurface are never null.
			if (Mouse == null) {
				Mouse = new DummyMouse();
			}

			if (Keyboard == null) {
				Keyboard = new DummyKeyboard();
			}

			if (TouchSurface == null) {
				TouchSurface = new DummyTouchSurface();
			}

			// Create dependent objects
			TextureFactory = CreateTextureFactory();
			if (TextureFactory != null) {
				// The explicit casts throw InvalidCastException if a custom ITextureFactory does
				// not implement all four serializer interfaces.
				Serializer.RegisterCustomSerializer((IGenericSerializer)TextureFactory);
				Serializer.RegisterCustomDeserializer((IGenericDeserializer)TextureFactory);
				Serializer.RegisterCustomDeserializer((IXmlDeserializer)TextureFactory);
				Serializer.RegisterCustomDeserializer((ITreeDeserializer)TextureFactory);
			}

			SoundFactory = CreateSoundFactory();
			if (SoundFactory != null) {
				// The same cast rule applies: a custom ISoundFactory must implement both
				// interfaces.
				Serializer.RegisterCustomSerializer((IGenericSerializer)SoundFactory);
				Serializer.RegisterCustomDeserializer((IGenericDeserializer)SoundFactory);
			}

			// These must exist before CreateController, which passes them into the controller.
			CursorManager = CreateCursorManager();
			DefaultCursor = CreateDefaultCursor();
			DefaultFont = CreateDefaultFont();

			// Create the Controller. It must be last.
			Controller = CreateController();

			// Developer mode
			DeveloperTools = CreateDeveloperTools(debug);
			// Developer tools are created in every mode but pushed only in debug. Controller must
			// already exist, since the default CreateDeveloperTools passes it in.
			if (debug && DeveloperTools != null) {
				Controller.PushDevState(DeveloperTools);
			}

			// Subclass hook
			Initialize();

			// Enter the state machine
			foreach (var res in GetRunIterator()) {
				// Each result from the controller's loop is handed to the window's loop; the
				// application ends when the controller's iterator ends.
				yield return res;
			}
		}

		// A hook for doing initializations after all the necessary objects to exist.
		protected virtual void Initialize() {
		}
		
		/// <summary>
		/// Disposes of all resources used by the GUI.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			// Tells the GC not to run a finalizer for this instance, since resources are already
			// released.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of all resources used by the GUI.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// A second Dispose call does nothing.
			if (!_disposed) {
				if (disposing) {
					// Get rid of managed stuff
					if (DefaultFont != null) {
						DefaultFont.Dispose();
						DefaultFont = null;
					}

					if (Squawker != null) {
						Squawker.Dispose();
						Squawker = null;
					}

					if (Clock != null) {
						Clock.Dispose();
						Clock = null;
					}

					if (Keyboard != null) {
						Keyboard.Dispose();
						Keyboard = null;
					}
					
					if (Mouse != null) {
						Mouse.Dispose();
						Mouse = null;
					}

					// The display was created on the window, so it is released before the window
					// is closed last.
					if (Display != null) {
						Display.Dispose();
						Display = null;
					}

					if (Window != null) {
						Window.Close();
						Window = null;
					}
				}

				// Set even when called with disposing false, so managed members are never released
				// after that.
				_disposed = true;
			}
		}

		// Restores the initial working directory.
		protected void RestoreInitWorkingDirectory() {
			// Relies on AbsolutePath's explicit conversion to string.
			Directory.SetCurrentDirectory((string)InitWorkingDirectory);
		}

		// A hook to invoke controller.GetRunIterator. Subclasses may use this
		// to customize the manner by which the controller is run.
		protected virtual IEnumerable<ApplicationMainIterationResult> GetRunIterator() {
			return Controller.GetRunIterator(GetInitState());
		}

		// A hook to allow the initial state to be altered. Subclasses may use this
		// to supply a loader. Otherwise, simply supply 'this'.
		protected virtual IState GetInitState() {
			// The application is itself a State, so by default it is the first state run.
			return this;
		}

		// A hook to allow the developer tools to be altered
		protected virtual IState CreateDeveloperTools(bool debug) {
			// The debug flag is not used here; the decision to push happens in
			// ApplicationMainIterator.
			return new DeveloperTools(Controller);
		}

		/// <summary>
		/// A hook for all exceptions encountered.
		/// </summary>
		protected virtual void HandleException(Exception e) {
			// Write the error log to a text file.
			try {
				// The path is relative to the current directory at the time of the crash, which
				// may differ from InitWorkingDirectory. Any earlier log is overwritten.
				using (StreamWriter sw = new StreamWriter("error.txt")) {
					sw.Write(e.ToString());
				}
			}
			catch {
			}

			// Show the error log in a system dialog or OS message box.
			try {
				// DeviceFactory is still null if the exception came from the Serializer
				// constructor, PreInitialize or CreateDeviceFactory itself. The static platform
				// factory is used instead, and failures in either call are swallowed so the
				// original exception still gets rethrown.
				if (DeviceFactory != null) {
					// We can do whatever
					DeviceFactory.ShowErrorBox(e);
				}
				else {
					// DeviceFactory hasn't been created, so we're going to
					// have to attempt this.
					DeviceFactory.CurrentPlatform.ShowErrorBox(e);
				}
			}
			catch {
			}
		}

		// A hook that allows subclasses to customize the device factory.
		protected virtual DeviceFactory CreateDeviceFactory() {
			return DeviceFactory.CurrentPlatform;
		}

		// A hook that allows subclasses to customize the window.
		protected virtual Halfling.Windows.Window CreateWindow() {
			return DeviceFactory.CreateWindow(
				GetWindowCaption(),
				GetWindowLocation(),
				GetWindowSize(),
				GetWindowMaximized(),
				GetWindowResizable(),
				GetWindowIconFilePath()
			);
		}

		// A hook that allows the window caption to be customized.
		protected virtual string GetWindowCaption() {
			// GetType gives the runtime type, so a subclass named Game yields "Halfling Game
			// Application".
			return "Halfling " + GetType().Name + " Application";
		}

		// A hook that allows the window location to be customized.
		protected virtual Point GetWindowLocation() {
			return new Point(0, 0);
		}

		// A hook that allows the window size to be customized.
		protected virtual Size GetWindowSize() {
			return new Size(800, 600);
		}

		// A hook that allows the window maximization state to be customized.
		protected virtual bool GetWindowMaximized() {
			return false;
		}

		// A hook that allows the window resizability to be customized.
		protected virtual bool GetWindowResizable() {
			return false;
		}

		// A hook that allows the window icon to be customized.
		protected virtual string GetWindowIconFilePath() {
			return null;
		}

		// A hook that allows subclasses to customize the display.
		protected virtual Display CreateDisplay() {
			return DeviceFactory.CreateDisplay(
				Window,
				GetDisplayWindowed(),
				GetDisplayFullscreenMode(),
				GetDisplayVerticalSync(),
				GetDisplayAntialiasMode(),
				GetDisplayAdapter()
			);
		}

		// A hook that allows the windowed display mode to be customized.
		// Only valid for the default Halfling display.
		protected virtual bool GetDisplayWindowed() {
			return true;
		}
		
		// A hook that allows the fullscreen display mode to be customized.
		// Only valid for the default Halfling display.
		protected virtual DisplayMode GetDisplayFullscreenMode() {
			// Matches the default 800 by 600 window size.
			return new DisplayMode(800, 600, 32);
		}

		// A hook that allows the vertical sync to be customized.
		// Only valid for the default Halfling display.
		protected virtual bool GetDisplayVerticalSync() {
			return false;
		}
		
		// A hook that allows the antialias mode to be customized.
		// Only valid for the default Halfling display.
		protected virtual AntialiasMode GetDisplayAntialiasMode() {
			return AntialiasMode.None;
		}
		
		// A hook that allows the display adapter to be customized.
		// Only valid for the default Halfling display.
		protected virtual int GetDisplayAdapter() {
			return 0;
		}

		// A hook that allows subclasses to customize the texture factory.
		protected virtual ITextureFactory CreateTextureFactory() {
			// Display may be null here if CreateDisplay was overridden to return null.
			return new TextureFactory(Display);
		}

		// A hook that allows subclasses to customize the sound mixer.
		protected virtual Squawker CreateSquawker() {
			return DeviceFactory.CreateSquawker(Window);
		}

		// A hook that allows subclasses to customize the sound factory.
		protected virtual ISoundFactory CreateSoundFactory() {
			return new SoundFactory(Squawker);
		}

		// A hook that allows subclasses to customize the mouse.
		protected virtual Halfling.Input.Mouse CreateMouse() {
			return DeviceFactory.CreateMouse(Window, GetMouseHideCursor());
		}

		// A hook that allows the mouse cursor behavior to be customized.
		// Only valid for the StandardMouse.
		protected virtual bool GetMouseHideCursor() {
			return false;
		}
		
		// A hook that allows subclasses to customize the keyboard.
		protected virtual Keyboard CreateKeyboard() {
			return DeviceFactory.CreateKeyboard(Window);
		}

		// A hook that allows subclasses to customize the touch surface.
		protected virtual TouchSurface CreateTouchSurface() {
			// Clock has already been created, so it is available to pass in.
			return DeviceFactory.CreateTouchSurface(Window, Clock);
		}

		// A hook that allows subclasses to customize the clock.
		protected virtual Clock CreateClock() {
			return new StandardClock();
		}

		// A hook that allows subclasses to customize the cursor manager.
		protected virtual CursorManager CreateCursorManager() {
			return new CursorManager(null, new Point(0, 0), true);
		}

		// A hook that allows subclasses to customize the default cursor.
		protected virtual Halfling.Cursors.Cursor CreateDefaultCursor() {
			return new Halfling.Cursors.Cursor((ISprite)null, default(Direction), default(Vector));
		}

		// A hook that allows subclasses to customize the default font.
		protected virtual FontRenderer CreateDefaultFont() {
			// This also replaces the shared static FontRenderer.Default; an override that skips it
			// leaves Default as it was.
			FontRenderer.Default = new FontRenderer(Display, new Font("", 10), true);
			return FontRenderer.Default;
		}

		// A hook that allows subclasses to customize the controller.
		protected virtual Controller CreateController() {
			// Takes every object created before it, which is why it has to be created last.
			return new Controller(
				Window,
				Display,
				Squawker,
				Mouse,
				Keyboard,
				TouchSurface,
				Clock,
				null,
				CursorManager,
				DefaultCursor,
				GetControllerDebugMode(),
				DefaultFont,
				GetControllerFixedRateUpdate(),
				GetControllerUpdateInterval(),
				GetControllerSyncDrawToUpdate(),
				GetControllerUpdateResetThreshold(),
				GetControllerAutoPause()
			);
		}

		// A hook that allows the controller debug mode to be customized.
		protected virtual DebugMode GetControllerDebugMode() {
			return DebugMode.FpsInCorner;
		}

		// A hook that allows the controller fixed-rate update to be customized.
		protected virtual bool GetControllerFixedRateUpdate() {
			return true;
		}

		// A hook that allows the controller update interval to be customized.
		protected virtual Time GetControllerUpdateInterval() {
			// 1.0 / 60.0 ≈ 0.01667, so sixty fixed updates fit in each 1.0 of Time.
			return new Time(1.0 / 60.0);
		}

		// A hook that allows the controller sync draw to update to be customized.
		protected virtual bool GetControllerSyncDrawToUpdate() {
			return true;
		}
		
		// A hook that allows the controller update reset threshold to be customized.
		protected virtual Time GetControllerUpdateResetThreshold() {
			// 1.0 equals sixty of the default update intervals.
			return new Time(1.0);
		}
		
		// A hook that allows the controller auto-pause behavior to be customized.
		protected virtual bool GetControllerAutoPause() {
			return false;
		}
	}
}
