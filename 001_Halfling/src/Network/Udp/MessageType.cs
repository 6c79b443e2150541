namespace Halfling.Network.Udp
{
    /// <summary>
    /// The leading byte of a datagram body, for the messenger's own messages. It shares one value
    /// space with <see cref="PrivateMessageType"/>, so the two never overlap.
    /// </summary>
    enum MessageType : byte
    {
        /// <summary>AppID, channel ID and payload for a broadcast channel.</summary>
        UserMessageBroadcast = 16,
        /// <summary>Request serial and the requester's data.</summary>
        ConnectionRequest,
        /// <summary>Request serial and the acceptor's reply.</summary>
        ConnectionAccept,
        /// <summary>Request serial and the denier's reply.</summary>
        ConnectionDeny,
        /// <summary>The data of a deliberate disconnection.</summary>
        Disconnect,
        /// <summary>The sender's time, to be echoed back.</summary>
        Ping,
        /// <summary>The time from the ping being answered.</summary>
        Pong,
        /// <summary>The packet ID being acknowledged.</summary>
        Ack,
        /// <summary>The first and last packet IDs of the message, then one piece of it.</summary>
        Fragment
    }

    /// <summary>
    /// The leading byte of a datagram body carrying channel data.
    /// </summary>
    enum PrivateMessageType : byte
    {
        UntrackedMessage = 1,
        TrackedMessage,
        LatestMessage,
        GaraunteedMessage,
        OrderedMessage
    }
}
