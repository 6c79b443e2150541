namespace Halfling.Network
{
	/// <summary>
	/// A channel to a client on another machine or process.
	/// </summary>
	public abstract class RemoteChannel : ClientChannel
	{
		/// <summary>Initializes a new instance of the <see cref="RemoteChannel"/> class.</summary>
		/// <param name="id">The ID of the channel.</param>
		/// <param name="client">The client that owns the channel.</param>
		protected RemoteChannel(int id, RemoteClient client) : base(id, client)
		{
			Client = client;
		}

		/// <summary>Gets the client that owns this channel.</summary>
		public new RemoteClient Client { get; private set; }
	}
}
