/*
 * Holds the bytes of a connection response and the integer ID of its target, both read-only after
 * construction.
 */
namespace Halfling.Network.Udp
{
    class ConnectionResponse
    {
        public byte[] Data { get; private set; }
        public int TargetID { get; private set; }

        public ConnectionResponse(byte[] data, int targetID)
        {
            Data = data;
            TargetID = targetID;
        }
    }
}
