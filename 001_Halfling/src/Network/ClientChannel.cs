using System;

namespace Halfling.Network
{
	/// <summary>
	/// The <see cref="Channel"/> subclass that represents all channels inside of a <see cref="Client"/>.
	/// </summary>
	public abstract class ClientChannel : Channel
	{
		/// <summary>
		/// Gets the local unique ID of this channel.
		/// </summary>
		public int UniqueID { get; private set; }
		/// <summary>
		/// Gets whether or not this channel is open.
		/// </summary>
		public sealed override bool IsOpen { get { return Client.IsChannelOpen(UniqueID) && Client[UniqueID] == this; } }
		/// <summary>
		/// Gets the client that owns this channel.
		/// </summary>
		public Client Client { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientChannel"/> class.
		/// </summary>
		/// <param name="id">The local unique ID of the channel.</param>
		/// <param name="client">The owner of the channel.</param>
		protected ClientChannel(int id, Client client) : base(client.Messenger)
		{
			// IsOpen also requires the client's entry for UniqueID to be this very instance, so a
			// closed channel whose ID was reused by a newer channel still reports closed.
			UniqueID = id;
			Client = client;
		}

		/// <summary>
		/// Closes this channel.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">The channel is already closed.</exception>
		public override void Close()
		{
			// The client throws if the ID is not open, so closing twice throws.
			Client.CloseChannel(UniqueID);
		}

		/// <summary>
		/// Invokes the <see cref="MessageReceived"/> event using the correct sender and the NetworkClient's UniqueID.
		/// </summary>
		/// <param name="message">The message received by the channel.</param>
		/// <param name="enqueue">Set to false to prevent the <paramref name="message"/> from being added to the message received queue for the channel.</param>
		protected void InvokeMessageReceived(byte[] message, ref bool enqueue)
		{
			// Handlers receive the owning client's UniqueID as SourceID, not the channel's ID.
			InvokeMessageReceived(message, Client.UniqueID, ref enqueue);
		}
	}
}
