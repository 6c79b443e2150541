/*
 * Sets up and runs the game's application object on top of the Halfling framework. PreInitialize
 * creates the random generator, reads the command-line options, and loads the string table and the
 * GUI data file. Initialize then loads the settings, builds the GUI renderers and creates Assets,
 * which GetInitState returns as the first state. A single UDP network messenger is created lazily
 * and shared by the LAN and Internet lobby paths, and Dispose releases it. The Set*EndState
 * methods choose which state follows each game mode, and the update check runs on its own thread,
 * handing its dialog to the controller through the InputStarting event.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Halfling;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Errors;
using Halfling.Geometry.Dim2;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Network;
using Halfling.Network.Udp;
using Halfling.Parsing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.TreeData;
using TankyTank.Lobby;
using TankyTank.Gui;

namespace TankyTank
{
	internal class App : GenericAppWithSettings
	{
		/// <summary>
		/// Set from the "framesleep" argument, or Time.Zero when it is absent, and copied onto the
		/// controller in CreateController.
		/// </summary>
		private Time _frameSleep;
		/// <summary>
		/// Null means CreateDeviceFactory uses the current platform; otherwise it holds the value
		/// parsed from the "platform" argument.
		/// </summary>
		private DevicePlatform? _forcePlatform;
		/// <summary>
		/// Created on first use by GetNetworkMessenger, and disposed only by this App's Dispose.
		/// </summary>
		private NetworkMessenger _networkMessenger;
		private bool _disposed;

		public IRand Rand
		{
			get;
			private set;
		}

		public Settings Settings
		{
			get;
			private set;
		}

		public StringTable Strings
		{
			get;
			private set;
		}

		public IGuiRenderer GuiRenderer
		{
			get;
			private set;
		}

		public IGuiRenderer NormalGuiRenderer
		{
			get;
			private set;
		}

		public IGuiRenderer DropdownGuiRenderer
		{
			get;
			private set;
		}

		public Assets Assets
		{
			get;
			private set;
		}

		public int Port
		{
			get;
			private set;
		}

		public TreeFile GuiDataFile
		{
			get;
			private set;
		}

		/// <summary>
		/// Assigned by other code; SetInternetEndState dereferences it without a null check, so it
		/// must be set before that method runs.
		/// </summary>
		public RemoteClient InternetLobbyServer
		{
			get;
			set;
		}

		public string InternetLobbyName
		{
			get;
			set;
		}

		/// <summary>
		/// Lets callers ask whether a messenger exists without creating one, which
		/// GetNetworkMessenger would do.
		/// </summary>
		public bool NetworkMessengerCreated
		{
			get
			{
				return _networkMessenger != null;
			}
		}

		public Game.RulesContents Rules
		{
			get
			{
				return Assets.Rules;
			}
		}

		static void Main(string[] args)
		{
			ErrorBox.ReportURL = "http://www.game-site.example/ereport.php";
			ErrorBox.ReportString = "Be a TEAM PLAYER: Report this error.";
			ErrorBox.AdditionalInfo = OSDetector.CurrentOS + "\n0.10.7";

			// The using block makes Dispose run after SaveSettings, so the settings are saved
			// while the app is still alive.
			using(App app = new App())
			{
				app.ApplicationMain(args, false);
				app.SaveSettings();
			}
		}

		protected override void PreInitialize()
		{
			base.PreInitialize();

			// Created before CreateGuiRenderers, which passes Rand to every slide-and-fade
			// renderer.
			Rand = new CurranRand();

			ParseCommandLineArgs();

			TreeFile stringsFile = new TreeFile(Constants.StringsFile);
			Strings = Serializer.TreeDeserialize<StringTable>(stringsFile);

			GuiDataFile = new TreeFile(Constants.GuiDataFile);
		}

		/// <summary>
		/// Each of the three options follows the same rule: if it is absent, a default applies; if
		/// it is present with no value, a CmdLineArgumentParseException is thrown; otherwise the
		/// value is parsed. For example, with no "port" option Port is 10000, and "port" with the
		/// value 12345 gives 12345. A value int.Parse cannot read also throws.
		/// </summary>
		private void ParseCommandLineArgs()
		{
			CmdLineArgumentList cmdLine = new CmdLineArgumentList(CommandLineArgs);

			if(cmdLine.Contains("port"))
			{
				var port = cmdLine["port"];

				if(port.HasValue)
				{
					Port = int.Parse(port.Value);
				}
				else
				{
					throw new CmdLineArgumentParseException("The command-line argument 'port' was specified without a value.");
				}
			}
			else
			{
				Port = 10000;
			}

			if(cmdLine.Contains("framesleep"))
			{
				var frameSleep = cmdLine["framesleep"];

				if(frameSleep.HasValue)
				{
					_frameSleep = Time.Parse(frameSleep.Value);
				}
				else
				{
					throw new CmdLineArgumentParseException("The command-line argument 'framesleep' was specified without a value.");
				}
			}
			else
			{
				_frameSleep = Time.Zero;
			}

			if(cmdLine.Contains("platform"))
			{
				var platform = cmdLine["platform"];

				if(platform.HasValue)
				{
					// The parse ignores case, so the value matches a DevicePlatform member name in
					// any letter case.
					_forcePlatform = (DevicePlatform)Enum.Parse(typeof(DevicePlatform), platform.Value, true);
				}
				else
				{
					throw new CmdLineArgumentParseException("The command-line argument 'platform' was specified without a value.");
				}
			}
			else
			{
				_forcePlatform = null;
			}
		}

		protected override void Initialize()
		{
			// Loaded before CreateGuiRenderers because the renderer delegates read
			// Settings.AnimateGui. They read it on every call, so toggling the setting takes
			// effect without rebuilding the chains.
			Settings = Serializer.TreeDeserialize<Settings>(SettingsFile);

			CreateGuiRenderers();

			Assets = new Assets(this);
		}

		/// <summary>
		/// Each chain is built inside-out: PlainGuiRenderer is innermost, then slide-out, slide-in,
		/// mouseover and position transitions wrap it in turn. The dropdown chain differs only in
		/// its zero slide offsets. GuiRenderer picks one of the two for each gui through
		/// PickGuiRenderer.
		/// </summary>
		private void CreateGuiRenderers()
		{
			GuiRenderer = new SelfReplacingGuiRenderer(PickGuiRenderer);

			IGuiRenderer normalGuiRendererChain = PlainGuiRenderer.Instance;

			normalGuiRendererChain = new SlideAndFadeOutGuiRenderer(Controller, Display, Clock, Rand, new Vector(100, 10), new Time(0.2), new Time(0.2), new Time(0.025), normalGuiRendererChain);
			normalGuiRendererChain = new SlideAndFadeInGuiRenderer(Display, Clock, Rand, new Vector(-100, -10), new Time(0.2), new Time(0.2), new Time(0.025), normalGuiRendererChain);
			normalGuiRendererChain = new MouseoverTransitionGuiRenderer(Display, Clock, null, new Time(0.15), Time.Zero, normalGuiRendererChain);
			normalGuiRendererChain = new PositionTransitionGuiRenderer(Display, Clock, null, new Time(0.2), Time.Zero, normalGuiRendererChain);

			// The lambda captures the built chain and falls back to PlainGuiRenderer whenever
			// animation is turned off.
			NormalGuiRenderer = new DelegatingGuiRenderer(gui => !Settings.AnimateGui ? PlainGuiRenderer.Instance : normalGuiRendererChain);

			IGuiRenderer dropdownGuiRendererChain = PlainGuiRenderer.Instance;

			dropdownGuiRendererChain = new SlideAndFadeOutGuiRenderer(Controller, Display, Clock, Rand, new Vector(0, 0), new Time(0.2), new Time(0.2), new Time(0.025), dropdownGuiRendererChain);
			dropdownGuiRendererChain = new SlideAndFadeInGuiRenderer(Display, Clock, Rand, new Vector(0, 0), new Time(0.2), new Time(0.2), new Time(0.025), dropdownGuiRendererChain);
			dropdownGuiRendererChain = new MouseoverTransitionGuiRenderer(Display, Clock, null, new Time(0.15), new Time(0), dropdownGuiRendererChain);
			dropdownGuiRendererChain = new PositionTransitionGuiRenderer(Display, Clock, null, new Time(0.2), new Time(0), dropdownGuiRendererChain);

			DropdownGuiRenderer = new DelegatingGuiRenderer(gui => !Settings.AnimateGui ? PlainGuiRenderer.Instance : dropdownGuiRendererChain);
		}

		/// <summary>
		/// _disposed makes a repeat call skip the messenger. The messenger is disposed only when
		/// disposing is true, and base.Dispose is called every time.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				if(disposing && _networkMessenger != null)
				{
					_networkMessenger.Dispose();
					_networkMessenger = null;
				}

				_disposed = true;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The first response line is compared with the running version. If they differ, each later
		/// line is read as "os: installer", split at the first colon only, so the installer part
		/// may contain colons. A line matching the current OS ignoring case wins and ends the scan,
		/// and a "default" line is kept unless a match comes later. For example, "default: a" then
		/// "Windows: b" gives b on Windows and a elsewhere. Any exception, including the
		/// no-installer case, ends the check silently in the catch.
		/// </summary>
		public void CheckForUpdates()
		{
			new Thread(
				() =>
				{
					try
					{
						using(Stream stream = WebRequest.Create("http://www.game-site.example/version.txt").GetResponse().GetResponseStream())
						{
							using(StreamReader reader = new StreamReader(stream))
							{
								if(reader.ReadLine() != "0.10.7")
								{
									string installer = null;
									string line;

									while((line = reader.ReadLine()) != null)
									{
										string[] lineSplit = line.Split(new[] { ':' }, 2);
										string os = lineSplit[0].Trim();

										if(string.Equals(os, OSDetector.CurrentOS.ToString(), StringComparison.OrdinalIgnoreCase))
										{
											installer = lineSplit[1].Trim();
											break;
										}
										else if(os == "default")
										{
											installer = lineSplit[1].Trim();
										}
									}

									if(installer == null)
									{
										throw new InvalidOperationException("No installer found to download.");
									}

									// Only on Windows does the user get a yes/no dialog that
									// starts the download; other systems just get a message.
									if(OSDetector.CurrentOS == OSPlatform.Windows)
									{
										Assets.NewVersionDialog.Callback =
											yesClicked =>
											{
												if(yesClicked)
												{
													Assets.Downloader.Download(installer);
												}
											};

										// The push goes through the controller's input event
										// because this code runs on the background thread.
										PushStateOnMainThread(Assets.NewVersionDialog);
									}
									else
									{
										PushStateOnMainThread(Assets.NewVersionMessage);
									}
								}
							}
						}
					}
					catch
					{
					}
				}
			) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Pushes the state at the start of the next frame's input, on the thread that runs the
		/// states; the update check runs on a thread of its own.
		/// </summary>
		private void PushStateOnMainThread(IState state)
		{
			// The handler is declared as null first so the lambda can name itself. It unsubscribes
			// before pushing so the state is pushed exactly once.
			EventHandler<EventArgs> push = null;
			push = (sender, e) =>
			{
				Controller.InputStarting -= push;
				Controller.PushState(state);
			};
			Controller.InputStarting += push;
		}

		/// <summary>
		/// The first call builds a UDP messenger on Port using the app id and installs it as
		/// Controller.Messenger. Later calls return that same instance.
		/// </summary>
		public NetworkMessenger GetNetworkMessenger()
		{
			if(_networkMessenger == null)
			{
				int appId = Constants.AppIDHash;
				_networkMessenger = new UdpNetworkMessenger(appId, Port);
				Controller.Messenger = _networkMessenger;
			}

			return _networkMessenger;
		}

		/// <summary>
		/// The host dialog is pushed on top of the main menu, so closing the dialog leaves the main
		/// menu showing.
		/// </summary>
		public void SetSingleplayerEndState()
		{
			Controller.SetState(Assets.MainMenu);
			Controller.PushState(Assets.HostDialog);
		}

		public void SetScenarioEndState()
		{
			Controller.SetState(Assets.ScenarioDialog);
		}

		public void SetQuickmatchEndState()
		{
			Controller.SetState(Assets.MainMenu);
		}

		public void SetTutorialEndState()
		{
			Controller.SetState(Assets.MainMenu);
		}

		/// <summary>
		/// Returns to the lobby only while the lobby server is still connected, giving it a new
		/// InternetLobbyManager; otherwise it falls back to the main menu.
		/// </summary>
		public void SetInternetEndState()
		{
			if(InternetLobbyServer.IsConnected)
			{
				NetworkMessenger networkMessenger = GetNetworkMessenger();
				LobbyManager lobbyManager = new InternetLobbyManager(this, networkMessenger, InternetLobbyServer, InternetLobbyName);
				Assets.Lobby.SetupComm(networkMessenger, lobbyManager);
				Controller.SetState(Assets.Lobby);
			}
			else
			{
				Controller.SetState(Assets.MainMenu);
			}
		}

		/// <summary>
		/// Unlike the Internet path, this always returns to the lobby, creating the messenger if
		/// needed.
		/// </summary>
		public void SetLANEndState()
		{
			NetworkMessenger networkMessenger = GetNetworkMessenger();
			LobbyManager lobbyManager = new LanLobbyManager(this, networkMessenger);
			Assets.Lobby.SetupComm(networkMessenger, lobbyManager);
			Controller.SetState(Assets.Lobby);
		}

		public void SetDCEndState()
		{
			Controller.SetState(Assets.ConnectToDialog);
		}

		/// <summary>
		/// An empty playlist is left alone. Volume and shuffle are reapplied on every call, but
		/// Play is called only when nothing is playing, so a running track is not restarted.
		/// </summary>
		public void PlayMenuMusic()
		{
			if(Assets.MenuPlayList.Count > 0)
			{
				Assets.MenuPlayList.Volume = Constants.GetVolumeFactor(Settings.MusicVolume);
				Assets.MenuPlayList.Randomize(Rand);

				if(!Assets.MenuPlayList.IsPlaying)
				{
					Assets.MenuPlayList.Play();
				}
			}
		}

		public void StopMenuMusic()
		{
			if(Assets.MenuPlayList.Count > 0 && Assets.MenuPlayList.IsPlaying)
			{
				Assets.MenuPlayList.Stop();
			}
		}

		/// <summary>
		/// Hides the base member with a public method that forwards to it, so other classes can
		/// report exceptions.
		/// </summary>
		public new void HandleException(Exception e)
		{
			base.HandleException(e);
		}

		/// <summary>
		/// Assets is itself the first state the controller runs.
		/// </summary>
		protected override IState GetInitState()
		{
			return Assets;
		}

		protected override void SaveSettings()
		{
			// Writes the current Settings to the settings file before the base save runs.
			Serializer.TreeSerialize(SettingsFile, Settings);
			base.SaveSettings();
		}

		/// <summary>
		/// The checks run in order. A Control whose Attributes contain "DropdownRenderer" gets the
		/// dropdown renderer. A ListBox&lt;&gt; directly under the GuiMaster gets it only while it
		/// is one of the master's DropTargets. A child of a Control takes whatever its parent would
		/// get, by recursion. Anything else gets the normal renderer. For example, a button inside
		/// a panel marked "DropdownRenderer" walks up one level and gets the dropdown renderer.
		/// </summary>
		private IGuiRenderer PickGuiRenderer(IGui gui)
		{
			if(gui is Control && ((Control)gui).Attributes != null && Array.IndexOf(((Control)gui).Attributes, "DropdownRenderer") >= 0)
			{
				return DropdownGuiRenderer;
			}
			else if(gui.SettableParent is GuiMaster && ((IGui)gui).GetType().IsSubclassOfRawGeneric(typeof(ListBox<>)))
			{
				return ((GuiMaster)gui.SettableParent).DropTargets.Contains(gui) ? DropdownGuiRenderer : NormalGuiRenderer;
			}
			else if(gui.SettableParent is Control)
			{
				return PickGuiRenderer(((Control)gui.SettableParent));
			}
			else
			{
				return NormalGuiRenderer;
			}
		}

		protected override DeviceFactory CreateDeviceFactory()
		{
			if(_forcePlatform.HasValue)
			{
				return new DeviceFactory(_forcePlatform.Value);
			}
			else
			{
				return DeviceFactory.CurrentPlatform;
			}
		}

		protected override string GetSettingsFilePath()
		{
			return Constants.SettingsFile;
		}

		protected override string GetWindowCaption()
		{
			return Strings.Window.Caption + " (0.10.7)";
		}

		protected override string GetWindowIconFilePath()
		{
			return Constants.IconFile;
		}

		protected override bool GetWindowResizable()
		{
			return true;
		}

		protected override bool GetMouseHideCursor()
		{
			return true;
		}

		protected override Cursor CreateDefaultCursor()
		{
			return Serializer.TreeDeserialize<Cursor>(GuiDataFile, "DefaultCursor");
		}

		protected override FontRenderer CreateDefaultFont()
		{
			// Also stored in the static FontRenderer.Default, so code that reads that static sees
			// the same font.
			FontRenderer.Default = Serializer.TreeDeserialize<FontRenderer>(GuiDataFile, "DefaultFont");
			return FontRenderer.Default;
		}

		protected override Controller CreateController()
		{
			Controller controller = base.CreateController();
			controller.FrameSleep = _frameSleep;
			return controller;
		}

		protected override bool GetControllerAutoPause()
		{
			return true;
		}

		protected override Time GetControllerUpdateInterval()
		{
			return new Time(-1);
		}

		protected override bool GetControllerSyncDrawToUpdate()
		{
			return false;
		}
	}
}
