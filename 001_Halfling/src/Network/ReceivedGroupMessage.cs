namespace Halfling.Network
{
	/// <summary>
	/// Represents a message received for a specific channel via a <see cref="ChannelGroup"/>.
	/// </summary>
	public class ReceivedGroupMessage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ReceivedGroupMessage"/> class.
		/// </summary>
		/// <param name="sourceChannel">The channel from which the message was received.</param>
		/// <param name="data">The received data.</param>
		public ReceivedGroupMessage( IChannel sourceChannel, byte[] data )
		{
			// Pairs the data with its source channel so a caller of the group can still tell where
			// it came from.
			SourceChannel = sourceChannel;
			Data = data;
		}

		/// <summary>
		/// Gets the channel from which the message was received.
		/// </summary>
		public IChannel SourceChannel { get; private set; }
		
		/// <summary>
		/// Gets the received data.
		/// </summary>
		public byte[] Data { get; private set; }
	}
}
