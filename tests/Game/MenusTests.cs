using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Halfling;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.Audio;
using Halfling.Factories;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.TreeData;
using Halfling.Windows;
using TankyTank;
using TankyTank.AI;
using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Gui;
using Xunit;
using Path = System.IO.Path;

namespace Tests.Game
{
    /// <summary>
    /// The menu screens and the taunter, on an app object that carries only what they read.
    /// </summary>
    [Collection("SDL window")]
    public class MenusTests
    {
        static T Blank<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        static void Set(object target, Type type, string property, object value)
        {
            type.GetProperty(property).SetValue(target, value, null);
        }

        class FakeSound : Sound
        {
            public FakeSound(string file) : base(new AbsolutePath(file)) { }
            public override int InstanceCount { get { return 0; } }
            public override IEnumerable<SoundInstance> Instances { get { yield break; } }
            public override Time Duration { get { return Time.Zero; } }
        }

        class RecordingSquawker : DummySquawker
        {
            public readonly List<string> Created = new List<string>();
            public readonly List<KeyValuePair<Sound, double>> Played = new List<KeyValuePair<Sound, double>>();

            public override Sound CreateSound(string filename)
            {
                Created.Add(Path.GetFileName(filename));
                return new FakeSound(filename);
            }

            public override SoundInstance Play(Sound sound, double volume, double speed, bool loop)
            {
                Played.Add(new KeyValuePair<Sound, double>(sound, volume));
                return null;
            }
        }

        [Fact]
        public void TaunterPlaysTheTauntNamedByAChatLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), "taunts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "gg.wav"), "");
                File.WriteAllText(Path.Combine(folder, "Haha.ogg"), "");

                var squawker = new RecordingSquawker();
                var app = Blank<App>();
                Set(app, typeof(GenericApp), "Squawker", squawker);
                var settings = Blank<Settings>();
                settings.SpeechVolume = 50;
                Set(app, typeof(App), "Settings", settings);

                var taunter = new Taunter(app, folder);
                taunter.Play(" GG ");
                taunter.Play("good game");
                taunter.Play("gg wp");
                taunter.Play("haha");
                taunter.Play("gg");

                // Name without extension, any case, spaces around ignored; other lines play nothing.
                Assert.Equal(3, squawker.Played.Count);
                Assert.Equal(new AbsolutePath(Path.Combine(folder, "gg.wav")), squawker.Played[0].Key.FilePath);
                Assert.Equal(new AbsolutePath(Path.Combine(folder, "Haha.ogg")), squawker.Played[1].Key.FilePath);
                Assert.Same(squawker.Played[0].Key, squawker.Played[2].Key);
                Assert.Equal(Constants.GetVolumeFactor(50), squawker.Played[0].Value);
                // Each sound is loaded once, when first needed.
                Assert.Equal(new[] { "gg.wav", "Haha.ogg" }, squawker.Created);

                // A missing folder means no taunts.
                new Taunter(app, Path.Combine(folder, "none")).Play("gg");
                Assert.Equal(3, squawker.Played.Count);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        class TestMouse : DummyMouse
        {
            public bool Down, WasDown;
            public override bool ButtonIsDown(MouseButton b) { return b == MouseButton.Left && Down; }
            public override bool ButtonWasDown(MouseButton b) { return b == MouseButton.Left && WasDown; }
        }

        /// <summary>
        /// Runs a test on the menu screens' app: the shipped GUI data on an 800x600 display (the
        /// screens' own scale, so screen and gui coordinates agree), with the bots and rules the
        /// host dialog lists.
        /// </summary>
        static void WithMenus(Action<App, TreeFile, TestMouse> test)
        {
            DeviceFactory factory = DeviceFactory.CurrentPlatform;
            Window window = factory.CreateWindow("Menus test", new Point(0, 0), new Size(800, 600), false, false, null);
            try
            {
                using (Display dis = factory.CreateDisplay(window, true, new DisplayMode(800, 600, 32), false, AntialiasMode.None, 0))
                using (Squawker squawker = factory.CreateSquawker(window))
                {
                    var s = new Serializer();
                    s.RegisterCustomDeserializer(FontRenderer.CreateDeserializer(dis, true));
                    var textures = new TextureFactory(dis);
                    s.RegisterCustomDeserializer((ITreeDeserializer)textures);
                    s.RegisterCustomDeserializer((IGenericDeserializer)new SoundFactory(squawker));
                    var gf = new GuiFactory(dis);
                    s.RegisterCustomSerializer((IGenericSerializer)gf);
                    s.RegisterCustomDeserializer((IGenericDeserializer)gf);

                    var gui = new TreeFile(Constants.GuiDataFile);
                    FontRenderer.Default = s.TreeDeserialize<FontRenderer>(gui, "DefaultFont");
                    Assert.NotNull(s.TreeDeserialize<Halfling.Cursors.Cursor>(gui, "DefaultCursor").Sprite.Texture);

                    var mouse = new TestMouse();
                    var con = new Controller(display: dis, mouse: mouse, keyboard: new DummyKeyboard(), clock: new StandardClock());
                    var app = Blank<App>();
                    Set(app, typeof(GenericApp), "Serializer", s);
                    Set(app, typeof(GenericApp), "Display", dis);
                    Set(app, typeof(GenericApp), "Controller", con);
                    Set(app, typeof(App), "Settings", s.TreeDeserialize<Settings>(new TreeFile()));
                    Set(app, typeof(GenericApp), "Clock", con.Clock);
                    Set(app, typeof(App), "Rand", new CurranRand(1));
                    typeof(App).GetMethod("CreateGuiRenderers", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, null);
                    var assets = Blank<Assets>();
                    assets.Bots = BotLoader.GetBotDefs(s, new AbsolutePath(Constants.BotFileFolder));
                    UnambiguousShadowType.CreateShadowTexture(dis);
                    assets.Rules = s.TreeDeserialize<RulesContents>(new TreeFile(Constants.RulesFile));
                    Set(app, typeof(App), "Assets", assets);
                    test(app, gui, mouse);
                }
            }
            finally
            {
                window.Close();
            }
        }

