/*
 * Tests UDP messengers talking over loopback: connection requests and replies, denials, channels
 * in each transmit mode, disconnect notices and a multicast channel that mixes remote members with
 * an in-process Messenger. Each test builds its messengers, subscribes to their events with
 * lambdas that store what arrives in locals, and then calls Pump. Pump calls SendReceiveMessages
 * on every messenger it is given until the stored values meet a condition. Connect does the accept
 * handshake between two messengers and returns each side's RemoteClient for tests that only need a
 * live link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Halfling.Network;
using Halfling.Network.Udp;
using Xunit;

namespace Tests.Engine
{
    public class NetworkTests
    {
        /// <summary>
        /// Every messenger uses this application ID except the foreign one, which uses AppID + 1 to
        /// show that a request carrying another ID never reaches the host's handler.
        /// </summary>
        const int AppID = 0x5E7;

        /// <summary>Pumps the messengers until the condition holds, for at most about 3 s.</summary>
        static void Pump(Func<bool> until, params Messenger[] messengers)
        {
            // The condition is checked before each round, so one that already holds costs no
            // pumping; 600 rounds with a 5 ms sleep give the rough 3 s limit, plus the time spent
            // processing.
            for (int i = 0; i < 600 && !until(); i++)
            {
                foreach (var m in messengers)
                    m.SendReceiveMessages();
                Thread.Sleep(5);
            }
            // The condition is checked again here so that running out of rounds fails the test
            // instead of returning quietly.
            Assert.True(until());
        }

        /// <summary>
        /// All messengers share this machine, so the loopback address with the target's Port is its
        /// reachable endpoint.
        /// </summary>
        static IPEndPoint Loopback(NetworkMessenger m)
        {
            return new IPEndPoint(IPAddress.Loopback, m.Port);
        }

        /// <summary>Connects b to a, with a accepting; returns a's and b's view of each other.</summary>
        static void Connect(UdpNetworkMessenger a, UdpNetworkMessenger b, out RemoteClient bOnA, out RemoteClient aOnB)
        {
            // C# lambdas cannot capture out parameters, so the handlers write to these locals,
            // which are copied out after pumping.
            RemoteClient onA = null, onB = null;
            // These handlers stay subscribed after Connect returns, so calling Connect again on
            // the same pair adds another set, each writing to its own captured locals.
            a.ConnectionRequested += (s, e) => e.Accept = true;
            // ClientConnected supplies a Client, and the callers need the RemoteClient members,
            // hence the cast.
            a.ClientConnected += (s, e) => onA = (RemoteClient)e.Client;
            b.ConnectionAccepted += (s, e) => onB = e.Client;
            b.ConnectTo(Loopback(a), new byte[0], 0);
            // Both messengers are pumped because each side's event depends on packets sent by the
            // other.
            Pump(() => onA != null && onB != null, a, b);
            bOnA = onA;
            aOnB = onB;
        }

        [Fact]
        public void ConnectCarriesRequestAndReplyData()
        {
            using (var host = new UdpNetworkMessenger(AppID, 0))
            using (var joiner = new UdpNetworkMessenger(AppID, 0))
            using (var foreign = new UdpNetworkMessenger(AppID + 1, 0))
            {
                byte[] request = null, reply = null;
                int requests = 0;
                Client connected = null;
                // The handler counts its calls so that the check further down can show the foreign
                // request never reached it.
                host.ConnectionRequested += (s, e) =>
                {
                    requests++;
                    request = e.Data;
                    e.Accept = true;
                    // ReturnMessage comes back to the joiner as e.Data on ConnectionAccepted,
                    // which the reply check confirms.
                    e.ReturnMessage = new byte[] { 7, 8 };
                };
                host.ClientConnected += (s, e) => connected = e.Client;
                RemoteClient server = null;
                joiner.ConnectionAccepted += (s, e) =>
                {
                    reply = e.Data;
                    server = e.Client;
                    // Registered before the event, so a channel opens here.
                    e.Client.OpenChannel(9, TransmitMode.Ordered);
                };
                joiner.ConnectTo("127.0.0.1:" + host.Port, new byte[] { 1, 2, 3 }, int.MaxValue);
                // Another application on the same host is ignored.
                foreign.ConnectTo(Loopback(host), new byte[] { 9 }, 0);
                // The foreign messenger is pumped too so its request really goes out; without it,
                // a request count of 1 would prove nothing.
                Pump(() => server != null && connected != null, host, joiner, foreign);

                Assert.Equal(new byte[] { 1, 2, 3 }, request);
                Assert.Equal(new byte[] { 7, 8 }, reply);
                Assert.Equal(1, requests);
                // Each side sees the other's UniqueID exactly as that messenger reports it, so IDs
                // can be compared across the link.
                Assert.Equal(host.UniqueID, server.UniqueID);
                Assert.Equal(joiner.UniqueID, connected.UniqueID);
                Assert.True(server.IsChannelOpen(9));
                Assert.True(host.IsClientConnected(joiner.UniqueID));
                Assert.Equal(1, host.ClientCount);
                // The host records the joiner at the loopback address and the joiner's own port,
                // and LookupEndPoint returns the same port by UniqueID.
                Assert.Equal(IPAddress.Loopback, ((RemoteClient)connected).IPAddress);
                Assert.Equal(joiner.Port, ((RemoteClient)connected).Port);
                Assert.Equal(joiner.Port, host.LookupEndPoint(joiner.UniqueID).Port);
            }
        }

        [Fact]
        public void EachModeDeliversAndOrderedKeepsOrder()
        {
            using (var a = new UdpNetworkMessenger(AppID, 0))
            using (var b = new UdpNetworkMessenger(AppID, 0))
            {
                RemoteClient bOnA, aOnB;
                Connect(a, b, out bOnA, out aOnB);

                // Channel IDs 0 to 4 each take the mode at the same index, and the enum names are
                // used as spelled.
                var modes = new[] { TransmitMode.Untracked, TransmitMode.Tracked, TransmitMode.Latest, TransmitMode.Garaunteed, TransmitMode.Ordered };
                var received = new Dictionary<int, List<byte[]>>();
                var senders = new List<RemoteChannel>();
                for (int id = 0; id < modes.Length; id++)
                {
                    senders.Add(bOnA.OpenChannel(id, modes[id], 0));
                    // Each lambda captures its own list, so it never has to look up received[id]
                    // after the loop has moved on.
                    var list = received[id] = new List<byte[]>();
                    aOnB.OpenChannel(id, modes[id], 0).MessageReceived += (s, e) => list.Add(e.Data);
                }
                // The same ID opened in another mode drops the messages.
                aOnB.OpenChannel(6, TransmitMode.Untracked, 0);
                // ID 6 is Untracked on a and Garaunteed on b, and b sends on it.
                var mismatched = bOnA.OpenChannel(6, TransmitMode.Garaunteed, 0);

                for (int id = 0; id < modes.Length; id++)
                    senders[id].SendMessage(new[] { (byte)id });
                // 5000 bytes of i * 7 truncated to a byte; the same array goes over Garaunteed (ID
                // 3) and Ordered (ID 4).
                var large = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
                senders[3].SendMessage(large);
                senders[4].SendMessage(new byte[] { 41 });
                senders[4].SendMessage(large);
                senders[4].SendMessage(new byte[] { 42 });
                mismatched.SendMessage(new byte[] { 6 });
                // Nine messages are expected: one each on IDs 0 to 2, two on ID 3 ({3} and large)
                // and four on ID 4 ({4}, {41}, large, {42}); ID 6 has no list, so it adds nothing.
                Pump(() => received.Values.Sum(l => l.Count) == 9, a, b);

                for (int id = 0; id < 3; id++)
                    Assert.Equal(new[] { (byte)id }, received[id].Single());
                // For Garaunteed only the count and the contents are checked, not the order.
                Assert.Equal(2, received[3].Count);
                Assert.Contains(received[3], m => m.SequenceEqual(large));
                // For Ordered, each position is checked in turn, so these four lines assert the
                // send order.
                Assert.Equal(new byte[] { 4 }, received[4][0]);
                Assert.Equal(new byte[] { 41 }, received[4][1]);
                Assert.Equal(large, received[4][2]);
                Assert.Equal(new byte[] { 42 }, received[4][3]);
                // A zero queue on a's ID 6 shows the mismatched message was not kept waiting
                // either.
                Assert.Equal(0, aOnB[6].QueuedMessageCount);
            }
        }

        [Fact]
        public void DeniedRequestRaisesConnectionDeniedWithData()
        {
            using (var host = new UdpNetworkMessenger(AppID, 0))
            using (var joiner = new UdpNetworkMessenger(AppID, 0))
            using (var other = new UdpNetworkMessenger(AppID, 0))
            {
                // The host always refuses, but still sends data back with the refusal.
                host.ConnectionRequested += (s, e) =>
                {
                    e.Accept = false;
                    e.ReturnMessage = new byte[] { 5, 5 };
                };
                byte[] denied = null, noHandler = null;
                IPEndPoint deniedBy = null;
                bool accepted = false;
                joiner.ConnectionDenied += (s, e) => { denied = e.Data; deniedBy = e.ClientEP; };
                joiner.ConnectionAccepted += (s, e) => accepted = true;
                joiner.ConnectTo(Loopback(host), new byte[] { 1 }, 0);
                // With no ConnectionRequested handler the request is denied with empty data.
                host.ConnectionDenied += (s, e) => noHandler = e.Data;
                // The host also acts as requester here, towards a messenger that has no
                // ConnectionRequested handler.
                host.ConnectTo(Loopback(other), new byte[0], 0);
                // All three are pumped because the two exchanges run at the same time.
                Pump(() => denied != null && noHandler != null, host, joiner, other);

                Assert.Equal(new byte[] { 5, 5 }, denied);
                Assert.Equal(Loopback(host), deniedBy);
                Assert.Empty(noHandler);
                Assert.False(accepted);
                // After a refusal, neither side has added a client.
                Assert.Equal(0, host.ClientCount);
                Assert.Equal(0, joiner.ClientCount);
            }
        }

        [Fact]
        public void DisconnectWithDataArrivesAsReceivedData()
        {
            using (var a = new UdpNetworkMessenger(AppID, 0))
            using (var b = new UdpNetworkMessenger(AppID, 0))
            {
                RemoteClient bOnA, aOnB;
                Connect(a, b, out bOnA, out aOnB);

                // remote records b's side of the disconnect, and local records a's cause.
                DisconnectedEventArgs remote = null;
                DisconnectionCause? local = null;
                aOnB.Disconnected += (s, e) => remote = e;
                a.ClientDisconnected += (s, e) => local = e.Cause;
                // Large enough to go in fragments.
                var data = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
                bOnA.Disconnect(data, int.MaxValue);

                // These checks come before any Pump, so a's ClientDisconnected event and the
                // IsConnected change happen inside the Disconnect call itself.
                Assert.Equal(DisconnectionCause.DeliberateLocal, local);
                Assert.False(bOnA.IsConnected);
                Pump(() => remote != null, a, b);
                // b gets the cause ReceivedData and all 3000 bytes in one piece.
                Assert.Equal(DisconnectionCause.ReceivedData, remote.Cause);
                Assert.Equal(data, remote.Data);
                Assert.Equal(0, b.ClientCount);

                // Disposing a messenger tells its peers that it has left.
                Connect(a, b, out bOnA, out aOnB);
                DisconnectionCause? left = null;
                bOnA.Disconnected += (s, e) => left = e.Cause;
                // b is disposed here and again when its using block ends; only a is pumped after
                // this, because only a's event is awaited.
                b.Dispose();
                Pump(() => left != null, a);
                Assert.Equal(DisconnectionCause.DeliberateRemote, left);
            }
        }

        [Fact]
        public void MulticastChannelReachesEveryConnectedClient()
        {
            using (var server = new UdpNetworkMessenger(AppID, 0))
            using (var remote1 = new UdpNetworkMessenger(AppID, 0))
            using (var remote2 = new UdpNetworkMessenger(AppID, 0))
            {
                // This Messenger joins through ConnectTo(server) with the object itself, not an
                // address, so the channel has to serve both kinds of member.
                var local = new Messenger();
                // ForwardMessages makes the server resend each member's message to the other
                // members, as the forwarding step below checks.
                var channel = server.Multicaster.OpenChannel(9, TransmitMode.Ordered, 100);
                channel.ForwardMessages = true;
                var got = new Dictionary<int, List<byte[]>>();
                var clientChannels = new Dictionary<int, ClientChannel>();

                server.ConnectionRequested += (s, e) => e.Accept = true;
                // One handler serves all three clients; it casts the sender to Messenger and keys
                // the list and the channel by that messenger's UniqueID, opening ID 9 in the same
                // mode as the multicast channel.
                EventHandler<ClientEventArgs<Client>> open = (s, e) =>
                {
                    var list = got[((Messenger)s).UniqueID] = new List<byte[]>();
                    var c = e.Client.OpenChannel(9, TransmitMode.Ordered, 100);
                    c.MessageReceived += (s2, e2) => list.Add(e2.Data);
                    clientChannels[((Messenger)s).UniqueID] = c;
                };
                remote1.ClientConnected += open;
                remote2.ClientConnected += open;
                local.ClientConnected += open;
                remote1.ConnectTo(Loopback(server), new byte[0], 0);
                remote2.ConnectTo(Loopback(server), new byte[0], 0);
                local.ConnectTo(server);
                var all = new Messenger[] { server, remote1, remote2, local };
                // The wait needs both the server's count and the three client-side channels, since
                // a member that joined before its channel opened would miss the first message.
                Pump(() => server.ClientCount == 3 && clientChannels.Count == 3, all);
                Assert.Equal(3, channel.Count());

                channel.SendMessage(new byte[] { 1 });
                Pump(() => got.Values.All(l => l.Count == 1), all);

                // A message from one member is forwarded to the others.
                clientChannels[local.UniqueID].SendMessage(new byte[] { 2 });
                Pump(() => got[remote1.UniqueID].Count == 2 && got[remote2.UniqueID].Count == 2, all);
                // The sender does not get its own forwarded message back.
                Assert.Single(got[local.UniqueID]);

                // A client that leaves is removed from the channel at once.
                remote2.DisconnectAllClients();
                // The count drops as soon as the server has processed the disconnect, with no
                // extra send needed.
                Pump(() => server.ClientCount == 2, all);
                Assert.Equal(2, channel.Count());
                channel.SendMessage(new byte[] { 3 });
                // remote1 now holds {1}, {2}, {3} and local holds {1}, {3}; remote2 is no longer
                // waited on.
                Pump(() => got[remote1.UniqueID].Count == 3 && got[local.UniqueID].Count == 2, all);

                // Closing the multicast channel also closes ID 9 on the server's view of the local
                // client.
                server.Multicaster.CloseChannel(9);
                Assert.False(channel.IsOpen);
                Assert.False(server.LocalClients[local.UniqueID].IsChannelOpen(9));

                // A peer whose connection this side has not yet received refuses a second one.
                var late = new Messenger();
                late.ConnectTo(local);
                Assert.Throws<InvalidOperationException>(() => local.ConnectTo(late));
                // local is not in a using block, so it is disposed here.
                local.Dispose();
            }
        }
    }
}
