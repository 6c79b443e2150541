/*
 * Holds outgoing bytes together with a send priority; neither can change after construction.
 */
namespace Halfling.Network.Udp
{
    class ReturnMessage
    {
        public byte[] Data { get; private set; }
        public int Priority { get; private set; }

        public ReturnMessage(byte[] data, int priority)
        {
            Data = data;
            Priority = priority;
        }
    }
}
