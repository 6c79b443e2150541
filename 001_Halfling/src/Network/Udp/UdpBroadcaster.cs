/*
 * Owns the UDP broadcast channels, keyed by ID, and frames their traffic. Sending writes a
 * message-type byte, the messenger's application ID and the channel ID ahead of the user bytes,
 * then queues the result as an untracked packet to the broadcast address on the given port.
 * Receiving expects data that starts with the application ID and a channel ID. Data from another
 * application, or for a channel not open here, is dropped without error; otherwise the remaining
 * bytes go to that channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Halfling.Network.Udp
{
    class UdpBroadcaster : Broadcaster
    {
        readonly UdpNetworkMessenger _mes;
        readonly Dictionary<int, UdpBroadcastChannel> _channels = new Dictionary<int, UdpBroadcastChannel>();

        internal UdpBroadcaster(UdpNetworkMessenger nm)
            : base(nm)
        {
            _mes = nm;
        }

        public override BroadcastChannel this[int id]
        {
            // An ID that is not open throws KeyNotFoundException from the dictionary.
            get { return _channels[id]; }
        }

        public override int ChannelCount
        {
            get { return _channels.Count; }
        }

        /// <summary>
        /// Opening an ID twice throws InvalidOperationException rather than replacing the existing
        /// channel.
        /// </summary>
        public override BroadcastChannel OpenChannel(int id, int port, int priority)
        {
            if (IsChannelOpen(id))
            {
                throw new InvalidOperationException("Broadcast channel '" + id + "' is already open.");
            }
            var channel = new UdpBroadcastChannel(id, this, port, priority);
            _channels.Add(id, channel);
            return channel;
        }

        public override void CloseChannel(int id)
        {
            if (!IsChannelOpen(id))
            {
                throw new InvalidOperationException("Broadcast channel '" + id + "' is either not open or already closed.");
            }
            _channels.Remove(id);
        }

        public override bool IsChannelOpen(int id)
        {
            return _channels.ContainsKey(id);
        }

        /// <summary>
        /// Yields straight from the live dictionary, so opening or closing channels during
        /// enumeration makes Dictionary throw InvalidOperationException.
        /// </summary>
        public override IEnumerator<BroadcastChannel> GetEnumerator()
        {
            foreach (var c in _channels.Values)
            {
                yield return c;
            }
        }

        internal void EnqueueBroadcastMessage(int channelID, byte[] message, int port, int priority)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.Write((byte)MessageType.UserMessageBroadcast);
            bw.Write(_mes.ApplicationID);
            bw.Write(channelID);
            // BinaryWriter.Write(byte[]) writes the bytes with no length prefix, so the receiving
            // side treats everything after the header as the payload.
            bw.Write(message);

            _mes.EnqueueMessage(PacketType.Untracked, ms.ToArray(),
                new IPEndPoint(IPAddress.Broadcast, port), priority);
        }

        internal void HandleBroadcastMessage(ReceivedBroadcastMessage rbm)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(rbm.Data));
            int appID = br.ReadInt32();
            if (appID == _mes.ApplicationID)
            {
                int channelID = br.ReadInt32();
                // Messages for channels that are not open are discarded silently.
                if (IsChannelOpen(channelID))
                {
                    // Payload is whatever follows the two Int32 reads. For example, 12 bytes of
                    // Data leave Position at 8, so 4 bytes are passed on.
                    var erbm = new ReceivedBroadcastMessage(rbm.SourceEP, rbm.SourceID,
                        br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position)));
                    _channels[channelID].ProcessMessage(erbm);
                }
            }
        }
    }
}
