namespace Halfling.Network
{
	/// <summary>
	/// Specifies how the messages of a channel are delivered.
	/// </summary>
	/// <remarks>Both ends of a channel must open it with the same mode; a message sent in another mode is dropped.</remarks>
	public enum TransmitMode
	{
		/// <summary>Sent once; may be lost, duplicated or reordered.</summary>
		Untracked,
		/// <summary>Sent once and acknowledged, so losses count in the packet loss; not resent.</summary>
		Tracked,
		/// <summary>Sent once with a sequence number; a message older than one already received is dropped.</summary>
		Latest,
		/// <summary>Resent until acknowledged; may arrive out of order.</summary>
		Garaunteed,
		/// <summary>Resent until acknowledged and delivered in the order sent.</summary>
		Ordered
	}
}