        /// <summary>
        /// A left click at a point in screen coordinates, frame by frame as the controller hands
        /// input to the screen.
        /// </summary>
        static void Click(GuiMaster screen, App app, TestMouse mouse, Point at)
        {
            foreach (bool down in new[] { false, false, true, false })
            {
                mouse.WasDown = mouse.Down;
                mouse.Down = down;
                mouse.Location = at;
                screen.Input(app.Display, mouse, app.Controller.Keyboard, app.Controller.Clock, null, null);
            }
        }

        [Fact]
        public void MenuScreensBuildFromTheGuiDataAndDialogsAnswerTheirCaller()
        {
            WithMenus((app, gui, mouse) =>
            {
                // Each constructor looks up every tag its screen uses and throws on a missing one.
                var screens = new List<GuiMaster>
                {
                    new MainMenu(app, gui.FindAtPath("MainMenu")),
                    new MenuBar(app, gui.FindAtPath("MenuBar"), null, null),
                    new ExitScreen(app, gui.FindAtPath("ExitScreen")),
                    new OptionsDialog(app, gui.FindAtPath("Options")),
                    new CreditsDialog(app, gui.FindAtPath("Credits")),
                    new ScenarioDialog(app, gui.FindAtPath("Scenarios")),
                    new QuickmatchSettingsDialog(app, gui.FindAtPath("QuickmatchSettings")),
                    new Downloader(app, gui.FindAtPath("Downloader")),
                    new HostDialog(app, gui.FindAtPath("Host")),
                };
                foreach (string name in new[] { "NewVersionMessage", "QuickmatchMapError", "QuickmatchAIError" })
                    screens.Add(new MessageDialog(app, gui.FindAtPath(name), null));
                foreach (string name in new[] { "UnsavedMapChanges", "ConfirmOverwrite", "NewVersionDialog" })
                    screens.Add(new YesNoDialog(app, gui.FindAtPath(name), null));
                // The game's renderers draw every tile of a look and throw on one the data leaves
                // without a sprite.
                app.Display.BeginFrame();
                foreach (GuiMaster screen in screens)
                    screen.Draw(app.Display, app.Controller.Clock);
                app.Display.EndFrame();

                // Yes closes the dialog first, then answers; the screen beneath is on top again
                // when the callback runs.
                Controller con = app.Controller;
                var below = new State();
                var dialog = new YesNoDialog(app, gui.FindAtPath("ConfirmDelete"), null);
                var answers = new List<bool>();
                dialog.Callback = yes => { answers.Add(yes); Assert.Same(below, con.PeekState()); };
                con.PushState(below);
                con.PushState(dialog);

                // The yes button sits at (200, 190) + (45, 165) in the shipped layout.
                Click(dialog, app, mouse, new Point(300, 370));
                Assert.Equal(new[] { true }, answers);
                Assert.Equal(1, con.StateCount);
            });
        }

        [Fact]
        public void HostDialogRemovesBotsOneByOne()
        {
            WithMenus((app, gui, mouse) =>
            {
                var host = new HostDialog(app, gui.FindAtPath("Host"));
                var bots = (Box)host.GetTaggedGui("bots");

                // The AI Players tab, Add Bot twice, then the first row's Remove twice: the second
                // row moves up into the first row's place.
                Click(host, app, mouse, new Point(685, 73));
                Click(host, app, mouse, new Point(473, 108));
                Click(host, app, mouse, new Point(473, 108));
                Assert.Equal(2, bots.Count);
                Click(host, app, mouse, new Point(714, 145));
                Assert.Equal(1, bots.Count);
                Click(host, app, mouse, new Point(714, 145));
                Assert.Equal(0, bots.Count);
            });
        }
    }
}
