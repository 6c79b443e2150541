/*
 * Per-client bookkeeping for the UDP layer. ClientInfo gathers one client's send counters,
 * received-packet flags, unconfirmed packets, queued outgoing messages and fragment buffers in
 * public mutable fields, and the small classes after it are the record types kept in those
 * collections. Nothing here guards against concurrent access, so callers must coordinate it
 * themselves.
 */
using Halfling.Collections;
using Halfling.Timing;
using System.Collections.Generic;

namespace Halfling.Network.Udp
{
    class ClientInfo
    {
        /// <summary>
        /// Starts at the lowest int value rather than zero.
        /// </summary>
        public int NextPacketSendID = int.MinValue;
        public int SendTracker;
        public bool DontSend = false;
        /// <summary>
        /// One flag per received packet, in a BoolTable.
        /// </summary>
        public BoolTable ReceivedPackets = new BoolTable();
        /// <summary>
        /// Unconfirmed packets, keyed by a long rather than by the int packet IDs used elsewhere in
        /// this class.
        /// </summary>
        public Dictionary<long, PendingConfirmation> PendingConfirmations = new Dictionary<long, PendingConfirmation>();
        public List<QueuedMessage> QueuedMessages = new List<QueuedMessage>();
        public List<FragmentHeader> FragmentHeaders = new List<FragmentHeader>();
        public Dictionary<int, MessageFragment> MessageFragments = new Dictionary<int, MessageFragment>();
        /// <summary>
        /// These two queues hold only Time values, not the packets themselves.
        /// </summary>
        public Queue<Time> SentPackets = new Queue<Time>();
        public Queue<Time> LostPackets = new Queue<Time>();
        /// <summary>
        /// Defaults to 10000 until something else sets it.
        /// </summary>
        public int SendRate = 10000;
    }

    class QueuedMessage
    {
        public byte[] Data { get; private set; }
        public PacketType PacketType { get; private set; }
        /// <summary>
        /// Priority can be changed after queuing, while Data and PacketType cannot.
        /// </summary>
        public int Priority { get; set; }

        public QueuedMessage(byte[] data, PacketType packetType, int priority)
        {
            Data = data;
            PacketType = packetType;
            Priority = priority;
        }
    }

    class PendingConfirmation
    {
        public Time TimeFirstSent { get; private set; }
        public Time TimeLastSent { get; set; }
        public Time NextSendTime { get; set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// TimeLastSent starts equal to TimeFirstSent. Only TimeLastSent and NextSendTime can
        /// change afterwards.
        /// </summary>
        public PendingConfirmation(Time timeFirstSent, Time nextSendTime, byte[] data)
        {
            TimeFirstSent = timeFirstSent;
            TimeLastSent = timeFirstSent;
            NextSendTime = nextSendTime;
            Data = data;
        }
    }

    class FragmentHeader
    {
        /// <summary>
        /// IDLow and IDHigh are fixed at construction, while UpdateTime can be refreshed.
        /// </summary>
        public int IDLow { get; private set; }
        public int IDHigh { get; private set; }
        public Time UpdateTime { get; set; }

        public FragmentHeader(int idLow, int idHigh, Time updateTime)
        {
            IDLow = idLow;
            IDHigh = idHigh;
            UpdateTime = updateTime;
        }
    }

    class MessageFragment
    {
        public byte[] Data { get; private set; }
        public Time UpdateTime { get; set; }

        public MessageFragment(byte[] data, Time updateTime)
        {
            Data = data;
            UpdateTime = updateTime;
        }
    }
}
