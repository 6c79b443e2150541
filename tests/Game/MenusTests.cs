using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using Halfling;
using Halfling.Application.Bases;
using Halfling.Audio;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Timing;
using TankyTank;
using TankyTank.Gui;
using Xunit;
using Path = System.IO.Path;

namespace Tests.Game
{
    /// <summary>
    /// The menu screens in the game itself, and the taunter on an app object that carries only
    /// what it reads.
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
        /// A left click at a point in screen coordinates, frame by frame as the controller hands
        /// input to the screen.
        /// </summary>
        static void Click(GuiMaster screen, App app, Point at)
        {
            var mouse = new TestMouse();
            foreach (bool down in new[] { false, false, true, false })
            {
                mouse.WasDown = mouse.Down;
                mouse.Down = down;
                mouse.Location = at;
                screen.Input(app.Display, mouse, app.Keyboard, app.Clock, null, null);
            }
        }

        [Fact]
        public void MenuButtonsOpenScreensThatDrawAndDialogsAnswerTheirCaller()
        {
            var steps = new List<Func<GameRun, bool>>();
            // Quick Match Settings, Custom Match, Scenarios, Connect To, Options and Credits: each
            // screen is drawn a frame by the game's renderers, which throw on a look tile the data
            // leaves without a sprite.
            foreach (int y in new[] { 197, 235, 273, 387, 463, 501 })
            {
                steps.Add(app => { Click(app.Assets.MainMenu, app, new Point(400, y)); return true; });
                steps.Add(app =>
                {
                    Assert.NotSame(app.Assets.MainMenu, app.Controller.PeekState());
                    app.Controller.SetState(app.Assets.MainMenu);
                    return true;
                });
            }

            // Yes closes the dialog first, then answers; the screen beneath is on top again when
            // the callback runs.
            var answers = new List<bool>();
            steps.Add(app =>
            {
                app.Assets.ConfirmDeleteDialog.Callback = yes => { answers.Add(yes); Assert.Same(app.Assets.MainMenu, app.Controller.PeekState()); };
                app.Controller.PushState(app.Assets.ConfirmDeleteDialog);
                return true;
            });
            steps.Add(app =>
            {
                // The yes button sits at (200, 190) + (45, 165) in the shipped layout.
                Click(app.Assets.ConfirmDeleteDialog, app, new Point(300, 370));
                Assert.Equal(new[] { true }, answers);
                Assert.Equal(1, app.Controller.StateCount);
                return true;
            });
            GameRun.Play(steps.ToArray());
        }

        [Fact]
        public void HostDialogRemovesBotsOneByOne()
        {
            GameRun.Play(
                app => { Click(app.Assets.MainMenu, app, new Point(400, 235)); return true; },
                app =>
                {
                    HostDialog host = app.Assets.HostDialog;
                    var bots = (Box)host.GetTaggedGui("bots");

                    // The AI Players tab, Add Bot twice, then the first row's Remove twice: the
                    // second row moves up into the first row's place.
                    Click(host, app, new Point(685, 73));
                    Click(host, app, new Point(473, 108));
                    Click(host, app, new Point(473, 108));
                    Assert.Equal(2, bots.Count);
                    Click(host, app, new Point(714, 145));
                    Assert.Equal(1, bots.Count);
                    Click(host, app, new Point(714, 145));
                    Assert.Equal(0, bots.Count);
                    return true;
                });
        }
    }
}
