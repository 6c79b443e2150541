/*
 * Pairs the raw bytes of a connection request with the endpoint they target. Both are fixed after
 * construction.
 */
using System.Net;

namespace Halfling.Network.Udp
{
    class ConnectionRequest
    {
        public byte[] Data { get; private set; }
        public IPEndPoint TargetEP { get; private set; }

        public ConnectionRequest(byte[] data, IPEndPoint targetEP)
        {
            Data = data;
            TargetEP = targetEP;
        }
    }
}
