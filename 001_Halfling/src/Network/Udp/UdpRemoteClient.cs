/*
 * Stands for one connected peer over UDP and owns that peer's channels, keyed by ID. Each Enqueue
 * method frames an outgoing payload as a type byte, then the Int32 channel ID, then for Latest and
 * Ordered an Int32 per-channel sequence ID, then the raw bytes. The frame is passed to the shared
 * UdpNetworkMessenger. The Handle methods read rm.Data from the channel ID onward, without the
 * type byte, filter by mode, and pass the remaining bytes to the channel's processMessage. Latest
 * messages keep only rising IDs, while Ordered messages are buffered and released in consecutive
 * ID order. A rolling window of ping samples feeds Latency.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;

using Halfling.Timing;

namespace Halfling.Network.Udp
{
    internal class UdpRemoteClient : RemoteClient
    {
        /// <summary>
        /// A channel counts as open only while its ID is a key here and the client is connected.
        /// </summary>
        private readonly Dictionary<Int32, UdpRemoteChannel> _channels = new Dictionary<Int32, UdpRemoteChannel>();

        /// <summary>
        /// Holds the most recent ping samples, at most 50 after AddPingTime trims it.
        /// _totalPingTime holds their sum, so Latency never has to re-add the samples.
        /// </summary>
        private readonly Queue<Time> _pingTimes = new Queue<Time>();

        /// <summary>
        /// For each channel, the highest Latest ID accepted so far. Incoming IDs at or below it are
        /// dropped.
        /// </summary>
        private readonly Dictionary<Int32, Int32> _receivedLatestMessages = new Dictionary<Int32, Int32>();
        /// <summary>
        /// For each channel, the next sequence ID to stamp on an outgoing Latest message. A missing
        /// key means the next ID is Int32.MinValue.
        /// </summary>
        private readonly Dictionary<Int32, Int32> _nextLatestSendIDs = new Dictionary<Int32, Int32>();
        /// <summary>
        /// Ordered messages that arrived ahead of their turn, keyed by channel and then by message
        /// ID. Each reader is positioned just past the header, so delivery reads only the payload.
        /// </summary>
        private readonly Dictionary<Int32, Dictionary<Int32, BinaryReader>> _receivedOrderedMessages = new Dictionary<Int32, Dictionary<Int32, BinaryReader>>();

        /// <summary>
        /// For each channel, the ID of the next Ordered message to deliver. A missing key means
        /// Int32.MinValue, which is the sender's first ID.
        /// </summary>
        private readonly Dictionary<Int32, Int32> _nextReadyOrderedMessages = new Dictionary<Int32, Int32>();
        /// <summary>
        /// For each channel, the next outgoing Ordered sequence ID, counted up from Int32.MinValue
        /// like the Latest counter.
        /// </summary>
        private readonly Dictionary<Int32, Int32> _nextOrderedSendIDs = new Dictionary<Int32, Int32>();

        private readonly UdpNetworkMessenger _mes;

        /// <summary>
        /// Running sum of the samples currently in _pingTimes. It is adjusted on every add and
        /// every eviction.
        /// </summary>
        private Time _totalPingTime;

        private Time _latestPingTimestamp;

        public override RemoteChannel this[int id]
        {
            get { return _channels[id]; }
        }

        public override int ChannelCount
        {
            get { return _channels.Count; }
        }

        public override IPAddress IPAddress
        {
            get { return _mes.GetClientEP(UniqueID).Address; }
        }

        public override int Port
        {
            get { return _mes.GetClientEP(UniqueID).Port; }
        }

        public override Time Latency
        {
            // Mean of the window, for example samples of 20, 30 and 40 give 90 / 3 = 30. An empty
            // window returns zero instead of dividing by zero.
            get { return _pingTimes.Count == 0 ? Time.Zero : _totalPingTime / (double)_pingTimes.Count; }
        }

        public override double PacketLoss
        {
            get { return _mes.GetPacketLoss(UniqueID); }
        }

        public override int SendRate
        {
            get { return _mes.GetSendRate(UniqueID); }
        }

        /// <summary>
        /// Throws when the client is disconnected even if the channel's key is still present,
        /// because IsChannelOpen checks the connection too.
        /// </summary>
        protected override ClientChannel GetClientChannelByID(int id)
        {
            if (!IsChannelOpen(id))
            {
                throw new InvalidOperationException("Remote channel '" + id + "' is not open.");
            }
            return _channels[id];
        }

        internal UdpRemoteClient(UdpNetworkMessenger nm, int id, Time initTime)
            : base(id, nm)
        {
            _mes = nm;
            _latestPingTimestamp = initTime;
        }

        /// <summary>
        /// The duplicate check runs first. While disconnected, IsChannelOpen is false for every ID,
        /// so only the connection check rejects that case.
        /// </summary>
        public override RemoteChannel OpenChannel(int id, TransmitMode mode, int priority)
        {
            if (IsChannelOpen(id))
            {
                throw new InvalidOperationException("Remote channel '" + id + "' is already open.");
            }
            if (!IsConnected)
            {
                throw new InvalidOperationException("Cannot open a channel on the specified client because it is not connected.");
            }
            UdpRemoteChannel newChannel = new UdpRemoteChannel(id, this, mode, priority);
            _channels.Add(id, newChannel);
            return newChannel;
        }

        /// <summary>
        /// Removing the channel discards its queued payloads. The sequence dictionaries keep their
        /// entries for this ID, so a channel reopened with the same ID continues from the old
        /// counters.
        /// </summary>
        public override void CloseChannel(int id)
        {
            if (!IsChannelOpen(id))
            {
                throw new InvalidOperationException("Remote channel '" + id + "' is either not open or already closed.");
            }
            _channels.Remove(id);
        }

        public override bool IsChannelOpen(int id)
        {
            return _channels.ContainsKey(id) && IsConnected;
        }

        public override IEnumerator<RemoteChannel> GetEnumerator()
        {
            return _channels.Values.Cast<RemoteChannel>().GetEnumerator();
        }

        public override string GetDebugText()
        {
            return UniqueID + " (" + Latency + " ms, " + (PacketLoss * 100) + "% = " + EffectiveLatency + " ms @ " + SendRate + " Bps)";
        }

        #region Message Handling

        /// <summary>
        /// BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix. The receiver
        /// therefore treats everything after the header as the payload.
        /// </summary>
        internal void EnqueueUntrackedMessage(Int32 channelID, byte[] message, Int32 priority)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)PrivateMessageType.UntrackedMessage);
            bw.Write(channelID);
            bw.Write(message);
            _mes.EnqueueMessage(PacketType.Untracked, ms.ToArray(), _mes.GetClientEP(UniqueID), priority);
        }

        /// <summary>
        /// Same layout as the untracked frame, but the messenger receives it as PacketType.Tracked.
        /// </summary>
        internal void EnqueueTrackedMessage(Int32 channelID, byte[] message, Int32 priority)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)PrivateMessageType.TrackedMessage);
            bw.Write(channelID);
            bw.Write(message);
            _mes.EnqueueMessage(PacketType.Tracked, ms.ToArray(), _mes.GetClientEP(UniqueID), priority);
        }

        /// <summary>
        /// Adds the sequence ID between the channel ID and the payload so the receiver can drop
        /// older arrivals. The frame is sent as an Untracked packet.
        /// </summary>
        internal void EnqueueLatestMessage(Int32 channelID, byte[] message, Int32 priority)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)PrivateMessageType.LatestMessage);
            bw.Write(channelID);
            bw.Write(GetNextLatestSendID(channelID));
            bw.Write(message);
            _mes.EnqueueMessage(PacketType.Untracked, ms.ToArray(), _mes.GetClientEP(UniqueID), priority);
        }

        internal void EnqueueGaraunteedMessage(Int32 channelID, byte[] message, Int32 priority)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)PrivateMessageType.GaraunteedMessage);
            bw.Write(channelID);
            bw.Write(message);
            _mes.EnqueueMessage(PacketType.Garaunteed, ms.ToArray(), _mes.GetClientEP(UniqueID), priority);
        }

        /// <summary>
        /// Uses the same header as the Latest frame, but sends it as a Garaunteed packet. The
        /// receiver reorders by the sequence ID.
        /// </summary>
        internal void EnqueueOrderedMessage(Int32 channelID, byte[] message, Int32 priority)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((Byte)PrivateMessageType.OrderedMessage);
            bw.Write(channelID);
            bw.Write(GetNextOrderedSendID(channelID));
            bw.Write(message);
            _mes.EnqueueMessage(PacketType.Garaunteed, ms.ToArray(), _mes.GetClientEP(UniqueID), priority);
        }

        /// <summary>
        /// Payloads for channels that are not open are discarded. The payload is whatever bytes
        /// follow the channel ID.
        /// </summary>
        internal void HandleUntrackedMessage(ReceivedMessage rm)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
            Int32 channelID = br.ReadInt32();
            if (IsChannelOpen(channelID))
            {
                UdpRemoteChannel channel = _channels[channelID];
                byte[] message = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
                channel.processMessage(message, TransmitMode.Untracked);
            }
        }

        internal void HandleTrackedMessage(ReceivedMessage rm)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
            Int32 channelID = br.ReadInt32();
            if (IsChannelOpen(channelID))
            {
                UdpRemoteChannel channel = _channels[channelID];
                byte[] message = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
                channel.processMessage(message, TransmitMode.Tracked);
            }
        }

        /// <summary>
        /// The ID is recorded before the open check, so a message for a closed channel still raises
        /// the accepted ID. For example, after ID 5 has been accepted, ID 4 is dropped and ID 7 is
        /// accepted.
        /// </summary>
        internal void HandleLatestMessage(ReceivedMessage rm)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
            Int32 channelID = br.ReadInt32();
            Int32 messageID = br.ReadInt32();
            if (SetLatestReceivedMessage(channelID, messageID))
            {
                if (IsChannelOpen(channelID))
                {
                    UdpRemoteChannel channel = _channels[channelID];
                    byte[] message = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
                    channel.processMessage(message, TransmitMode.Latest);
                }
            }
        }

        internal void HandleGaraunteedMessage(ReceivedMessage rm)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
            Int32 channelID = br.ReadInt32();
            if (IsChannelOpen(channelID))
            {
                UdpRemoteChannel channel = _channels[channelID];
                byte[] message = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
                channel.processMessage(message, TransmitMode.Garaunteed);
            }
        }

        /// <summary>
        /// An ID below the next-ready ID has already been delivered and is ignored as a duplicate.
        /// Otherwise the message is buffered and a delivery pass releases every consecutive message
        /// now present.
        /// </summary>
        internal void HandleOrderedMessage(ReceivedMessage rm)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(rm.Data));
            Int32 channelID = br.ReadInt32();
            Int32 messageID = br.ReadInt32();
            if (!IsChannelOpen(channelID))
            {
                return;
            }
            if (messageID < GetNextReadyOrderedMessage(channelID))
            {
                return;
            }
            AddReceivedOrderedMessage(channelID, messageID, br);
            DeliverOrderedMessages(channelID);
        }

        /// <summary>
        /// Enqueues the sample and adds it to the total. The oldest samples are then evicted until
        /// at most 50 remain, so a 51st sample pushes out the first and subtracts it from the sum.
        /// </summary>
        internal void AddPingTime(Time time, Time timestamp)
        {
            _pingTimes.Enqueue(time);
            _totalPingTime += time;
            while (_pingTimes.Count > 50)
            {
                _totalPingTime -= _pingTimes.Dequeue();
            }
            _latestPingTimestamp = timestamp;
        }

        internal Int32 GetPingTimeCount()
        {
            return _pingTimes.Count;
        }

        internal Time GetLatestPingTimestamp()
        {
            return _latestPingTimestamp;
        }
        #endregion

        /// <summary>
        /// The first call for a channel returns Int32.MinValue and stores MinValue + 1, so IDs run
        /// MinValue, MinValue + 1, and so on. Remove followed by Add has the same effect as
        /// overwriting the entry.
        /// </summary>
        private Int32 GetNextLatestSendID(Int32 channelID)
        {
            if (_nextLatestSendIDs.ContainsKey(channelID))
            {
                Int32 res = _nextLatestSendIDs[channelID];
                _nextLatestSendIDs.Remove(channelID);
                _nextLatestSendIDs.Add(channelID, res + 1);
                return res;
            }
            _nextLatestSendIDs.Add(channelID, Int32.MinValue + 1);
            return Int32.MinValue;
        }

        private Int32 GetNextOrderedSendID(Int32 channelID)
        {
            if (_nextOrderedSendIDs.ContainsKey(channelID))
            {
                Int32 res = _nextOrderedSendIDs[channelID];
                _nextOrderedSendIDs.Remove(channelID);
                _nextOrderedSendIDs.Add(channelID, res + 1);
                return res;
            }
            _nextOrderedSendIDs.Add(channelID, Int32.MinValue + 1);
            return Int32.MinValue;
        }

        /// <summary>
        /// The first message on a channel is accepted whatever its ID. After that only a strictly
        /// greater ID is accepted, so repeats are rejected too.
        /// </summary>
        private Boolean SetLatestReceivedMessage(Int32 channelID, Int32 messageID)
        {
            if (_receivedLatestMessages.ContainsKey(channelID))
            {
                Int32 id = _receivedLatestMessages[channelID];
                if (messageID > id)
                {
                    _receivedLatestMessages.Remove(channelID);
                    _receivedLatestMessages.Add(channelID, messageID);
                    return true;
                }
                return false;
            }
            _receivedLatestMessages.Add(channelID, messageID);
            return true;
        }

        /// <summary>
        /// If the same ID arrives again before delivery, the first buffered reader is kept and the
        /// later one is ignored.
        /// </summary>
        private void AddReceivedOrderedMessage(Int32 channelID, Int32 messageID, BinaryReader stream)
        {
            if (_receivedOrderedMessages.ContainsKey(channelID))
            {
                Dictionary<Int32, BinaryReader> iDHolder = _receivedOrderedMessages[channelID];
                if (!iDHolder.ContainsKey(messageID))
                {
                    iDHolder.Add(messageID, stream);
                }
            }
            else
            {
                Dictionary<Int32, BinaryReader> messageHolder = new Dictionary<Int32, BinaryReader>
                    {
                        {messageID, stream}
                    };
                _receivedOrderedMessages.Add(channelID, messageHolder);
            }
        }

        private BinaryReader GetReceivedOrderedMessage(Int32 channelID, Int32 messageID)
        {
            return _receivedOrderedMessages[channelID][messageID];
        }

        private Boolean CheckOrderedMessageReceived(Int32 channelID, Int32 messageID)
        {
            return _receivedOrderedMessages.ContainsKey(channelID) &&
                _receivedOrderedMessages[channelID].ContainsKey(messageID);
        }

        /// <summary>
        /// Repeats until the next-ready ID is missing from the buffer. For example, with next-ready
        /// N and N+1 and N+2 buffered, the arrival of N delivers N, N+1 and N+2 and leaves
        /// next-ready at N+3. An N+4 already in the buffer then waits for N+3.
        /// </summary>
        private void DeliverOrderedMessages(Int32 channelID)
        {
            while (true)
            {
                Int32 preId = GetNextReadyOrderedMessage(channelID);
                if (!CheckOrderedMessageReceived(channelID, preId))
                {
                    break;
                }

                BinaryReader stream = GetReceivedOrderedMessage(channelID, preId);
                // The entry leaves the buffer before delivery. The counter below advances even
                // when the channel is closed, so the sequence stays aligned with the sender.
                _receivedOrderedMessages[channelID].Remove(preId);

                if (IsChannelOpen(channelID))
                {
                    UdpRemoteChannel channel = _channels[channelID];
                    byte[] message = stream.ReadBytes((int)(stream.BaseStream.Length - stream.BaseStream.Position));
                    channel.processMessage(message, TransmitMode.Ordered);
                }

                AdvanceNextReadyOrderedMessage(channelID);
            }
        }

        /// <summary>
        /// Reads the current value, which defaults to Int32.MinValue, and stores that value plus
        /// one, replacing any existing entry.
        /// </summary>
        private void AdvanceNextReadyOrderedMessage(Int32 channelID)
        {
            Int32 preId = GetNextReadyOrderedMessage(channelID) + 1;
            if (_nextReadyOrderedMessages.ContainsKey(channelID))
            {
                _nextReadyOrderedMessages.Remove(channelID);
            }
            _nextReadyOrderedMessages.Add(channelID, preId);
        }

        private Int32 GetNextReadyOrderedMessage(Int32 channelID)
        {
            if (_nextReadyOrderedMessages.ContainsKey(channelID))
            {
                return _nextReadyOrderedMessages[channelID];
            }
            return Int32.MinValue;
        }
    }
}
