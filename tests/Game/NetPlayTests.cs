using System.IO;
using System.Net;
using System.Threading;
using Halfling.Network;
using Halfling.Network.Udp;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Rules found by playing the multiplayer jobs over loopback.
    /// </summary>
    public class NetPlayTests
    {
        [Fact]
        public void LobbyRenameMessageCarriesTheOldNameThenTheNew()
        {
            using (var server = new UdpNetworkMessenger(0x5E7, 0))
            using (var game = new UdpNetworkMessenger(0x5E7, 0))
            {
                RemoteClient onServer = null, onGame = null;
                server.ConnectionRequested += (s, e) => e.Accept = true;
                server.ClientConnected += (s, e) => onServer = (RemoteClient)e.Client;
                game.ConnectionAccepted += (s, e) => onGame = e.Client;
                game.ConnectTo(new IPEndPoint(IPAddress.Loopback, server.Port), new byte[0], 0);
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
                    var reader = new BinaryReader(new MemoryStream(e.Data));
                    reader.ReadInt32();
                    heard = reader.ReadString() + " -> " + reader.ReadString();
                };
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
