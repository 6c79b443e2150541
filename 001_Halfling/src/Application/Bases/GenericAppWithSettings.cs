/*
 * Loads the window, display and debug-mode settings from a tree-structured text file before the
 * app initializes, and hands them to the base app through the Get overrides. PreInitialize must
 * run first: it makes sure the file exists, opens it as SettingsFile and deserializes it into the
 * private InitDeviceSettings tree that every getter reads. SaveSettings writes the live window,
 * display and controller state back under the same paths and saves the file, so the next start
 * reads it back.
 */
namespace Halfling.Application.Bases
{
	using System.IO;
	using System.Drawing;
	using Path = Halfling.Path;
	using Halfling.Graphics;
	using Halfling.Serialization;
	using Halfling.TreeData;
	
	public abstract class GenericAppWithSettings : Halfling.Application.Bases.GenericApp
	{
		/// <summary>
		/// Filled once in PreInitialize and null until then, so the Get overrides below throw if
		/// called earlier.
		/// </summary>
		private InitDeviceSettings _initDeviceSettings;
		
		/// <summary>
		/// Returns the settings file for this app.
		/// </summary>
		public TreeFile SettingsFile { get; private set; }
		
		protected override void PreInitialize()
		{
			base.PreInitialize();
			
			Path settingsFilePath = GetSettingsFilePath();
			
			if( !Directory.Exists( settingsFilePath.Directory.ToString() ) )
			{
				Directory.CreateDirectory( settingsFilePath.Directory.ToString() );
			}
			
			// A missing file is created empty and its stream closed at once, so the handle is
			// released before TreeFile opens the path; every Init field is marked Optional and has
			// a default for when the file is empty.
			if( !File.Exists( settingsFilePath ) )
			{
				File.Create( settingsFilePath ).Close();
			}
			
			this.SettingsFile = new TreeFile( settingsFilePath );
			
			// Read once at startup: later writes to SettingsFile don't reach the getters below,
			// which keep returning these values.
			this._initDeviceSettings = this.Serializer.TreeDeserialize<InitDeviceSettings>( this.SettingsFile );
		}
		
		/// <summary>
		/// Saves this app's settings to the app's settings file.
		/// </summary>
		protected virtual void SaveSettings()
		{
			if( this.Window != null )
			{
				// Window geometry is written only while windowed, or when there is no Display, so
				// running fullscreen keeps the last windowed location, size and maximized flag in
				// the file.
				if( this.Display == null || this.Display.Windowed )
				{
					// These paths mirror the field layout of InitDeviceSettings; for example
					// Display/Window/Size matches Display.Window.Size, which is how a saved value
					// is read back by PreInitialize.
					this.SettingsFile.TreeSerialize( "Display/Window/Location", this.Window.Location );
					this.SettingsFile.TreeSerialize( "Display/Window/Size", this.Window.Size );
					this.SettingsFile.TreeSerialize( "Display/Window/Maximized", this.Window.Maximized );
				}
			}
			
			if( this.Display != null )
			{
				this.SettingsFile.TreeSerialize( "Display/Windowed", this.Display.Windowed );
				this.SettingsFile.TreeSerialize( "Display/FullscreenMode", this.Display.FullscreenMode );
				this.SettingsFile.TreeSerialize( "Display/VerticalSync", this.Display.VerticalSync );
				this.SettingsFile.TreeSerialize( "Display/AntialiasMode", this.Display.AntialiasMode );
				this.SettingsFile.TreeSerialize( "Display/Adapter", this.Display.Adapter );
			}
			
			if( this.Controller != null )
			{
				this.SettingsFile.TreeSerialize( "DebugMode", this.Controller.DebugMode );
			}
			
			this.SettingsFile.Format( Formatters.Normal );
			
			this.SettingsFile.Save();
		}
		
		protected virtual string GetSettingsFilePath()
		{
			// A relative path, so it resolves against the process's current directory; subclasses
			// override this to move the file.
			return "Settings.txt";
		}
		
		protected override Point GetWindowLocation()
		{
			return this._initDeviceSettings.Display.Window.Location;
		}

		protected override Size GetWindowSize()
		{
			return this._initDeviceSettings.Display.Window.Size;
		}
		
		protected override bool GetWindowMaximized()
		{
			return this._initDeviceSettings.Display.Window.Maximized;
		}
		
		protected override int GetDisplayAdapter()
		{
			return this._initDeviceSettings.Display.Adapter;
		}

		protected override AntialiasMode GetDisplayAntialiasMode()
		{
			return this._initDeviceSettings.Display.AntialiasMode;
		}

		protected override DisplayMode GetDisplayFullscreenMode()
		{
			return this._initDeviceSettings.Display.FullscreenMode;
		}

		protected override bool GetDisplayVerticalSync()
		{
			return this._initDeviceSettings.Display.VerticalSync;
		}

		protected override bool GetDisplayWindowed()
		{
			return this._initDeviceSettings.Display.Windowed;
		}
		
		protected override DebugMode GetControllerDebugMode()
		{
			return this._initDeviceSettings.DebugMode;
		}
		
		[AutoSerializable]
		private class InitDeviceSettings : IAutoDeserializable
		{
			#region IAutoDeserializable Members
			
			void IAutoDeserializable.AfterAutoDeserialize( Serializer s )
			{
				// If Display is null after deserialization, it is replaced with defaults so
				// getters such as GetDisplayAdapter never dereference null.
				if( this.Display == null )
				{
					this.Display = new InitDisplaySettings();
				}
			}
			
			#endregion

			[Serial, Optional]
			public InitDisplaySettings Display = new InitDisplaySettings();
			
			[Serial, Optional]
			public DebugMode DebugMode;
		}
		
		[AutoSerializable]
		private class InitDisplaySettings : IAutoDeserializable
		{
			#region IAutoDeserializable Members
			
			void IAutoDeserializable.AfterAutoDeserialize( Serializer s )
			{
				if( this.Window == null )
				{
					this.Window = new InitWindowSettings();
				}
				
				// A DisplayMode equal to a default-constructed one is treated as unset and reset
				// to 800 by 600 at 32, the same value as the field initializer.
				if( this.FullscreenMode == new DisplayMode() )
				{
					this.FullscreenMode = new DisplayMode( 800, 600, 32 );
				}
			}
			
			#endregion

			[Serial, Optional]
			public InitWindowSettings Window = new InitWindowSettings();
			
			[Serial, Optional( true )]
			public bool Windowed = true;
			
			[Serial, Optional]
			public DisplayMode FullscreenMode = new DisplayMode( 800, 600, 32 );
			
			[Serial, Optional]
			public bool VerticalSync;
			
			[Serial, Optional]
			public AntialiasMode AntialiasMode;
			
			[Serial, Optional]
			public int Adapter = 0;
		}
		
		[AutoSerializable]
		private class InitWindowSettings : IAutoDeserializable
		{
			#region IAutoDeserializable Members
			
			void IAutoDeserializable.AfterAutoDeserialize( Serializer s )
			{
				// An empty size (0 by 0) falls back to 800 by 600; Location gets no such check, so
				// Point.Empty (0,0) is kept as a real position.
				if( this.Size == Size.Empty )
				{
					this.Size = new Size( 800, 600 );
				}
			}
			
			#endregion

			[Serial, Optional]
			public Point Location = Point.Empty;
			
			[Serial, Optional]
			public Size Size = new Size( 800, 600 );
			
			[Serial, Optional]
			public bool Maximized = false;
		}
	}
}
