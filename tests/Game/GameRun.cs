using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using Halfling;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.TreeData;
using Halfling.Windows;
using TankyTank;
using TankyTank.Game;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The game itself, started as App.Main starts it but in debug mode (errors reach the test
    /// instead of an error box), on a free UDP port, with a settings file of its own and no sound
    /// device (the engine's dummy mixer stands in, as on a machine without one: sounds of an
    /// earlier OpenAL device in this process, finalized later, would free this game's). Once the
    /// main menu is up, each step runs at the start of a frame's input, again every frame until
    /// it returns true; the game exits after the last step. Steps not done in a minute fail.
    /// </summary>
    class GameRun : App
    {
        readonly Queue<Func<GameRun, bool>> steps;
        readonly string settingsFile = System.IO.Path.GetTempFileName();
        readonly DateTime deadline = DateTime.Now.AddMinutes(1);
        bool started;

        GameRun(Func<GameRun, bool>[] steps)
        {
            this.steps = new Queue<Func<GameRun, bool>>(steps);
            File.WriteAllText(settingsFile, "CheckForUpdates = false;");
        }

        public static void Play(params Func<GameRun, bool>[] steps)
        {
            var run = new GameRun(steps);
            try
            {
                using (run)
                    run.ApplicationMain(new[] { "/port:" + FreeUdpPort() }, true);
                Assert.Empty(run.steps);
            }
            finally
            {
                File.Delete(run.settingsFile);
            }
        }

        public static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// Starts a single-player game as the host dialog does: the mode by its short name, a map
        /// of its folder, the team count, the mode settings, and bots of the first kind on the
        /// given teams.
        /// </summary>
        public Runner Host(string mode, string map, int teams, string settings, params int[] botTeams)
        {
            int index = Array.FindIndex(Assets.Modes, m => m.ShortName == mode);
            var node = new TreeFile();
            node.LocalChildren.Add(settings);
            Starter.HostSingleplayer(this, SetSingleplayerEndState,
                new AbsolutePath(Constants.MapFileFolder, Assets.Modes[index].MapsPath, map + "." + Constants.MapFileExtension),
                teams, index, node, botTeams.Select(t => new Starter.HostBotInfo(0, -1, t)));
            return (Runner)Controller.PeekState();
        }

        /// <summary>
        /// A second game in this process, for a peer on loopback. SDL gives a process one window,
        /// so the peer shares this game's window, devices and loaded data (copied over, as App has
        /// no other way to be made), with a port, settings and controller of its own; its
        /// controller is not run, so the test sends and receives the peer's messages.
        /// </summary>
        public App Peer(string playerName)
        {
            var peer = (App)FormatterServices.GetUninitializedObject(typeof(App));
            foreach (Type type in new[] { typeof(GenericApp), typeof(GenericAppWithSettings), typeof(App) })
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (p.GetSetMethod(true) != null)
                        p.SetValue(peer, p.GetValue(this, null), null);
            var settings = new TreeFile();
            settings.LocalChildren.Add("PlayerName = \"" + playerName + "\";");
            typeof(App).GetProperty("Settings").SetValue(peer, Serializer.TreeDeserialize<Settings>(settings), null);
            typeof(App).GetProperty("Port").SetValue(peer, FreeUdpPort(), null);
            typeof(GenericApp).GetProperty("Controller").SetValue(peer, new Controller(display: Display, mouse: Mouse, keyboard: Keyboard, clock: Clock), null);
            return peer;
        }

        protected override Halfling.Audio.Squawker CreateSquawker()
        {
            return null;
        }

        protected override string GetSettingsFilePath()
        {
            return settingsFile;
        }

        protected override IEnumerable<ApplicationMainIterationResult> GetRunIterator()
        {
            Controller.InputStarting += (s, e) =>
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException(steps.Count + " steps left undone.");
                started |= Controller.PeekState() == Assets.MainMenu;
                // A game just started first runs once: its server meets the player's client on
                // its first update, and tells only the clients it has met.
                var game = Controller.PeekState() as Runner;
                if (started && (game == null || game.LogicalFrames > 0) && steps.Count > 0 && steps.Peek()(this))
                {
                    steps.Dequeue();
                    if (steps.Count == 0)
                        Controller.Exit();
                }
            };
            return base.GetRunIterator();
        }
    }
}
