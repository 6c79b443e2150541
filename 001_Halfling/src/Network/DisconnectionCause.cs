namespace Halfling.Network
{
	/// <summary>
	/// Specifies why a client was disconnected.
	/// </summary>
	public enum DisconnectionCause
	{
		/// <summary>This side disconnected the client.</summary>
		DeliberateLocal,
		/// <summary>The remote side disconnected without data.</summary>
		DeliberateRemote,
		/// <summary>The remote side disconnected with data, found in the event's Data.</summary>
		ReceivedData,
		/// <summary>The remote side stopped answering.</summary>
		ConnectionTimedOut
	}
}
