/*
 * Keeps a packet's bytes with its first and latest send times. TimeLastSent starts equal to
 * TimeFirstSent and is the only value that can change.
 */
using Halfling.Timing;

namespace Halfling.Network.Udp
{
    class ResendInfo
    {
        public Time TimeFirstSent { get; private set; }
        public Time TimeLastSent { get; set; }
        public byte[] Data { get; private set; }

        public ResendInfo(Time timeFirstSent, byte[] data)
        {
            TimeFirstSent = timeFirstSent;
            TimeLastSent = timeFirstSent;
            Data = data;
        }
    }
}
