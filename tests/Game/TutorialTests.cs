using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Halfling;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.Audio;
using Halfling.Factories;
using Halfling.Geometry.Dim2;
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
using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using TankyTank.Gui;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The tutorial hosted as the main menu's Tutorial button hosts it (the Scenarios plug-in, the
    /// shipped data and map), stepped a game update at a time. Next is clicked through the steps
    /// before the one under test; it moves on even where the box hides the button.
    /// </summary>
    [Collection("SDL window")]
    public class TutorialTests
    {
        [Fact]
        public void KillingTheTargetMovesOnToTheNextTarget()
        {
            WithTutorial((runner, keyboard) =>
            {
                IClientGame client = runner.Client;
                ClickNextUntil(runner, "A target appeared. Destroy it.");
                Step(runner, 5);
                ITank target = runner.Server.Tanks.Cast<ITank>().Single(t => t.UniqueID != runner.Client.UserTank.UniqueID);
                Assert.Equal("A target appeared. Destroy it.", client.InfoBoxText);

                ((IServerGame)runner.Server).DamageTank(target.UniqueID, target.Health, 0, 0, 0, Vector.Zero);
                Step(runner, 5);
                Assert.Equal("Targets are weaker from behind. Destroy this one by hitting its rear.", client.InfoBoxText);
                Assert.Equal(2, runner.Server.Tanks.Cast<ITank>().Count());
            });
        }

        [Fact]
        public void TheLearnerIsHitThenRepairedByAHealthPickup()
        {
            WithTutorial((runner, keyboard) =>
            {
                IClientGame client = runner.Client;
                ClickNextUntil(runner, "You have been hit; pick up health to repair.");
                Step(runner, 5);
                ITank learner = runner.Server.Tanks[runner.Client.UserTank.UniqueID];
                Assert.Equal("You have been hit; pick up health to repair.", client.InfoBoxText);
                Assert.InRange(learner.Health, 1001, learner.Rules.Combat.MaxHealth - 1);

                // The learner starts facing the map's health pickup.
                keyboard.Held = Key.W;
                for (int i = 0; i < 300 && learner.Health < learner.Rules.Combat.MaxHealth; i++)
                    Step(runner, 1);
                Step(runner, 5);
                Assert.Equal(learner.Rules.Combat.MaxHealth, learner.Health);
                Assert.Equal("Your tank is repaired.", client.InfoBoxText);
            });
        }

        static void ClickNextUntil(Runner runner, string message)
        {
            IClientGame client = runner.Client;
            for (int i = 0; i < 50 && client.InfoBoxText != message; i++)
                runner.Client.Mode.OnInfoBoxOkayClicked();
            Assert.Equal(message, client.InfoBoxText);
        }

        /// <summary>
        /// One update of the server and the client, as the runner makes it.
        /// </summary>
        static void Step(Runner runner, int updates)
        {
            for (int i = 0; i < updates; i++)
            {
                runner.Server.Update();
                runner.Client.Update();
            }
        }

        class HeldKeyboard : DummyKeyboard
        {
            public Key? Held;

            public override bool KeysAreDown(bool exclusiveModifiers, params Key[] keys)
            {
                return Held.HasValue && keys.All(k => k == Held.Value);
            }
        }

        static T Blank<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        static void Set(object target, Type type, string property, object value)
        {
            type.GetProperty(property).SetValue(target, value, null);
        }

        /// <summary>
        /// An 800x600 display, the shipped data, and an application holding what the hosted game
        /// reads from it.
        /// </summary>
        static void WithTutorial(Action<Runner, HeldKeyboard> test)
        {
            DeviceFactory factory = DeviceFactory.CurrentPlatform;
            Window window = factory.CreateWindow("Tutorial test", new Point(0, 0), new Size(800, 600), false, false, null);
            try
            {
                using (Display dis = factory.CreateDisplay(window, true, new DisplayMode(800, 600, 32), false, AntialiasMode.None, 0))
                using (Squawker squawker = factory.CreateSquawker(window))
                {
                    var s = new Serializer();
                    s.RegisterCustomDeserializer(FontRenderer.CreateDeserializer(dis, true));
                    var textures = new TextureFactory(dis);
                    s.RegisterCustomDeserializer((IGenericDeserializer)textures);
                    s.RegisterCustomDeserializer((ITreeDeserializer)textures);
                    s.RegisterCustomDeserializer((IGenericDeserializer)new SoundFactory(squawker));
                    var gf = new GuiFactory(dis);
                    s.RegisterCustomSerializer((IGenericSerializer)gf);
                    s.RegisterCustomDeserializer((IGenericDeserializer)gf);
                    UnambiguousShadowType.CreateShadowTexture(dis);

                    var gui = new TreeFile(Constants.GuiDataFile);
                    FontRenderer.Default = s.TreeDeserialize<FontRenderer>(gui, "DefaultFont");
                    var keyboard = new HeldKeyboard();
                    var mouse = new DummyMouse();
                    var clock = new StandardClock();
                    var con = new Controller(window: window, display: dis, squawker: squawker, mouse: mouse, keyboard: keyboard, clock: clock);
                    var app = Blank<App>();
                    Set(app, typeof(GenericApp), "Serializer", s);
                    Set(app, typeof(GenericApp), "Window", window);
                    Set(app, typeof(GenericApp), "Display", dis);
                    Set(app, typeof(GenericApp), "Squawker", squawker);
                    Set(app, typeof(GenericApp), "Mouse", mouse);
                    Set(app, typeof(GenericApp), "Keyboard", keyboard);
                    Set(app, typeof(GenericApp), "Clock", clock);
                    Set(app, typeof(GenericApp), "Controller", con);
                    Set(app, typeof(App), "Rand", new CurranRand(1));
                    Set(app, typeof(App), "Settings", s.TreeDeserialize<Settings>(new TreeFile()));
                    Set(app, typeof(App), "Strings", s.TreeDeserialize<StringTable>(new TreeFile(Constants.StringsFile)));

                    var assets = Blank<Assets>();
                    Set(app, typeof(App), "Assets", assets);
                    assets.Rules = s.TreeDeserialize<RulesContents>(new TreeFile(Constants.RulesFile));
                    assets.GameMusic = new IEffect[0];
                    assets.MenuPlayList = new PlayList(squawker, new IEffect[0]);
                    assets.InfoBox = new InfoBox(app, gui.FindAtPath("InfoBox"));
                    assets.GameChat = s.TreeDeserialize<InputButton>(gui.FindAtPath("GameChat"));
                    assets.GameScoreText = s.TreeDeserialize<Label>(gui.FindAtPath("GameScoreText"));
                    assets.PowerupBox = new PowerupBox(app, gui.FindAtPath("PowerupBox"));
                    assets.Scoreboard = new Scoreboard(app, gui.FindAtPath("Scoreboard"), null);
                    assets.Infoboard = new Infoboard(app, gui.FindAtPath("Infoboard"), null);
                    assets.SelectTankPopup = new SelectTankPopup(app, gui.FindAtPath("SelectTankPopup"));

                    ScenarioDef tutorial = ModeLoader.GetScenarioDefs(s, new AbsolutePath(Constants.ScenariosFolder)).Single(d => d.IsTutorial);
                    Starter.HostSingleplayerScenario(app, tutorial, null);
                    test((Runner)con.PeekState(), keyboard);
                }
            }
            finally
            {
                window.Close();
            }
        }
    }
}
