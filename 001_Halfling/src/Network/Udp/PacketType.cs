namespace Halfling.Network.Udp
{
    /// <summary>
    /// How a datagram is delivered.
    /// </summary>
    enum PacketType : byte
    {
        /// <summary>Sent once.</summary>
        Untracked,
        /// <summary>Sent once and acknowledged, for the loss statistics.</summary>
        Tracked,
        /// <summary>Resent until acknowledged; duplicates are dropped.</summary>
        Garaunteed
    }
}
