/*
 * Plays two network paths over loopback. The first test runs a host and a joining peer in one
 * process and steps both frame by frame. Its steps share the host Runner, the peer app and a
 * started flag, and it passes once each side's client lists the other's player name. The second
 * test connects two UDP messengers, builds a Lobby on one side's channels and decodes the rename
 * message that the other side receives on channel 3.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Halfling;
using Halfling.Network;
using Halfling.Network.Udp;
using Halfling.TreeData;
using TankyTank;
using TankyTank.Game;
using TankyTank.Game.Players;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Rules found by playing the multiplayer jobs over loopback.
    /// </summary>
    [Collection("SDL window")]
    public class NetPlayTests
    {
        /// <summary>
        /// Matches by display name in the client's player list, so a player counts as seen once the
        /// client has heard of it.
        /// </summary>
        static bool Sees(Runner game, string player)
        {
            return game.Client.Players.Cast<Player>().Any(p => p.Name == player);
        }

        [Fact]
        public void GameHostedOverUdpIsJoinedAtItsAddress()
        {
            Runner host = null;
            App peer = null;
            bool started = false;
            GameRun.Play(
                app =>
                {
                    // Hosted as the host dialog hosts from a lobby, whose channels lead here to an
                    // in-process stand-in for the lobby server.
                    int mode = Array.FindIndex(app.Assets.Modes, m => m.ShortName == "DM");
                    // The two connected Messengers stand in for the link to the lobby server, so
                    // hosting needs no outside server.
                    Starter.HostMultiplayer(app, app.SetDCEndState, new AbsolutePath(Constants.MapFileFolder, "Regular", "Arena.map"),
                        "Test Game", 0, mode, new TreeFile(), null, new Messenger().ConnectTo(new Messenger()), TransmitMode.Garaunteed);
                    host = (Runner)app.Controller.PeekState();

                    // Joined as Connect To joins, by address.
                    peer = app.Peer("Joiner");
                    // The joiner runs under the peer app, so its game becomes the peer's top
                    // state, not the host's.
                    var joiner = new Joiner(peer, peer.SetDCEndState);
                    joiner.GameStarted += (s, e) => started = true;
                    joiner.StartJoin("127.0.0.1:" + app.Port);
                    return true;
                },
                app =>
                {
                    // The peer's messages are pumped each time this step runs. The step ends only
                    // once GameStarted has fired and the host lists the joiner.
                    peer.GetNetworkMessenger().SendReceiveMessages();
                    return started && Sees(host, "Joiner");
                },
                app =>
                {
                    var joined = (Runner)peer.Controller.PeekState();
                    // The joined game must also list the host's own player name before the step
                    // ends.
                    if (!Sees(joined, app.Settings.PlayerName))
                        return false;
                    // The peer's game shares the host's screens, which disposing it would take
                    // apart, so only its port is closed.
                    GC.SuppressFinalize(joined.Client);
                    peer.GetNetworkMessenger().Dispose();
                    return true;
                });
        }

        [Fact]
        public void LobbyRenameMessageCarriesTheOldNameThenTheNew()
        {
            using (var server = new UdpNetworkMessenger(0x5E7, 0))
            using (var game = new UdpNetworkMessenger(0x5E7, 0))
            {
                RemoteClient onServer = null, onGame = null;
                // The server side accepts every request and keeps the RemoteClient it is handed.
                server.ConnectionRequested += (s, e) => e.Accept = true;
                server.ClientConnected += (s, e) => onServer = (RemoteClient)e.Client;
                game.ConnectionAccepted += (s, e) => onGame = e.Client;
                game.ConnectTo(new IPEndPoint(IPAddress.Loopback, server.Port), new byte[0], 0);
                // Both messengers are pumped in turn, up to 600 rounds with a 5 ms sleep (about 3
                // seconds), until each side holds its end of the connection.
                for (int i = 0; i < 600 && (onServer == null || onGame == null); i++)
                {
                    server.SendReceiveMessages();
                    game.SendReceiveMessages();
                    Thread.Sleep(5);
                }

                // The lobby server reads a rename as ID, old name, new name, and logs both names.
                string heard = null;
                onServer.OpenChannel(3, TransmitMode.Garaunteed).MessageReceived += (s, e) =>
                {
                    // The leading Int32, the ID, is skipped. BinaryReader.ReadString then reads
                    // two length-prefixed strings: the old name, then the new one.
                    var reader = new BinaryReader(new MemoryStream(e.Data));
                    reader.ReadInt32();
                    heard = reader.ReadString() + " -> " + reader.ReadString();
                };
                // Channels 0 to 4 are opened in order and passed to Lobby in that order; the
                // rename is expected on the server's channel 3.
                var ch = new Channel[5];
                for (int i = 0; i < 5; i++)
                    ch[i] = onGame.OpenChannel(i, TransmitMode.Garaunteed);
                var lobby = new Halfling.Network.Lobby(ch[0], ch[1], ch[2], ch[3], ch[4], "Alice", game.UniqueID);

                lobby.Name = "Alicia";
                for (int i = 0; i < 600 && heard == null; i++)
                {
                    server.SendReceiveMessages();
                    game.SendReceiveMessages();
                    Thread.Sleep(5);
                }
                Assert.Equal("Alice -> Alicia", heard);
            }
        }
    }
}
