/*
 * Starts the lobby server as a child process under mono, waits for its startup lines, then drives
 * it over loopback through game-side UDP messengers that the test pumps by hand. One test connects
 * three sides, two with the current gameplay version hash and one with that hash plus one, and
 * checks admission, join notices, chat relay and the leave notice after a dropped connection. The
 * other checks that bad command lines end the process with a message and without listening. Both
 * output streams feed one list, which is locked because the process raises its events on other
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Halfling.Network;
using Halfling.Network.Udp;
using Halfling.Serialization;
using TankyTank;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Runs the built lobby server (build/LobbyServer.exe under mono) and talks to it over loopback
    /// the way the game's Internet lobby does.
    /// </summary>
    public class LobbyServerTests
    {
        /// <summary>
        /// One serializer for every test and GameSide; it encodes the version hash sent on connect
        /// and decodes the lobby name carried by the accept.
        /// </summary>
        static readonly Serializer Ser = new Serializer();

        /// <summary>
        /// Walks up from the test assembly's folder through each parent and takes the first
        /// build/LobbyServer.exe found; the loop ends at the root, where Parent is null, and then
        /// throws.
        /// </summary>
        static string FindServerExe()
        {
            // The tests run from tests/bin/...; the programs are built to build/ at the top.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string exe = Path.Combine(dir.FullName, "build", "LobbyServer.exe");
                if (File.Exists(exe))
                    return exe;
            }
            throw new FileNotFoundException("build/LobbyServer.exe not found; build 003_TankyTankLobbyServer first.");
        }

        static int FreeUdpPort()
        {
            // Binding to port 0 makes the OS pick a free loopback port; disposing the probe
            // releases it for the server to take.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// Starts the server with the arguments; its output lines are collected as they come.
        /// </summary>
        static Process StartServer(string args, List<string> output)
        {
            // The path is quoted so that a path with spaces reaches mono as one argument.
            var info = new ProcessStartInfo("mono", "\"" + FindServerExe() + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var p = new Process { StartInfo = info };
            // Data is null when a stream closes, so only real lines are kept; the lock matters
            // because output and error events can run on different threads while OutputHas reads
            // the list.
            DataReceivedEventHandler collect = (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            p.OutputDataReceived += collect;
            p.ErrorDataReceived += collect;
            p.Start();
            // Asynchronous reading may only begin after Start; without these calls no DataReceived
            // event fires.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        static bool OutputHas(List<string> output, string text)
        {
            lock (output)
                return output.Exists(l => l.Contains(text));
        }

        /// <summary>
        /// Pumps the messengers, as the game's frame loop does, until the condition holds.
        /// </summary>
        static void PumpUntil(Func<bool> done, params Messenger[] messengers)
        {
            // Each wait gets 15 seconds, so a lost message fails the test instead of hanging it.
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 15, "timed out waiting for the lobby server");
                foreach (var m in messengers)
                    m.SendReceiveMessages();
                // The short sleep keeps the loop from spinning between pumps.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// One game's side: connects with a version hash and, once accepted, opens the lobby
        /// channels 0-8 and joins the lobby under the name, as InternetLobbyManager does.
        /// </summary>
        class GameSide : IDisposable
        {
            public readonly UdpNetworkMessenger Mes = new UdpNetworkMessenger(Constants.AppIDHash, 0);
            public RemoteClient Server;
            public string LobbyName;
            public bool Denied;
            public Halfling.Network.Lobby Lobby;
            public readonly List<string> Heard = new List<string>();

            public GameSide(int port, int hash, string player)
            {
                // Handlers are attached before ConnectTo, so the server's answer cannot arrive
                // unobserved.
                Mes.ConnectionAccepted += (s, e) =>
                {
                    Server = e.Client;
                    LobbyName = Ser.BinaryDeserialize<string>(e.Data);
                    // All nine channels 0-8 are opened in order, though Lobby takes only the first
                    // five.
                    var ch = new Channel[9];
                    for (int i = 0; i < 9; i++)
                        ch[i] = e.Client.OpenChannel(i, TransmitMode.Garaunteed);
                    Lobby = new Halfling.Network.Lobby(ch[0], ch[1], ch[2], ch[3], ch[4], player, Mes.UniqueID);
                    Lobby.ChatReceived += (s2, c) => Heard.Add("chat " + c.Name + ": " + c.Text);
                    Lobby.PlayerJoined += (s2, c) => Heard.Add("join " + c.Name);
                    Lobby.PlayerLeft += (s2, c) => Heard.Add("leave " + c.Name);
                };
                Mes.ConnectionDenied += (s, e) => Denied = true;
                // The hash is sent as the connection data; a side with a different hash, as the
                // stranger has, gets ConnectionDenied instead of an accept.
                Mes.ConnectTo(new IPEndPoint(IPAddress.Loopback, port), Ser.BinarySerialize(hash), int.MaxValue);
            }

            public void Dispose()
            {
                Mes.Dispose();
            }
        }

        [Fact]
        public void LobbyServerRelaysChatAndAnnouncesAPlayerWhoDrops()
        {
            int port = FreeUdpPort();
            var output = new List<string>();
            using (var server = StartServer("/port:" + port + " \"/name:Test Lobby\"", output))
            {
                try
                {
                    var watch = Stopwatch.StartNew();
                    // Polls for up to 20 seconds; the asserts that follow print the whole output
                    // if the line never came.
                    while (!OutputHas(output, "Listening on port " + port) && watch.Elapsed.TotalSeconds < 20)
                        Thread.Sleep(50);
                    Assert.True(OutputHas(output, "This lobby server is named: Test Lobby"), string.Join("\n", output));
                    Assert.True(OutputHas(output, "Listening on port " + port), string.Join("\n", output));

                    using (var alice = new GameSide(port, Constants.GameplayVersionHash, "Alice"))
                    using (var bob = new GameSide(port, Constants.GameplayVersionHash, "Bob"))
                    using (var stranger = new GameSide(port, Constants.GameplayVersionHash + 1, "Stranger"))
                    {
                        // Only the right gameplay version gets in; the accept carries the lobby name.
                        PumpUntil(() => alice.Lobby != null && bob.Lobby != null && stranger.Denied, alice.Mes, bob.Mes, stranger.Mes);
                        Assert.Equal("Test Lobby", alice.LobbyName);
                        // A denied side never gets a RemoteClient, so Server stays null.
                        Assert.Null(stranger.Server);

                        // Each learns of the other through the relayed join and refresh messages.
                        PumpUntil(() => alice.Heard.Contains("join Bob") && bob.Heard.Contains("join Alice"), alice.Mes, bob.Mes);

                        // Chat on channel 0 reaches the other game.
                        alice.Lobby.SendChat("hello");
                        PumpUntil(() => bob.Heard.Contains("chat Alice: hello"), alice.Mes, bob.Mes);

                        // Alice's game drops its connection without leaving the lobby itself; the
                        // server announces her leaving under her ID.
                        alice.Server.Disconnect();
                        PumpUntil(() => bob.Heard.Contains("leave Alice"), alice.Mes, bob.Mes);
                        // One game dropping must not cut the others off.
                        Assert.True(bob.Server.IsConnected);
                    }
                }
                finally
                {
                    // Runs even when an assert fails, so no server process is left behind.
                    if (!server.HasExited)
                        server.Kill();
                }
            }
        }

        [Fact]
        public void LobbyServerRejectsAWrongCommandLineAndEnds()
        {
            // Each case pairs the arguments with a fragment of the error the server must print.
            var cases = new[]
            {
                new[] { "/port", "\"port\" was specified without a value" },
                new[] { "/public:A /name:B", "\"name\" cannot be specified when using the \"public\" argument" },
            };
            foreach (var c in cases)
            {
                var output = new List<string>();
                using (var server = StartServer(c[0], output))
                {
                    // If the server is still running after 20 seconds, it is killed and the test
                    // fails below.
                    bool ended = server.WaitForExit(20000);
                    if (!ended)
                        server.Kill();
                    // WaitForExit without a timeout also waits for the redirected streams to be
                    // fully read, so the output checks that follow see every line.
                    server.WaitForExit();
                    Assert.True(ended, c[0] + " did not end the server");
                    Assert.True(OutputHas(output, c[1]), string.Join("\n", output));
                    // No listening line shows that the server stopped before binding a port.
                    Assert.False(OutputHas(output, "Listening"));
                }
            }
        }
    }
}
