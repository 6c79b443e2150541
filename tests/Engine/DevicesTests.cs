/*
 * Drives the engine's state controller, window loop, WAV reading, play lists, sound factory,
 * mouse-emulated touch and the platform squawker, mostly through small subclasses of the abstract
 * devices that record what the engine does to them. WAV data is built in memory by Wav and written
 * to temp files by WriteTemp, so the sound tests need no asset files. The last test opens a real
 * window and audio device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Factories;
using Halfling.Geometry.Dim2;
using Halfling.Input;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.TreeData;
using Halfling.Windows;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// Only one SDL window may exist at a time, so tests that open one share this collection and
    /// never run in parallel.
    /// </summary>
    [Collection("SDL window")]
    public class DevicesTests
    {
        /// <summary>
        /// Logs each push and pop as "push name" or "pop name", so one list shows the exact order
        /// in which the controller calls its states.
        /// </summary>
        private class LoggingState : State
        {
            private readonly string _name;
            private readonly List<string> _log;
            public LoggingState(string name, List<string> log) { _name = name; _log = log; }
            protected override void Pushed(Controller con) { _log.Add("push " + _name); }
            protected override void Popped(Controller con) { _log.Add("pop " + _name); }
        }

        [Fact]
        public void ControllerPushesAndPopsInStackOrder()
        {
            var log = new List<string>();
            var con = new Controller();
            // The expected log traces each call: SwitchState pops b before pushing c; the dev
            // state d goes on top but PeekState still returns c; SetState pops c then a, leaves d,
            // and pushes b; ClearDevStates then pops only d. Once b is popped the stack is empty
            // and a further PopState must throw.
            LoggingState a = new LoggingState("a", log), b = new LoggingState("b", log), c = new LoggingState("c", log);
            con.PushState(a);
            con.PushState(b);
            con.SwitchState(c);
            con.PushDevState(new LoggingState("d", log));
            Assert.Same(c, con.PeekState());
            Assert.False(con.ContainsState(b));
            con.SetState(b);
            con.ClearDevStates();
            Assert.Equal(new[] { "push a", "push b", "pop b", "push c", "push d", "pop c", "pop a", "push b", "pop d" }, log);
            Assert.Same(b, con.PopState());
            Assert.Throws<InvalidOperationException>(() => con.PopState());
        }

        /// <summary>
        /// Counts HandleEvents calls so the test can see when the main loop handles window events
        /// relative to each iteration result.
        /// </summary>
        private class CountingWindow : Window
        {
            public int Handled;
            public override Size Size { get; set; }
            public override Point Location { get; set; }
            public override string Caption { get; set; }
            public override bool Maximized { get; set; }
            /// <summary>
            /// Close only raises the Closed event.
            /// </summary>
            public override void Close() { InvokeClosed(); }
            public override string GetDebugText() { return "CountingWindow\n"; }
            protected override void HandleEvents() { Handled++; }
        }

        /// <summary>
        /// Records the handled count before each result; the second result asks the loop to sleep
        /// 0.05 s and the others ask for none.
        /// </summary>
        private static IEnumerable<ApplicationMainIterationResult> Frames(CountingWindow w, List<int> seen)
        {
            for (int i = 0; i < 3; i++)
            {
                seen.Add(w.Handled);
                yield return new ApplicationMainIterationResult(i == 1 ? new Time(0.05) : Time.Zero);
            }
        }

        [Fact]
        public void WindowHandlesEventsAfterEveryResultAndSleeps()
        {
            var w = new CountingWindow();
            var seen = new List<int>();
            var sw = Stopwatch.StartNew();
            w.ApplicationMain(new string[0], Frames(w, seen));
            // Counts 0, 1, 2 mean events are handled after each result and not before the first
            // one; three results give three calls in all.
            Assert.Equal(new[] { 0, 1, 2 }, seen);
            Assert.Equal(3, w.Handled);
            // The single 50 ms sleep must have happened; 45 leaves 5 ms of slack for timer
            // resolution.
            Assert.True(sw.ElapsedMilliseconds >= 45);
        }

        /// <summary>
        /// Builds a RIFF WAV file: a 16-byte fmt chunk (format, channels, rate, bytes per second,
        /// block size, bits), an optional LIST chunk, the data chunk, and a trailing 4-byte junk
        /// chunk. dataFirst puts the data chunk before fmt.
        /// </summary>
        private static byte[] Wav(short format, short channels, int rate, short bits, int dataBytes, bool extraChunk, bool dataFirst)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // The RIFF size field holds four letters, not a length, so the reader passes this test
            // only if it does not check that field.
            bw.Write("RIFFxxxxWAVE".ToCharArray());
            Action fmt = () =>
            {
                bw.Write("fmt ".ToCharArray()); bw.Write(16); bw.Write(format); bw.Write(channels); bw.Write(rate);
                bw.Write(rate * channels * bits / 8); bw.Write((short)(channels * bits / 8)); bw.Write(bits);
            };
            if (!dataFirst) fmt();
            // The LIST chunk declares 3 bytes and is followed by 4, because RIFF pads chunks to an
            // even length; the reader has to skip the pad byte to find the data chunk.
            if (extraChunk) { bw.Write("LIST".ToCharArray()); bw.Write(3); bw.Write(new byte[] { 1, 2, 3, 0 }); }
            bw.Write("data".ToCharArray()); bw.Write(dataBytes);
            // Each data byte is its offset modulo 251, so any byte read back shows where in the
            // data it came from.
            for (int i = 0; i < dataBytes; i++) bw.Write((byte)(i % 251));
            if (dataFirst) fmt();
            bw.Write("junk".ToCharArray()); bw.Write(4); bw.Write(7);
            return ms.ToArray();
        }

        private static string WriteTemp(byte[] bytes)
        {
            string path = System.IO.Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void SoundStreamReadsWavHeaderAndOnlyTheData()
        {
            // Stereo 16-bit PCM at 22050 Hz with 8820 data bytes: a block is 2 × 2 = 4 bytes, and
            // 8820 / 4 / 22050 gives 0.1 s.
            string path = WriteTemp(Wav(1, 2, 22050, 16, 22050 * 4 / 10, true, false));
            using (var s = SoundStream.FromFile(path))
            {
                Assert.Equal(2, s.ChannelCount);
                Assert.Equal(22050, s.Frequency);
                Assert.Equal(2, s.BytesPerSample);
                Assert.Equal(4, s.BytesPerBlock);
                Assert.Equal(8820, s.Length);
                Assert.Equal(0.1, s.Duration.Seconds, 6);
                var buf = new byte[9000];
                // From offset 8800 only 20 data bytes remain, so the read stops at the end of the
                // data chunk and must not return the junk chunk after it.
                s.Position = 8800;
                Assert.Equal(20, s.Read(buf, 0, buf.Length));
                Assert.Equal((byte)(8800 % 251), buf[0]);
                Assert.Equal(0, s.Read(buf, 0, buf.Length));
            }

            // Format 3 (IEEE float) must be refused as unsupported, while a data chunk ahead of
            // fmt and a RIFF file whose form type is not WAVE must be refused as invalid data.
            string[] bad =
            {
                WriteTemp(Wav(3, 1, 8000, 32, 64, false, false)),
                WriteTemp(Wav(1, 1, 8000, 8, 64, false, true)),
                WriteTemp(new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 0, 0, 0, 0, (byte)'A', (byte)'V', (byte)'I', (byte)' ' }),
            };
            Assert.Throws<NotSupportedException>(() => SoundStream.FromFile(bad[0]));
            Assert.Throws<InvalidDataException>(() => SoundStream.FromFile(bad[1]));
            Assert.Throws<InvalidDataException>(() => SoundStream.FromFile(bad[2]));
        }

        /// <summary>
        /// An instance that throws on a second Stop, so any test using it fails if the play list
        /// stops the same instance twice. Finish marks it stopped and raises Finished as if the
        /// sound had reached its end.
        /// </summary>
        private class FakeInstance : SoundInstance
        {
            private readonly Sound _sound;
            private bool _stopped;
            public FakeInstance(Sound sound, double volume) { _sound = sound; Volume = volume; }
            public override Sound Sound { get { return _sound; } }
            public override bool IsStopped { get { return _stopped; } }
            public override bool IsPaused { get; set; }
            public override bool Loop { get; set; }
            public override double Volume { get; set; }
            public override double Speed { get; set; }
            public override Time Position { get; set; }
            public override void Stop() { if (_stopped) throw new InvalidOperationException(); _stopped = true; }
            public override void Pause() { IsPaused = true; }
            public override void Resume() { IsPaused = false; }
            public void Finish() { _stopped = true; InvokeFinished(); }
        }

        private class FakeSound : Sound
        {
            public FakeSound() : base(null) { }
            public override int InstanceCount { get { return 0; } }
            public override IEnumerable<SoundInstance> Instances { get { yield break; } }
            public override Time Duration { get { return new Time(1); } }
        }

        /// <summary>
        /// Records every instance it plays together with the volume passed in; a null sound plays
        /// nothing and returns null.
        /// </summary>
        private class FakeSquawker : Squawker
        {
            public readonly List<FakeInstance> Played = new List<FakeInstance>();
            public override IEnumerable<SoundInstance> Instances { get { return Played; } }
            public override void HandleEvents() { }
            public override Sound CreateSound(string filename) { return new FakeSound(); }
            public override Sound CreateSound(SoundStream stream) { return new FakeSound(); }
            public override SoundInstance Play(Sound sound, double volume, double speed, bool loop)
            {
                if (sound == null) return null;
                var inst = new FakeInstance(sound, volume);
                Played.Add(inst);
                return inst;
            }
            public override string GetDebugText() { return ""; }
        }

        private class TestEffect : IEffect
        {
            public Sound Sound { get; set; }
            public double Volume { get; set; }
            public double Speed { get { return 1; } }
        }

        [Fact]
        public void PlayListAdvancesWhenAnInstanceFinishes()
        {
            var sq = new FakeSquawker();
            var effects = new[]
            {
                new TestEffect { Sound = new FakeSound(), Volume = 0.5 },
                new TestEffect { Sound = null, Volume = 1 },
                new TestEffect { Sound = new FakeSound(), Volume = 1 },
            };
            var list = new PlayList(sq, effects) { Volume = 0.5 };
            list.Play();
            Assert.True(list.IsPlaying);
            // The instance volume is the list volume times the effect volume: 0.5 × 0.5 = 0.25.
            Assert.Equal(0.25, sq.Played[0].Volume);

            sq.Played[0].Finish();
            // When the first effect finishes, the one with no sound is skipped, so the second
            // recorded instance is the third effect.
            Assert.Same(effects[2].Sound, sq.Played[1].Sound);
            list.Volume = 0.4;
            // Changing the list volume also changes the playing instance: 0.4 × 1 = 0.4.
            Assert.Equal(0.4, sq.Played[1].Volume);

            sq.Played[1].Finish();
            // After the last effect the list wraps round to the first.
            Assert.Same(effects[0].Sound, sq.Played[2].Sound);

            list.Stop();
            Assert.False(list.IsPlaying);
            Assert.True(sq.Played[2].IsStopped);
            // An instance that finishes after Stop must not start another effect, so the count
            // stays at 3; stopping a list that is no longer playing throws.
            sq.Played[0].Finish();
            Assert.Equal(3, sq.Played.Count);
            Assert.Throws<InvalidOperationException>(() => list.Stop());
        }

        [Fact]
        public void PlayListRandomizeKeepsTheCurrentEffectAndPlaysEachOnce()
        {
            var sq = new FakeSquawker();
            var effects = new IEffect[6];
            for (int i = 0; i < effects.Length; i++)
                effects[i] = new TestEffect { Sound = new FakeSound(), Volume = 1 };
            var list = new PlayList(sq, effects);
            list.Play();
            // The seeded generator makes the shuffle repeatable. Randomizing while playing must
            // not start another sound, and the next five finishes must reach all six effects, each
            // once.
            list.Randomize(new SystemRand(7));
            Assert.Single(sq.Played);

            var heard = new HashSet<Sound> { sq.Played[0].Sound };
            for (int i = 0; i < effects.Length - 1; i++)
            {
                sq.Played[i].Finish();
                heard.Add(sq.Played[i + 1].Sound);
            }
            Assert.Equal(effects.Length, heard.Count);
        }

        [Fact]
        public void EffectListsLoadThroughTheSoundFactory()
        {
            string wav = WriteTemp(Wav(1, 1, 8000, 8, 800, false, false));
            // Both entries name the same WAV file; the second gives no Volume and sets Speed.
            string file = WriteTemp(System.Text.Encoding.UTF8.GetBytes(
                "Music = [ { Sound = \"" + wav + "\"; Volume = \"0.5\"; }, { Sound = \"" + wav + "\"; Speed = \"2\"; } ]"));
            var s = new Serializer();
            var factory = new SoundFactory(new DummySquawker());
            // The factory is registered both ways, so sounds and effects in the tree are read
            // through it.
            s.RegisterCustomSerializer((IGenericSerializer)factory);
            s.RegisterCustomDeserializer((IGenericDeserializer)factory);

            IEffect[] effects = s.TreeDeserialize<IEffect[]>(new TreeFile(file), "Music");
            Assert.Equal(2, effects.Length);
            Assert.IsType<Effect>(effects[0]);
            Assert.Equal(0.5, effects[0].Volume);
            // A missing Volume defaults to 1.
            Assert.Equal(1.0, effects[1].Volume);
            Assert.Equal(2.0, effects[1].Speed);
            // Both effects get the same Sound object, so the factory loads a file once and shares
            // it.
            Assert.Same(effects[0].Sound, effects[1].Sound);
            // 800 one-byte mono samples at 8000 Hz last 0.1 s.
            Assert.Equal(0.1, effects[0].Sound.Duration.Seconds, 6);
        }

        /// <summary>
        /// Reports only the left button as down, and only while Down is set.
        /// </summary>
        private class FakeMouse : Mouse
        {
            public bool Down;
            public override Point Location { get; set; }
            public override Point Velocity { get { return Point.Empty; } }
            public override int WheelVelocity { get { return 0; } }
            public override bool HideCursor { get; set; }
            public override void Poll() { }
            public override bool ButtonIsDown(MouseButton b) { return Down && b == MouseButton.Left; }
            public override bool ButtonWasDown(MouseButton b) { return false; }
            public override void Trap() { }
            public override void Trap(IntRect area) { }
            public override void Untrap() { }
            public override string GetDebugText() { return ""; }
        }

        private class FakeClock : Clock
        {
            public override Time Time { get; set; }
            public override Time StartTime { get; set; }
            public override void Poll() { }
            public override string GetDebugText() { return ""; }
        }

        [Fact]
        public void MouseEmulatedTouchFollowsTheLeftButton()
        {
            var mouse = new FakeMouse();
            var clock = new FakeClock();
            var ts = new TouchSurfaceEmulatorWithMouse(mouse, clock);
            var log = new List<string>();
            ts.TouchStarted += (o, e) => log.Add("start " + e.Touch.Location.X);
            ts.TouchMoved += (o, e) => log.Add("move " + e.Touch.Location.X);
            ts.TouchEnded += (o, e) => log.Add("end " + e.Touch.Location.X);

            // The first poll with the button up must start no touch.
            ts.Poll();
            mouse.Down = true;
            mouse.Location = new Point(10, 20);
            clock.Time = new Time(1);
            ts.Poll();
            Touch touch = Assert.Single(ts.Touches);
            mouse.Location = new Point(15, 10);
            clock.Time = new Time(1.5);
            ts.Poll();
            // Moving by (5, −10) over 0.5 s gives a velocity of (10, −20).
            Assert.Equal(new Vector(10, -20), touch.Velocity);
            clock.Time = new Time(2);
            // A poll without movement adds no move entry to the log.
            ts.Poll();
            mouse.Down = false;
            ts.Poll();
            Assert.Equal(0, ts.TouchCount);
            // Releasing the button ends the touch at its last location and leaves no touches.
            Assert.Equal(new[] { "start 10", "move 15", "end 15" }, log);
        }

        [Fact]
        public void SquawkerFromDeviceFactoryPlaysWavToItsEnd()
        {
            // 1600 bytes of 16-bit mono at 8000 Hz is 800 samples, 0.1 s of sound.
            string path = WriteTemp(Wav(1, 1, 8000, 16, 1600, false, false));
            DeviceFactory factory = DeviceFactory.CurrentPlatform;
            // The window is created first because the factory builds the squawker from it.
            Window window = factory.CreateWindow("Devices test", new Point(0, 0), new Size(64, 64), false, false, null);
            try
            {
                Squawker squawker = factory.CreateSquawker(window);
                Assert.NotNull(squawker);
                using (squawker)
                using (Sound sound = squawker.CreateSound(path))
                {
                    Assert.Equal(0.1, sound.Duration.Seconds, 6);
                    SoundInstance inst = squawker.Play(sound, 1.0, 1.0, false);
                    bool finished = false;
                    inst.Finished += (s, e) => finished = true;
                    var sw = Stopwatch.StartNew();
                    // Keeps calling HandleEvents every 10 ms until the Finished handler runs,
                    // giving up after 5 s.
                    while (!finished && sw.ElapsedMilliseconds < 5000)
                    {
                        squawker.HandleEvents();
                        Thread.Sleep(10);
                    }
                    Assert.True(finished);
                    Assert.True(inst.IsStopped);
                    // A 0.1 s sound that finished in under 80 ms would mean it was not played to
                    // its end; 20 ms is left as slack.
                    Assert.True(sw.ElapsedMilliseconds >= 80);
                }
            }
            finally
            {
                // Closed in finally so that a failed assertion still releases the window before
                // the next test opens one.
                window.Close();
            }
        }
    }
}
