/*
 * Exchanges Halfling messages with remote messengers over a single non-blocking UDP socket.
 * Outgoing bodies wait in per-peer queues until SendNetworkMessages sends them in priority order;
 * large bodies are split into fragments, and tracked or guaranteed packets are remembered until
 * acknowledged. ReceiveNetworkMessages drains the socket, checks each header, acknowledges and
 * de-duplicates, then dispatches on the body's leading byte. A serial-numbered request/reply
 * handshake creates entries in the peer table, and each entry moves through the states Pending,
 * Connected, Denied, Lingering and Closed. CheckTimers, run after each receive pass, handles
 * request timeouts, dead connections, expired peers and stale fragments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Halfling.Timing;

namespace Halfling.Network.Udp
{
    /// <summary>
    /// A NetworkMessenger that talks over one UDP socket bound to its port.
    /// </summary>
    /// <remarks>
    /// <para>Every datagram starts with the application ID, the sender's UniqueID, the packet type and a packet ID;
    /// datagrams of other applications and empty ones are ignored.</para>
    /// <para>Datagrams are read, and events raised, only inside ReceiveMessages; queued messages leave in SendMessages.
    /// Connection requests and replies, acknowledgements and pings are sent at once.</para>
    /// </remarks>
    public class UdpNetworkMessenger : NetworkMessenger
    {
        /// <summary>
        /// 4-byte application ID, 4-byte sender ID, 1-byte packet type and 4-byte packet ID, in the
        /// order MakeDatagram writes them.
        /// </summary>
        const int HeaderSize = 13;
        const int MaxDatagramSize = 1200;
        /// <summary>
        /// 1200 - 13 = 1187 bytes of body fit in one datagram; a larger body is fragmented.
        /// </summary>
        const int MaxBodySize = MaxDatagramSize - HeaderSize;
        /// <summary>
        /// Each fragment spends 9 bytes on its kind byte and the two 4-byte packet IDs of its
        /// range, leaving 1187 - 9 = 1178 bytes of payload.
        /// </summary>
        const int ChunkSize = MaxBodySize - 9;
        /// <summary>
        /// Caps one receive pass, so a steady stream of datagrams cannot keep ReceiveMessages from
        /// returning.
        /// </summary>
        const int MaxDatagramsPerPass = 10000;

        static readonly Time PingInterval = Time.FromSeconds(1);
        static readonly Time ConnectionTimeout = Time.FromSeconds(15);
        static readonly Time RequestResendInterval = Time.FromSeconds(0.5);
        static readonly Time RequestTimeout = Time.FromSeconds(10);
        static readonly Time MinResendDelay = Time.FromSeconds(0.25);
        static readonly Time TrackedTimeout = Time.FromSeconds(2);
        static readonly Time LossWindow = Time.FromSeconds(20);
        static readonly Time LingerTime = Time.FromSeconds(10);
        static readonly Time DeniedMemory = Time.FromSeconds(30);
        static readonly Time FragmentTimeout = Time.FromSeconds(30);

        readonly Socket _socket;
        readonly object _sendLock = new object();
        readonly byte[] _receiveBuffer = new byte[65536];
        readonly StandardClock _clock = new StandardClock();
        readonly UdpBroadcaster _broadcaster;
        /// <summary>
        /// Peers keyed by sender UniqueID, holding their state, queues and reliability data.
        /// </summary>
        readonly Dictionary<int, Peer> _peers = new Dictionary<int, Peer>();
        /// <summary>
        /// Last source endpoint of each sender ID, updated for every datagram with this
        /// ApplicationID, connected or not.
        /// </summary>
        readonly Dictionary<int, IPEndPoint> _endPoints = new Dictionary<int, IPEndPoint>();
        /// <summary>
        /// Connection requests made with ConnectTo that have no reply yet.
        /// </summary>
        readonly List<OutgoingRequest> _requests = new List<OutgoingRequest>();
        /// <summary>
        /// Bodies for endpoints with no connected peer; sent once, untracked, on the next
        /// SendNetworkMessages.
        /// </summary>
        readonly List<KeyValuePair<IPEndPoint, QueuedMessage>> _unconnectedQueue = new List<KeyValuePair<IPEndPoint, QueuedMessage>>();
        /// <summary>
        /// Incremented before use, so the first request carries serial 1.
        /// </summary>
        int _lastRequestSerial;
        Time _lastPingTime;
        bool _disposed;

        /// <summary>
        /// Initializes a new instance bound to the port on every local address; port 0 picks a free one.
        /// </summary>
        /// <param name="applicationID">Only datagrams carrying the same ID are read.</param>
        /// <param name="port">The UDP port to listen on.</param>
        public UdpNetworkMessenger(int applicationID, int port)
            : base(port)
        {
            // Set before anything is sent, since MakeDatagram writes it into every header.
            ApplicationID = applicationID;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Needed so the broadcaster can send to broadcast addresses.
            _socket.EnableBroadcast = true;
            _socket.ReceiveBufferSize = 1 << 20;
            _socket.Bind(new IPEndPoint(IPAddress.Any, port));
            // Non-blocking, so ReceiveFrom is only called after Poll reports data waiting.
            _socket.Blocking = false;
            // With port 0 the OS chooses the port, and this reads back the real one.
            Port = ((IPEndPoint)_socket.LocalEndPoint).Port;
            _broadcaster = new UdpBroadcaster(this);
            Broadcaster = _broadcaster;
            // Starts the ping interval now, so the first pings go out about one second later.
            _lastPingTime = Now;
        }

        /// <summary>
        /// Gets the ID that tells this application's datagrams from others on the same port.
        /// </summary>
        public int ApplicationID { get; private set; }

        /// <summary>
        /// Methods called from outside call _clock.Poll() first and then read this value.
        /// </summary>
        Time Now
        {
            get { return _clock.Time; }
        }

        public override void ConnectTo(IPEndPoint target, byte[] message, int priority)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            _clock.Poll();
            // The serial tells a retry of this request from a new one, and pairs the reply with it.
            int serial = ++_lastRequestSerial;
            // Body layout is the kind byte, then the 4-byte serial, then the message; a null
            // message is sent as empty.
            byte[] body = MakeBody(MessageType.ConnectionRequest, serial, message ?? new byte[0]);
            // The recorded send time is where both the half-second resend interval and the
            // ten-second timeout in CheckTimers start.
            var request = new OutgoingRequest(serial, new ConnectionRequest(body, target), new ResendInfo(Now, body));
            _requests.Add(request);
            // Sent at once; SendNetworkMessages resends it until a reply arrives or CheckTimers
            // gives up.
            SendDatagram(target, PacketType.Untracked, 0, body);
        }

        public override IPEndPoint LookupEndPoint(int uniqueID)
        {
            IPEndPoint ep;
            return _endPoints.TryGetValue(uniqueID, out ep) ? ep : null;
        }

        public override void SendEmptyMessage(IPEndPoint target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            // A zero-length datagram has no header, so a receiving UdpNetworkMessenger drops it in
            // HandleDatagram.
            SendRaw(target, new byte[0]);
        }

        public override void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The base disconnects every client and sends once more, which flushes the disconnections.
            base.Dispose();
            // _disposed is set under the same lock that SendRaw takes, so a send from another
            // thread never reaches the closed socket.
            lock (_sendLock)
            {
                _disposed = true;
                _socket.Close();
            }
            _clock.Dispose();
        }

        #region Internal members used by the clients and the broadcaster

        /// <summary>
        /// Gets the endpoint of a client, also while its request is being decided and after it left.
        /// </summary>
        internal IPEndPoint GetClientEP(int id)
        {
            // Looks in the peer table first, which still holds pending, denied, lingering and
            // closing peers, and otherwise uses the last endpoint seen from that ID.
            Peer peer;
            if (_peers.TryGetValue(id, out peer))
            {
                return peer.EP;
            }
            return LookupEndPoint(id);
        }

        internal double GetPacketLoss(int id)
        {
            Peer peer;
            // Counts only cover the last LossWindow. Example: 10 sent and 3 lost gives 0.3; with
            // nothing sent the loss is 0.
            if (!_peers.TryGetValue(id, out peer) || peer.Info.SentPackets.Count == 0)
            {
                return 0;
            }
            // The Min keeps the ratio at or below 1.0.
            return Math.Min(1.0, peer.Info.LostPackets.Count / (double)peer.Info.SentPackets.Count);
        }

        internal int GetSendRate(int id)
        {
            Peer peer;
            return _peers.TryGetValue(id, out peer) ? peer.Info.SendRate : 0;
        }

        /// <summary>
        /// Queues a body for the connected client at the target, or, for any other target, to be
        /// sent once untracked.
        /// </summary>
        internal void EnqueueMessage(PacketType type, byte[] body, IPEndPoint target, int priority)
        {
            // A linear search by endpoint; only a peer in the Connected state qualifies, so a
            // lingering peer's address goes to the unconnected queue.
            foreach (Peer peer in _peers.Values)
            {
                if (peer.State == PeerState.Connected && peer.EP.Equals(target))
                {
                    peer.Info.QueuedMessages.Add(new QueuedMessage(body, type, priority));
                    return;
                }
            }
            _unconnectedQueue.Add(new KeyValuePair<IPEndPoint, QueuedMessage>(target, new QueuedMessage(body, type, priority)));
        }

        #endregion

        #region Sending

        protected override void SendDisconnection(RemoteClient client, byte[] data, int priority)
        {
            Peer peer;
            // A client with no peer entry gets nothing sent.
            if (!_peers.TryGetValue(client.UniqueID, out peer))
            {
                return;
            }
            _clock.Poll();
            // The peer stays until the disconnection is acknowledged, so it is resent if lost.
            peer.State = PeerState.Lingering;
            // CheckTimers removes the peer once nothing is pending or queued, or when this expiry
            // passes.
            peer.Expiry = Now + LingerTime;
            // Guaranteed, so it is resent until acknowledged; a non-empty data array makes the
            // receiver report ReceivedData, an empty one DeliberateRemote.
            peer.Info.QueuedMessages.Add(new QueuedMessage(MakeBody(MessageType.Disconnect, data), PacketType.Garaunteed, priority));
        }

        protected override void SendNetworkMessages()
        {
            if (_disposed)
            {
                return;
            }
            _clock.Poll();
            Time now = Now;

            // Each unanswered request is resent at most once per RequestResendInterval, with the
            // same serial, so the receiver treats it as a retry.
            foreach (OutgoingRequest request in _requests)
            {
                if (now - request.Resend.TimeLastSent >= RequestResendInterval)
                {
                    request.Resend.TimeLastSent = now;
                    SendDatagram(request.Request.TargetEP, PacketType.Untracked, 0, request.Request.Data);
                }
            }

            // Decided once for the whole pass, so every connected peer is pinged in the same pass.
            bool ping = now - _lastPingTime >= PingInterval;
            if (ping)
            {
                _lastPingTime = now;
            }
            foreach (Peer peer in _peers.Values.ToList())
            {
                if (peer.State == PeerState.Connected && ping)
                {
                    // The ping carries this side's clock in seconds, and the pong echoes it back
                    // so HandleBody can compute the round trip.
                    SendDatagram(peer.EP, PacketType.Untracked, 0, MakeBody(MessageType.Ping, now.Seconds));
                }
                // A lingering peer still flushes and resends, which is how its Disconnect message
                // keeps going out until acknowledged.
                if (peer.State == PeerState.Connected || peer.State == PeerState.Lingering)
                {
                    FlushQueue(peer, now);
                    ResendUnconfirmed(peer, now);
                    PruneLossStatistics(peer.Info, now);
                }
            }

            // Sorted by priority, highest first, then the queue is emptied before sending.
            var unconnected = _unconnectedQueue.OrderByDescending(m => m.Value.Priority).ToList();
            _unconnectedQueue.Clear();
            foreach (var message in unconnected)
            {
                SendDatagram(message.Key, PacketType.Untracked, 0, message.Value.Data);
            }
        }

        void FlushQueue(Peer peer, Time now)
        {
            List<QueuedMessage> queue = peer.Info.QueuedMessages;
            if (queue.Count == 0)
            {
                return;
            }
            // Higher priority goes first; equal priorities keep their order (OrderBy is stable).
            var ordered = queue.OrderByDescending(m => m.Priority).ToList();
            queue.Clear();
            foreach (QueuedMessage message in ordered)
            {
                SendToPeer(peer, message.PacketType, message.Data, now);
            }
        }

        /// <summary>
        /// A body too large for one datagram goes as fragments with consecutive packet IDs, each
        /// naming the first and last ID.
        /// </summary>
        void SendToPeer(Peer peer, PacketType type, byte[] body, Time now)
        {
            ClientInfo info = peer.Info;
            if (body.Length <= MaxBodySize)
            {
                // Gets the next packet ID of this peer; IDs are per peer.
                SendPacket(peer, type, NextPacketID(info), body, now);
                return;
            }
            // Rounds up. Example: a 3000-byte body gives (3000 + 1177) / 1178 = 3 fragments of
            // 1178, 1178 and 644 bytes.
            int count = (body.Length + ChunkSize - 1) / ChunkSize;
            // Reads without advancing, because the loop below takes these same IDs through
            // NextPacketID. Example: with next ID 40 and 3 fragments, low is 40 and high is 42.
            int low = info.NextPacketSendID;
            // unchecked, because the range may wrap past int.MaxValue like the IDs themselves.
            int high = unchecked(low + count - 1);
            for (int i = 0; i < count; i++)
            {
                int offset = i * ChunkSize;
                int length = Math.Min(ChunkSize, body.Length - offset);
                var ms = new MemoryStream();
                var bw = new BinaryWriter(ms);
                // Fragment body layout: kind byte, first ID, last ID, then the chunk;
                // HandleFragment reads it in that order.
                bw.Write((byte)MessageType.Fragment);
                bw.Write(low);
                bw.Write(high);
                bw.Write(body, offset, length);
                // Every fragment uses the original packet type, so each guaranteed fragment is
                // acknowledged and resent on its own.
                SendPacket(peer, type, NextPacketID(info), ms.ToArray(), now);
            }
        }

        void SendPacket(Peer peer, PacketType type, int packetID, byte[] body, Time now)
        {
            byte[] datagram = MakeDatagram(type, packetID, body);
            SendRaw(peer.EP, datagram);
            // Untracked packets are forgotten once sent; only tracked and guaranteed ones count
            // toward the loss statistics.
            if (type != PacketType.Untracked)
            {
                ClientInfo info = peer.Info;
                info.SentPackets.Enqueue(now);
                // A tracked packet keeps no data: unacknowledged by its deadline, it only counts as lost.
                info.PendingConfirmations[packetID] = type == PacketType.Garaunteed
                    ? new PendingConfirmation(now, now + ResendDelay(peer), datagram)
                    : new PendingConfirmation(now, now + TrackedTimeout, null);
            }
        }

        void ResendUnconfirmed(Peer peer, Time now)
        {
            ClientInfo info = peer.Info;
            // Works on a copy because entries are removed inside the loop.
            foreach (var pair in info.PendingConfirmations.ToList())
            {
                PendingConfirmation pending = pair.Value;
                if (now < pending.NextSendTime)
                {
                    continue;
                }
                // Each expired deadline counts as one loss, whether the entry is then dropped or
                // resent.
                info.LostPackets.Enqueue(now);
                // A tracked entry has no stored datagram, so it is dropped after counting.
                if (pending.Data == null)
                {
                    info.PendingConfirmations.Remove(pair.Key);
                    continue;
                }
                // The stored datagram is resent unchanged, with the same packet ID, so the
                // receiver's duplicate check drops it if the first copy did arrive.
                SendRaw(peer.EP, pending.Data);
                info.SentPackets.Enqueue(now);
                pending.TimeLastSent = now;
                pending.NextSendTime = now + ResendDelay(peer);
            }
        }

        static void PruneLossStatistics(ClientInfo info, Time now)
        {
            // Both queues hold times in the order they were added, so popping from the front until
            // a time falls inside LossWindow leaves only the last 20 seconds.
            while (info.SentPackets.Count > 0 && now - info.SentPackets.Peek() > LossWindow)
            {
                info.SentPackets.Dequeue();
            }
            while (info.LostPackets.Count > 0 && now - info.LostPackets.Peek() > LossWindow)
            {
                info.LostPackets.Dequeue();
            }
        }

        static Time ResendDelay(Peer peer)
        {
            // Twice the measured latency, never below 0.25 s. Example: a latency of 0.2 s gives
            // 0.4 s, and a latency of 0.05 s gives 0.25 s.
            return Time.Max(MinResendDelay, peer.Client.Latency * 2.0);
        }

        static int NextPacketID(ClientInfo info)
        {
            int id = info.NextPacketSendID;
            // Wraps from int.MaxValue to int.MinValue instead of throwing.
            info.NextPacketSendID = unchecked(id + 1);
            return id;
        }

        void SendDatagram(IPEndPoint target, PacketType type, int packetID, byte[] body)
        {
            SendRaw(target, MakeDatagram(type, packetID, body));
        }

        /// <summary>
        /// Locked, since SendEmptyMessage may come from another thread. A failed send counts as a lost packet.
        /// </summary>
        void SendRaw(IPEndPoint target, byte[] datagram)
        {
            lock (_sendLock)
            {
                if (_disposed)
                {
                    return;
                }
                try
                {
                    // SendTo on a non-blocking socket; a SocketException is swallowed so one
                    // failed send cannot abort a whole pass.
                    _socket.SendTo(datagram, target);
                }
                catch (SocketException)
                {
                }
            }
        }

        byte[] MakeDatagram(PacketType type, int packetID, byte[] body)
        {
            // Header fields are written little-endian by BinaryWriter, matching the BinaryReader
            // in HandleDatagram.
            var ms = new MemoryStream(HeaderSize + body.Length);
            var bw = new BinaryWriter(ms);
            bw.Write(ApplicationID);
            bw.Write(UniqueID);
            bw.Write((byte)type);
            bw.Write(packetID);
            bw.Write(body);
            return ms.ToArray();
        }

        static byte[] MakeBody(MessageType type, byte[] data)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write((byte)type);
            // Writing a byte array adds no length prefix, so the receiver takes the rest of the
            // body as the data.
            bw.Write(data);
            return ms.ToArray();
        }

        static byte[] MakeBody(MessageType type, int value, byte[] data)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write((byte)type);
            bw.Write(value);
            bw.Write(data);
            return ms.ToArray();
        }

        static byte[] MakeBody(MessageType type, double value)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write((byte)type);
            // Used only for Ping: the kind byte followed by an 8-byte double.
            bw.Write(value);
            return ms.ToArray();
        }

        #endregion

        #region Receiving

        protected override void ReceiveNetworkMessages()
        {
            if (_disposed)
            {
                return;
            }
            _clock.Poll();
            // Also stops if a handler raised during this pass disposed the messenger.
            for (int i = 0; i < MaxDatagramsPerPass && !_disposed; i++)
            {
                // A zero-microsecond poll only checks whether a datagram is waiting and never
                // blocks.
                if (!_socket.Poll(0, SelectMode.SelectRead))
                {
                    break;
                }
                EndPoint source = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    // Each call reads one whole datagram into the shared 64 KiB buffer, which is
                    // reused by the next read.
                    length = _socket.ReceiveFrom(_receiveBuffer, ref source);
                }
                catch (SocketException)
                {
                    // A failed receive skips to the next attempt rather than ending the pass.
                    continue;
                }
                HandleDatagram((IPEndPoint)source, length);
            }
            if (!_disposed)
            {
                // Timers run after the datagrams are handled, so a peer's late datagrams refresh
                // LastHeard before its timeout is checked.
                CheckTimers();
            }
        }

        void HandleDatagram(IPEndPoint source, int length)
        {
            // Empty datagrams only open NAT paths; foreign and own datagrams are dropped.
            if (length <= HeaderSize)
            {
                return;
            }
            var br = new BinaryReader(new MemoryStream(_receiveBuffer, 0, length));
            // Fields are read in the order MakeDatagram writes them.
            if (br.ReadInt32() != ApplicationID)
            {
                return;
            }
            int senderID = br.ReadInt32();
            // Drops datagrams from this messenger itself, such as its own broadcasts.
            if (senderID == UniqueID)
            {
                return;
            }
            var type = (PacketType)br.ReadByte();
            int packetID = br.ReadInt32();
            byte[] body = br.ReadBytes(length - HeaderSize);
            // Recorded before any connection check, which is what lets LookupEndPoint answer for
            // unconnected senders.
            _endPoints[senderID] = source;

            Peer peer;
            if (_peers.TryGetValue(senderID, out peer))
            {
                peer.LastHeard = Now;
            }
            if (type != PacketType.Untracked)
            {
                // Packets of unknown senders are not acknowledged; they are resent once connected.
                if (peer == null || (peer.State != PeerState.Connected && peer.State != PeerState.Lingering))
                {
                    return;
                }
                // An ack is sent even for a duplicate, because the sender keeps resending until
                // one arrives.
                SendDatagram(source, PacketType.Untracked, 0, MakeBody(MessageType.Ack, packetID, new byte[0]));
                if (peer.State != PeerState.Connected)
                {
                    // A lingering peer gets its acks but its data is no longer delivered.
                    return;
                }
                if (type == PacketType.Garaunteed)
                {
                    // Drops a guaranteed packet whose ID was already received, such as a resend.
                    if (peer.Info.ReceivedPackets[packetID])
                    {
                        return;
                    }
                    peer.Info.ReceivedPackets[packetID] = true;
                }
            }
            HandleBody(peer, senderID, source, packetID, body);
        }

        void HandleBody(Peer peer, int senderID, IPEndPoint source, int packetID, byte[] body)
        {
            // HandleDatagram only passes bodies of at least one byte, so index 0 exists; rest is
            // the body without its kind byte.
            byte kind = body[0];
            byte[] rest = new byte[body.Length - 1];
            Buffer.BlockCopy(body, 1, rest, 0, rest.Length);
            // Channel data, fragments, disconnections and pings are only acted on for a Connected
            // peer; broadcasts and handshake messages are handled for anyone.
            bool connected = peer != null && peer.State == PeerState.Connected;

            switch (kind)
            {
                case (byte)PrivateMessageType.UntrackedMessage:
                    if (connected) peer.Client.HandleUntrackedMessage(new ReceivedMessage(rest, senderID));
                    break;
                case (byte)PrivateMessageType.TrackedMessage:
                    if (connected) peer.Client.HandleTrackedMessage(new ReceivedMessage(rest, senderID));
                    break;
                case (byte)PrivateMessageType.LatestMessage:
                    if (connected) peer.Client.HandleLatestMessage(new ReceivedMessage(rest, senderID));
                    break;
                case (byte)PrivateMessageType.GaraunteedMessage:
                    if (connected) peer.Client.HandleGaraunteedMessage(new ReceivedMessage(rest, senderID));
                    break;
                case (byte)PrivateMessageType.OrderedMessage:
                    if (connected) peer.Client.HandleOrderedMessage(new ReceivedMessage(rest, senderID));
                    break;
                case (byte)MessageType.Fragment:
                    if (connected) HandleFragment(peer, senderID, source, packetID, rest);
                    break;
                case (byte)MessageType.UserMessageBroadcast:
                    _broadcaster.HandleBroadcastMessage(new ReceivedBroadcastMessage(source, senderID, rest));
                    break;
                case (byte)MessageType.ConnectionRequest:
                    HandleRequest(senderID, source, rest);
                    break;
                case (byte)MessageType.ConnectionAccept:
                    HandleReply(true, senderID, source, rest);
                    break;
                case (byte)MessageType.ConnectionDeny:
                    HandleReply(false, senderID, source, rest);
                    break;
                case (byte)MessageType.Disconnect:
                    // A non-empty payload means the remote side passed data to DisconnectClient.
                    if (connected) RemovePeer(peer, rest.Length > 0 ? DisconnectionCause.ReceivedData : DisconnectionCause.DeliberateRemote, rest);
                    break;
                case (byte)MessageType.Ping:
                    // Echoes the sender's timestamp back unchanged.
                    if (connected) SendDatagram(source, PacketType.Untracked, 0, MakeBody(MessageType.Pong, rest));
                    break;
                case (byte)MessageType.Pong:
                    if (connected)
                    {
                        // The timestamp came from this side's clock, so Now minus it is a full
                        // round trip.
                        Time sent = Time.FromSeconds(new BinaryReader(new MemoryStream(rest)).ReadDouble());
                        peer.Client.AddPingTime(Now - sent, Now);
                    }
                    break;
                case (byte)MessageType.Ack:
                    // An ack from a lingering peer also counts, which lets CheckTimers drop it
                    // once everything is confirmed.
                    if (peer != null) peer.Info.PendingConfirmations.Remove(new BinaryReader(new MemoryStream(rest)).ReadInt32());
                    break;
            }
        }

        void HandleFragment(Peer peer, int senderID, IPEndPoint source, int packetID, byte[] rest)
        {
            var br = new BinaryReader(new MemoryStream(rest));
            int low = br.ReadInt32();
            int high = br.ReadInt32();
            byte[] chunk = br.ReadBytes(rest.Length - 8);
            ClientInfo info = peer.Info;
            Time now = Now;

            // Stored under its own packet ID; fragments may arrive in any order.
            info.MessageFragments[packetID] = new MessageFragment(chunk, now);
            // Fragments of one message share the same low and high IDs, which identify its header.
            FragmentHeader header = info.FragmentHeaders.Find(h => h.IDLow == low && h.IDHigh == high);
            if (header == null)
            {
                header = new FragmentHeader(low, high, now);
                info.FragmentHeaders.Add(header);
            }
            header.UpdateTime = now;

            // Checks that every ID from low to high is present, stepping unchecked so a range that
            // wraps past int.MaxValue works. Example: for 40 to 42, the method returns early until
            // 40, 41 and 42 are all stored.
            for (int i = low; ; i = unchecked(i + 1))
            {
                if (!info.MessageFragments.ContainsKey(i))
                {
                    return;
                }
                if (i == high)
                {
                    break;
                }
            }
            var ms = new MemoryStream();
            // Joins the chunks in ID order and removes them, so the message is assembled only
            // once.
            for (int i = low; ; i = unchecked(i + 1))
            {
                byte[] data = info.MessageFragments[i].Data;
                ms.Write(data, 0, data.Length);
                info.MessageFragments.Remove(i);
                if (i == high)
                {
                    break;
                }
            }
            info.FragmentHeaders.Remove(header);
            // The joined body starts with the original kind byte and is dispatched like an
            // unfragmented one, using the packet ID of the fragment that completed it.
            HandleBody(peer, senderID, source, packetID, ms.ToArray());
        }

        /// <summary>
        /// ConnectionRequested is raised once per request; a retry gets the stored reply again.
        /// </summary>
        void HandleRequest(int senderID, IPEndPoint source, byte[] rest)
        {
            var br = new BinaryReader(new MemoryStream(rest));
            int serial = br.ReadInt32();
            byte[] data = br.ReadBytes(rest.Length - 4);

            Peer peer;
            if (_peers.TryGetValue(senderID, out peer))
            {
                // A retry with the same serial gets the stored accept or deny again, without
                // raising the event again.
                if (peer.Reply != null && peer.Serial == serial && (peer.State == PeerState.Connected || peer.State == PeerState.Denied))
                {
                    SendDatagram(source, PacketType.Untracked, 0, peer.Reply.Data);
                    return;
                }
                if (peer.State == PeerState.Pending)
                {
                    // A request arriving while this peer's earlier request is still Pending is
                    // ignored.
                    return;
                }
                // A new request from a connected peer means it has started over.
                if (peer.State == PeerState.Connected)
                {
                    RemovePeer(peer, DisconnectionCause.DeliberateRemote, new byte[0]);
                }
                // Any old entry under this ID is dropped, whether it was denied, lingering or
                // closing.
                _peers.Remove(senderID);
            }
            // An ID already known to the base Messenger is not taken for a new remote client.
            if (IsClientConnected(senderID))
            {
                return;
            }

            peer = new Peer(senderID, source, serial, new UdpRemoteClient(this, senderID, Now));
            _peers[senderID] = peer;
            // Defaults: deny, empty reply, priority 0; handlers change these through the event
            // args.
            var e = new ConnectionRequestEventArgs(peer.Client, data, false, new byte[0], 0);
            InvokeConnectionRequested(e);
            // A null ReturnMessage is sent as empty.
            byte[] reply = e.ReturnMessage ?? new byte[0];

            if (e.Accept)
            {
                peer.Reply = new ReturnMessage(MakeBody(MessageType.ConnectionAccept, serial, reply), e.Priority);
                peer.State = PeerState.Connected;
                // Registered before ClientConnected, so handlers see the client among the
                // Messenger's clients.
                AddRemoteClient(peer.Client);
                SendDatagram(source, PacketType.Untracked, 0, peer.Reply.Data);
                InvokeClientConnected(peer.Client);
            }
            else
            {
                peer.Reply = new ReturnMessage(MakeBody(MessageType.ConnectionDeny, serial, reply), e.Priority);
                peer.State = PeerState.Denied;
                // The denial is remembered for DeniedMemory; after that a retry raises
                // ConnectionRequested again.
                peer.Expiry = Now + DeniedMemory;
                SendDatagram(source, PacketType.Untracked, 0, peer.Reply.Data);
            }
        }

        void HandleReply(bool accepted, int senderID, IPEndPoint source, byte[] rest)
        {
            var br = new BinaryReader(new MemoryStream(rest));
            int serial = br.ReadInt32();
            byte[] data = br.ReadBytes(rest.Length - 4);

            // Only the first reply to a serial is used; later copies find no request and are
            // dropped.
            OutgoingRequest request = _requests.Find(r => r.Serial == serial);
            if (request == null)
            {
                return;
            }
            _requests.Remove(request);
            if (!accepted)
            {
                InvokeConnectionDenied(request.Request.TargetEP, data);
                return;
            }

            Peer old;
            if (_peers.TryGetValue(senderID, out old))
            {
                if (old.State == PeerState.Connected)
                {
                    RemovePeer(old, DisconnectionCause.DeliberateRemote, new byte[0]);
                }
                _peers.Remove(senderID);
            }
            if (IsClientConnected(senderID))
            {
                return;
            }
            var peer = new Peer(senderID, source, serial, new UdpRemoteClient(this, senderID, Now));
            peer.State = PeerState.Connected;
            _peers[senderID] = peer;
            // Registered before the events, so handlers can open channels on the client.
            AddRemoteClient(peer.Client);
            InvokeConnectionAccepted(peer.Client, data);
            InvokeClientConnected(peer.Client);
        }

        void RemovePeer(Peer peer, DisconnectionCause cause, byte[] data)
        {
            // Kept in the table during the events, so the client's endpoint can still be read.
            peer.State = PeerState.Closed;
            // Raises the disconnection events only if the client was still registered as remote.
            RemoveRemoteClient(peer.Client, cause, data);
            Peer current;
            // Removes the entry only if it is still this same Peer object, so a different peer
            // registered under the ID stays.
            if (_peers.TryGetValue(peer.ID, out current) && current == peer)
            {
                _peers.Remove(peer.ID);
            }
        }

        void CheckTimers()
        {
            Time now = Now;

            foreach (OutgoingRequest request in _requests.ToList())
            {
                // The Remove check means the timeout event is raised only once per request. With a
                // 0.5 s resend interval, a request goes out about 20 times in its 10 seconds.
                if (now - request.Resend.TimeFirstSent >= RequestTimeout && _requests.Remove(request))
                {
                    InvokeConnectionRequestTimedOut(request.Request.TargetEP);
                }
            }

            foreach (Peer peer in _peers.Values.ToList())
            {
                switch (peer.State)
                {
                    case PeerState.Connected:
                        // Datagrams already waiting after a long pause in pumping also count as an answer.
                        if (now - Time.Max(peer.LastHeard, peer.Client.GetLatestPingTimestamp()) > ConnectionTimeout)
                        {
                            // A null data array is passed on as the event's data.
                            RemovePeer(peer, DisconnectionCause.ConnectionTimedOut, null);
                            // Skips the fragment cleanup below for a peer that has just been
                            // removed.
                            continue;
                        }
                        break;
                    case PeerState.Denied:
                        if (now >= peer.Expiry)
                        {
                            _peers.Remove(peer.ID);
                        }
                        break;
                    case PeerState.Lingering:
                        if ((peer.Info.PendingConfirmations.Count == 0 && peer.Info.QueuedMessages.Count == 0) || now >= peer.Expiry)
                        {
                            _peers.Remove(peer.ID);
                        }
                        break;
                }

                ClientInfo info = peer.Info;
                // Drops partial messages that got no new fragment within FragmentTimeout.
                info.FragmentHeaders.RemoveAll(h => now - h.UpdateTime > FragmentTimeout);
                foreach (var pair in info.MessageFragments.Where(p => now - p.Value.UpdateTime > FragmentTimeout).ToList())
                {
                    info.MessageFragments.Remove(pair.Key);
                }
            }
        }

        #endregion

        #region Nested types

        enum PeerState
        {
            /// <summary>Its request is being decided.</summary>
            Pending,
            /// <summary>
            /// Accepted either way; its channel data is delivered, it is pinged, and it can time
            /// out.
            /// </summary>
            Connected,
            /// <summary>Its request was denied; a retry gets the same reply.</summary>
            Denied,
            /// <summary>Disconnected here; kept until the disconnection is acknowledged.</summary>
            Lingering,
            /// <summary>Gone; kept only while the disconnection events run.</summary>
            Closed
        }

        sealed class Peer
        {
            public readonly int ID;
            public readonly IPEndPoint EP;
            /// <summary>
            /// The serial of the request that created this peer, which tells a retry from a new
            /// request.
            /// </summary>
            public readonly int Serial;
            public readonly UdpRemoteClient Client;
            public readonly ClientInfo Info = new ClientInfo();
            public PeerState State = PeerState.Pending;
            /// <summary>
            /// The accept or deny body sent for the request, kept so a retry gets the same reply.
            /// </summary>
            public ReturnMessage Reply;
            /// <summary>
            /// Used only in the Denied and Lingering states.
            /// </summary>
            public Time Expiry;
            /// <summary>
            /// Updated for every datagram from this sender, and used with the latest ping time for
            /// the connection timeout.
            /// </summary>
            public Time LastHeard;

            public Peer(int id, IPEndPoint ep, int serial, UdpRemoteClient client)
            {
                LastHeard = client.GetLatestPingTimestamp();
                ID = id;
                EP = ep;
                Serial = serial;
                Client = client;
            }
        }

        /// <summary>
        /// Pairs a request's serial with its target and its send times until a reply or timeout
        /// removes it.
        /// </summary>
        sealed class OutgoingRequest
        {
            public readonly int Serial;
            public readonly ConnectionRequest Request;
            public readonly ResendInfo Resend;

            public OutgoingRequest(int serial, ConnectionRequest request, ResendInfo resend)
            {
                Serial = serial;
                Request = request;
                Resend = resend;
            }
        }

        #endregion
    }
}
