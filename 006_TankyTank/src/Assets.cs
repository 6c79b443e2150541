/*
 * Shows a loading screen while a worker thread fills the public fields with music, bot and mode
 * definitions, rules, AI names and every GUI screen. The loader thread reports its progress
 * through a shared ProgressTracker. Draw runs on the main loop, reads that progress and eases the
 * shown value toward it over half a second. It uses the eased value to cross-fade through a chain
 * of halved background textures and to draw a two-part progress bar. Once the loader sets
 * loaderThread to null and the eased value reaches 1, control passes to MainMenu, with an optional
 * update check and menu music. Exit requests are cancelled while this state is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Halfling.Audio;
using Halfling.Gui;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling.Input;
using TankyTank.Gui;
using TankyTank.AI;
using TankyTank.Modes;
using TankyTank.Game;
using System.Drawing;
using Halfling;
using Halfling.Graphics;
using Halfling.Geometry.Dim2;
using Halfling.Application;
using Halfling.Timing;
using Halfling.Interpolation;
using TankyTank.Lobby;
using Halfling.PortableHashing;
using TankyTank.Game.Maps;
using TankyTank.MapEdit;

namespace TankyTank
{
    /// <summary>
    /// Loading-screen state whose public fields hold the loaded assets; other code reads them after
    /// the switch to MainMenu.
    /// </summary>
    class Assets : State
    {
        /// <summary>
        /// Number of steps the GUI part of the tracker is divided into, passed to PushRatio before
        /// the screens are built.
        /// </summary>
        private const int NumGuis = 34;
        private App app;
        
        /// <summary>
        /// Set to null by the loader as its very last step; Draw treats null as the signal that
        /// loading has finished.
        /// </summary>
        private Thread loaderThread;
        private Thread mainThread;

        /// <summary>
        /// Shared between threads: the loader pushes ratios and increments it, and Draw reads
        /// GetProgress on every frame.
        /// </summary>
        private ProgressTracker pt = new ProgressTracker();
        
        private Texture background;
        private Texture progressEmpty;
        private Texture progressFull;
        /// <summary>
        /// Eased on-screen progress from 0 to 1; it drives both the bar and the background blend.
        /// </summary>
        private TerpDouble progress = new TerpDouble(0);
        /// <summary>
        /// After the constructor this holds successively halved copies of the background, ordered
        /// from the smallest to the largest; the full-size original is not in the list.
        /// </summary>
        private List<Texture> backgrounds = new List<Texture>();

        // Music
        public IEffect[] MenuMusic;
        public IEffect[] CreditsMusic;
        public IEffect[] GameMusic;
        public IEffect[] GameEndMusic;

        // bots
        public BotDef[] Bots;

        // modes
        public ModeDef[] Modes;

        // rules
        public RulesContents Rules;
        /// <summary>
        /// Hash of the deserialized Rules, computed on the loader thread by PortableHasher right
        /// after Rules is loaded.
        /// </summary>
        public int RulesHash;

        // names
        public string[] AILastNames;

        // Guis
        public MainMenu MainMenu;
        public ExitScreen ExitScreen;
        public HostDialog HostDialog;
        public TankyTank.Lobby.Lobby Lobby;
        public Connector Connector;
        public LobbyConnector LobbyConnector;
        public ConnectToDialog ConnectToDialog;
        public OptionsDialog OptionsDialog;
        public MapEditor MapEditor;
        public YesNoDialog UnsavedMapChangesDialog;
        public NewMapDialog NewMapDialog;
        public LoadMapDialog LoadMapDialog;
        public SaveMapDialog SaveMapDialog;
        public YesNoDialog ConfirmOverwriteDialog;
        public YesNoDialog ConfirmDeleteDialog;
        public SelectTankPopup SelectTankPopup;
        public MenuBar MenuBar;
        public Scoreboard Scoreboard;
        public Infoboard Infoboard;
        public GameEndDialog GameEndDialog;
        public CreditsDialog CreditsDialog;
        public InputButton GameChat;
        public Label GameScoreText;
        public PowerupBox PowerupBox;
        public YesNoDialog NewVersionDialog;
        public MessageDialog NewVersionMessage;
        public Downloader Downloader;
        public SelectLobbyDialog SelectLobby;
        public MapErrorsDialog MapErrorsDialog;
        public InfoBox InfoBox;
        public ScenarioDialog ScenarioDialog;
        public QuickmatchSettingsDialog QuickmatchSettingsDialog;
        public MessageDialog QuickmatchMapErrorDialog;
        public MessageDialog QuickmatchAIErrorDialog;

        public Taunter Taunter;
        public Quickchats Quickchats;

        public PlayList MenuPlayList;

        /// <summary>
        /// Runs on the calling thread: it loads the three screen textures, builds the background
        /// chain and then starts the loader thread, so Draw has textures to show at once.
        /// </summary>
        public Assets(App app)
        {
            this.app = app;
            this.mainThread = Thread.CurrentThread;
            this.background = app.Display.CreateTexture(Constants.BackgroundFile);
            this.progressEmpty = app.Display.CreateTexture(Constants.ProgressEmptyFile);
            this.progressFull = app.Display.CreateTexture(Constants.ProgressFullFile);

            backgrounds.Add(pixelate(background, app.Display));
            // The loop halves until either side is 32 or less. For a 1024x768 image the list
            // becomes 512x384, 256x192, 128x96, 64x48 and 32x24, and the last is kept because its
            // width is no longer above 32.
            while (backgrounds[backgrounds.Count - 1].SourceSize.Width > 32 &&
                    backgrounds[backgrounds.Count - 1].SourceSize.Height > 32)
            {
                backgrounds.Add(pixelate(backgrounds[backgrounds.Count - 1], app.Display));
            }
            // After reversing, index 0 is the coarsest image, so low progress shows large blocks
            // and full progress shows the sharpest copy.
            backgrounds.Reverse();
                    
            // Body of the loader thread; it writes the public fields that the rest of the program
            // uses.
            ThreadStart s = delegate()
            {
                try
                {
                    // The top level splits into two steps: data files, completed by the Increment
                    // after the names, and GUI screens, completed by the Increment after the inner
                    // PopRatio.
                    pt.PushRatio(2);
                    
                    TreeFile soundsFile = new TreeFile(Constants.MusicFile);
                    MenuMusic = app.Serializer.TreeDeserialize<IEffect[]>(soundsFile, "Menu");
                    CreditsMusic = app.Serializer.TreeDeserialize<IEffect[]>(soundsFile, "Credits");
                    GameMusic = app.Serializer.TreeDeserialize<IEffect[]>(soundsFile, "Game");
                    GameEndMusic = app.Serializer.TreeDeserialize<IEffect[]>(soundsFile, "GameEnd");

                    Bots = BotLoader.GetBotDefs(app.Serializer, new AbsolutePath(Constants.BotFileFolder));
                    Modes = ModeLoader.GetModeDefs(app.Serializer, new AbsolutePath(Constants.ModesFolder));

                    TreeFile rulesData = new TreeFile(Constants.RulesFile);

                    // make sure batched shadows are loaded.
                    UnambiguousShadowType.CreateShadowTexture(app.Display);

                    // The tracker is passed in so that rules deserialization can advance the bar
                    // within the first step.
                    Rules = app.Serializer.TreeDeserialize<RulesContents>(
                        rulesData, false, false, false, pt);

                    PortableHasher h = new PortableHasher();
                    RulesHash = h.GetPortableHash(Rules);

                    TreeFile namesTf = new TreeFile(Constants.AINamesFile);
                    AILastNames = app.Serializer.TreeDeserialize<string[]>(namesTf, "LastNames");

                    pt.Increment();
                    

                    // Opens a nested split inside the second top-level step; each Increment below
                    // advances one part of it.
                    pt.PushRatio(NumGuis);
                    // Each screen is built from its own subtree of the GUI data file, located by
                    // path.
                    TreeFile gd = app.GuiDataFile;

                    MainMenu = new MainMenu(app, gd.FindAtPath("MainMenu"));
                    pt.Increment();

                    ExitScreen = new ExitScreen(app, gd.FindAtPath("ExitScreen"));
                    pt.Increment();

                    HostDialog = new HostDialog(app, gd.FindAtPath("Host"));
                    pt.Increment();

                    Lobby = new TankyTank.Lobby.Lobby(app, gd.FindAtPath("Lobby"));
                    pt.Increment();

                    Connector = new Connector(app, gd.FindAtPath("Connector"));
                    pt.Increment();

                    LobbyConnector = new LobbyConnector(app, gd.FindAtPath("LobbyConnector"));
                    pt.Increment();

                    ConnectToDialog = new ConnectToDialog(app, gd.FindAtPath("ConnectTo"));
                    pt.Increment();

                    OptionsDialog = new OptionsDialog(app, gd.FindAtPath("Options"));
                    pt.Increment();

                    MapEditor = new MapEditor(app, gd.FindAtPath("MapEditor"));
                    pt.Increment();

                    UnsavedMapChangesDialog = new YesNoDialog(app, gd.FindAtPath("UnsavedMapChanges"), null);
                    pt.Increment();

                    NewMapDialog = new NewMapDialog(app, gd.FindAtPath("NewMap"), null);
                    pt.Increment();

                    LoadMapDialog = new LoadMapDialog(app, gd.FindAtPath("LoadMap"), new AbsolutePath(Constants.MapFileFolder), Constants.MapFileExtension, null);
                    pt.Increment();

                    SaveMapDialog = new SaveMapDialog(app, gd.FindAtPath("SaveMap"), new AbsolutePath(Constants.MapFileFolder), Constants.MapFileExtension, null);
                    pt.Increment();

                    ConfirmOverwriteDialog = new YesNoDialog(app, gd.FindAtPath("ConfirmOverwrite"), null);
                    pt.Increment();

                    ConfirmDeleteDialog = new YesNoDialog(app, gd.FindAtPath("ConfirmDelete"), null);
                    pt.Increment();

                    SelectTankPopup = new SelectTankPopup(app, gd.FindAtPath("SelectTankPopup"));

                    MenuBar = new MenuBar(app, gd.FindAtPath("MenuBar"), null, null);
                    pt.Increment();

                    Scoreboard = new Scoreboard(app, gd.FindAtPath("Scoreboard"), null);
                    pt.Increment();

                    Infoboard = new Infoboard(app, gd.FindAtPath("Infoboard"), null);
                    pt.Increment();
                    
                    GameEndDialog = new GameEndDialog(app, gd.FindAtPath("GameEnd"));
                    pt.Increment();

                    CreditsDialog = new CreditsDialog(app, gd.FindAtPath("Credits"));
                    pt.Increment();

                    GameChat = app.Serializer.TreeDeserialize<InputButton>(gd.FindAtPath("GameChat"));
                    pt.Increment();

                    GameScoreText = app.Serializer.TreeDeserialize<Label>(gd.FindAtPath("GameScoreText"));
                    pt.Increment();

                    PowerupBox = new PowerupBox(app, gd.FindAtPath("PowerupBox"));
                    pt.Increment();

                    NewVersionDialog = new YesNoDialog(app, gd.FindAtPath("NewVersionDialog"), null);
                    pt.Increment();

                    NewVersionMessage = new MessageDialog(app, gd.FindAtPath("NewVersionMessage"), null);
                    pt.Increment();

                    Downloader = new Downloader(app, gd.FindAtPath("Downloader"));
                    pt.Increment();

                    SelectLobby= new SelectLobbyDialog(app, gd.FindAtPath("SelectLobby"));
                    pt.Increment();

                    MapErrorsDialog = new MapErrorsDialog(app, gd.FindAtPath("MapErrors"));
                    pt.Increment();

                    InfoBox = new InfoBox(app, gd.FindAtPath("InfoBox"));
                    pt.Increment();

                    ScenarioDialog = new ScenarioDialog(app, gd.FindAtPath("Scenarios"));
                    pt.Increment();
                    
                    QuickmatchSettingsDialog = new QuickmatchSettingsDialog(app, gd.FindAtPath("QuickmatchSettings"));
                    pt.Increment();

                    QuickmatchMapErrorDialog = new MessageDialog(app, gd.FindAtPath("QuickmatchMapError"), null);
                    pt.Increment();

                    QuickmatchAIErrorDialog = new MessageDialog(app, gd.FindAtPath("QuickmatchAIError"), null);

                    // The pop closes the GUI split, and the following Increment completes the
                    // second top-level step.
                    pt.PopRatio();
                    pt.Increment();

                    // Closes the outer split of two; tracking stops here even though the loading
                    // below is still to run.
                    pt.PopRatio();

                    // These objects load after tracking ends, so the bar can read full while they
                    // are still being created; Draw also waits for loaderThread to become null
                    // before leaving.
                    Taunter = new Taunter(app, Constants.TauntsFolder);

                    Quickchats = app.Serializer.TreeDeserialize<Quickchats>(
                        new TreeFile(Constants.QuickchatsFile));

                    // Built from MenuMusic, so it has to come after the music file has been
                    // deserialized above.
                    MenuPlayList = new PlayList(app.Squawker, MenuMusic);

                    // Must stay the final statement, because Draw treats null as meaning every
                    // field is assigned.
                    loaderThread = null;
                }
                catch (Exception e)
                {
                    // On failure loaderThread stays non-null, so Draw never switches to MainMenu;
                    // the controller is told to exit and the exception is handed to the app.
                    app.Controller.Exit();
                    app.HandleException(e);
                }
            };
            // The loader is started last, after the fields it relies on (app, pt) are set.
            loaderThread = new Thread(s);
            loaderThread.Start();
        }

        /// <summary>
        /// Called each frame during loading; it draws the background, the bar and, in fullscreen,
        /// the window caption, then decides whether to leave this state.
        /// </summary>
        protected override void Draw(Controller con, StateMethodInvoker drawParent)
        {
            app.Display.Clear();
            
            double prog = pt.GetProgress();

            // The ramp is retargeted only when the tracker's value differs from the current end
            // value, so an unchanged value does not restart the half-second ramp every frame.
            if (progress.EndValue != prog)
            {
                progress.SetValue(
                    app.Clock.Time,
                    prog,
                    app.Clock.Time + new Time(0.5));
            }

            double v = progress.Interpolate(app.Clock.Time);

            drawBackground(v);

            // The bar is drawn as two pieces: the filled texture from 0 to v and the empty texture
            // from v to 1, which share one left-to-right layout.
            this.drawBar(progressFull, 0, v);
            this.drawBar(progressEmpty, v, 1);

            // In windowed mode the caption is already on the window title bar, so it is drawn on
            // screen only in fullscreen.
            if (!app.Display.Windowed)
            {
                this.app.DefaultFont.DrawText(app.Display, app.Window.Caption,
                    Vector.Zero, 1, 1, 0, Color.White, Color.Transparent, false, false, true);
            }

            // All three conditions are needed: the loader has finished, the MainMenu has not
            // already been set, and the eased bar has visibly reached the end.
            if (loaderThread == null && app.Controller.PeekState() != this.MainMenu && v == 1)
            {
                app.Controller.SetState(this.MainMenu);

                if (this.app.Settings.CheckForUpdates)
                {
                    this.app.CheckForUpdates();
                }

                this.app.PlayMenuMusic();
            }
            else
            {
                // Sleeps while loading goes on, which limits how often this state redraws while
                // the loader thread works.
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Maps prog from 0 to 1 across the background chain and blends two neighbouring images.
        /// With five images and prog 0.6, progTex is 2.4, so images 2 and 3 are blended with factor
        /// 0.4. At prog 1, i is 4 and the else branch draws the last image alone.
        /// </summary>
        private void drawBackground(double prog)
        {
            // Display state is pushed here and popped at the end so that the projection and
            // texture settings do not leak into later drawing.
            app.Display.PushState();
            app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;

            Rect r = new Rect(Vector.Zero, app.Display.ScreenSize);

            double progTex = prog * (backgrounds.Count - 1);
            int i = (int)progTex;
            double low = progTex - i;

            // When the chain has one image, i is always 0 and only the else branch runs.
            if (i < backgrounds.Count - 1)
            {
                app.Display.State.Texture = backgrounds[i];
                app.Display.State.Texture2 = backgrounds[i + 1];
                app.Display.State.TextureFunction = TextureFunction.BlendByFactor;
                app.Display.State.TextureAlphaFunction = TextureFunction.BlendByFactor;
                app.Display.State.ColorFunction = ColorFunction.Multiply;
                app.Display.State.ColorAlphaFunction = ColorFunction.Multiply;
                app.Display.State.BlendFactor = new IntColor((float)low);
                // Point sampling keeps the enlarged low-resolution images blocky rather than
                // smoothed.
                app.Display.State.TextureMode = TextureMode.Point;
                
                Quad q = new Quad(r, Color.White, backgrounds[i].SourceRect, backgrounds[i + 1].SourceRect);

                app.Display.Draw(ref q);
            }
            else
            {
                app.Display.State.SetTo(backgrounds[i]);

                Quad q = new Quad(r, Color.White, backgrounds[i].SourceRect);

                app.Display.Draw(ref q);
            }

            app.Display.PopState();
        }
        
        /// <summary>
        /// Draws the slice of tex from fraction min to max of its width. The texture is centred
        /// horizontally, and its top sits twice the texture height above the bottom of the screen.
        /// </summary>
        private void drawBar(Texture tex, double min, double max)
        {
            // Example: on an 800-wide screen with a 400x20 texture and min 0.25, left = 400 - 200
            // + 100 = 300.
            int left = (int)(app.Display.ScreenSize.Width / 2 - tex.SourceSize.Width / 2 + tex.SourceSize.Width * min);

            // On-screen rectangle: its width is the same truncated slice width as the source so
            // that the texels map one to one; with min 0.25 and max 1 that width is 400 - 100 =
            // 300.
            IntRect sourcePos = new IntRect(left,
                app.Display.ScreenSize.Height - tex.SourceSize.Height * 2,
                (int)(tex.SourceSize.Width * max) - (int)(tex.SourceSize.Width * min),
                tex.SourceSize.Height);

            // Source rectangle in texels: it starts at min times the width, at x = 100 in the
            // example.
            IntRect sourceSource = new IntRect(
                (int)(tex.SourceSize.Width * min), 0,
                (int)(tex.SourceSize.Width * max) - (int)(tex.SourceSize.Width * min),
                tex.SourceSize.Height);

            app.Display.PushState();
            app.Display.State.ProjectionTransform = app.Display.DefaultOrthogonalProjection;
            app.Display.State.SetTo(tex);
            
            Quad q = new Quad(sourcePos, Color.White, sourceSource);

            app.Display.Draw(ref q);

            app.Display.PopState();
        }

        /// <summary>
        /// While this state is active, exit requests go to the handler below, which cancels them.
        /// </summary>
        protected override void Activated(Controller con)
        {
            con.ExitRequested += new EventHandler<System.ComponentModel.CancelEventArgs>(ExitRequested);
        }

        /// <summary>
        /// The handler is removed when the state is left, so later states can exit normally.
        /// </summary>
        protected override void Deactivated(Controller con)
        {
            con.ExitRequested -= new EventHandler<System.ComponentModel.CancelEventArgs>(ExitRequested);
        }

        private void ExitRequested(object obj, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Returns a new texture at half size in each dimension, rounded down, where each output
        /// pixel is the average of a 2x2 block of the source. For a 5x3 source the result is 2x1,
        /// and the last source column and row are ignored.
        /// </summary>
        protected static Texture pixelate(Texture tex, Display dis)
        {
            Size ss = tex.SourceSize;
            Size size = new Size((int)(ss.Width * 0.5), (int)(ss.Height * 0.5));

            Texture newTex = dis.CreateTexture(size);

            for (int i = 0; i < newTex.SourceSize.Height; i++)
            {
                for (int j = 0; j < newTex.SourceSize.Width; j++)
                {
                    // Dividing by 0.5 doubles the coordinate, so output pixel (j, i) covers source
                    // x from 2j to 2j+2 and y from 2i to 2i+2.
                    double lx = j / 0.5, hx = (j + 1) / 0.5,
                        ly = i / 0.5, hy = (i + 1) / 0.5;

                    int lxi = (int)lx, hxi = (int)hx,
                        lyi = (int)ly, hyi = (int)hy;

                    // Because each block is exactly 2x2, this count always ends at 4, and each
                    // channel sum is divided by 4 before the cast to byte.
                    double pixelSuperSampleCount = 0;
                    double r = 0, g = 0, b = 0, a = 0;

                    for (int y = lyi; y < hyi; y++)
                    {
                        for (int x = lxi; x < hxi; x++)
                        {
                            IntColor c = tex[x, y];

                            a += c.A; r += c.R; g += c.G; b += c.B;
                            pixelSuperSampleCount++;
                        }
                    }

                    // The averaged channels are passed in the order alpha, red, green, blue, the
                    // same order they were read in.
                    Halfling.Graphics.IntColor pixval = new IntColor((byte)(a / pixelSuperSampleCount), (byte)(r / pixelSuperSampleCount),
                        (byte)(g / pixelSuperSampleCount), (byte)(b / pixelSuperSampleCount));

                    newTex[j, i] = pixval;
                }
            }

            return newTex;
        }
    }
}
