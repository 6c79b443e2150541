/*
 * Read-only records of incoming data. ReceivedMessage keeps the bytes and the sender's ID, and
 * ReceivedMessageEx adds a Time.
 */
using Halfling.Timing;

namespace Halfling.Network.Udp
{
    class ReceivedMessage
    {
        public byte[] Data { get; private set; }
        public int SourceID { get; private set; }

        public ReceivedMessage(byte[] data, int sourceID)
        {
            Data = data;
            SourceID = sourceID;
        }
    }

    class ReceivedMessageEx : ReceivedMessage
    {
        public Time CreationTime { get; private set; }

        /// <summary>
        /// CreationTime is whatever the caller passes; no clock is read here.
        /// </summary>
        public ReceivedMessageEx(byte[] data, int sourceID, Time creationTime)
            : base(data, sourceID)
        {
            CreationTime = creationTime;
        }
    }
}
