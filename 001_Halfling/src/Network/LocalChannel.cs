using System;
using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>
	/// A channel used for local communication.
	/// </summary>
	public sealed class LocalChannel : ClientChannel
	{
		/// <summary>
		/// Gets the number of queued messages.
		/// </summary>
		public override int QueuedMessageCount { get { return _messages.Count; } }
		/// <summary>
		/// Gets the transmit mode for the channel.
		/// </summary>
		public override TransmitMode TransmitMode { get { return _mode; } }
		/// <summary>
		/// Gets the channel's priority.
		/// </summary>
		/// <remarks>This is unused by this implementation of client.</remarks>
		public override int Priority { get; set; }
		/// <summary>
		/// Gets the client that owns the channel.
		/// </summary>
		public LocalClient Client { get; private set; }

		private readonly TransmitMode _mode;
		private readonly Queue<byte[]> _messages = new Queue<byte[]>();

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalChannel"/> class.
		/// </summary>
		/// <param name="id">The local unique id of the channel.</param>
		/// <param name="client">The client that owns the channel.</param>
		/// <param name="mode">The transmit mode.</param>
		/// <param name="priority">The priority.</param>
		internal LocalChannel(int id, LocalClient client, TransmitMode mode, int priority) : base(id, client)
		{
			// This Client hides ClientChannel.Client with the LocalClient type. The base
			// constructor has already set the base property to the same instance.
			Client = client;
			_mode = mode;
			Priority = priority;
		}

		/// <summary>
		/// Closes the channel.
		/// </summary>
		public override void Close()
		{
			Client.CloseChannel(UniqueID);
		}

		/// <summary>
		/// Sends the specified message to the target.
		/// </summary>
		/// <param name="message">The message.</param>
		public override void SendMessage(byte[] message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			// Sending only queues the array reference on the owning client. Nothing arrives until
			// that client's SendMessages and the target's ReceiveMessages have run, so changing
			// the array before then changes what is delivered.
			if (!IsOpen)
				throw new InvalidOperationException("Cannot send messages from an unopened channel.");

			// Queue the message on the owning client
			Client.EnqueueMessage(this, message);
		}

		/// <summary>
		/// Removes and returns the oldest message in the queue, if there is one.
		/// </summary>
		/// <returns>The message that was removed.</returns>
		/// <exception cref="System.InvalidOperationException">There are no messages queued.</exception>
		public override byte[] DequeueMessage()
		{
			if (_messages.Count == 0)
				throw new InvalidOperationException("There are no queued messages to receive.");

			var data = _messages.Dequeue();

			// This is raised after removal, so QueuedMessageCount already excludes the message.
			InvokeMessageDequeued();

			return data;
		}

		/// <summary>
		/// Takes the specified data and processes it on the local end of the client.
		/// </summary>
		/// <param name="data">The message being processed.</param>
		/// <param name="mode">The channel's source transmit mode.</param>
		internal void ProcessMessage(byte[] data, TransmitMode mode)
		{
			// Partially simulate channel mode
			if (mode == _mode)
			{
				// Queue the message only if it is not handled locally
				var enqueue = true;
				// A message sent with a transmit mode other than this channel's is dropped without
				// notice. A handler may clear enqueue to consume the data; otherwise it stays
				// queued until DequeueMessage.
				InvokeMessageReceived(data, ref enqueue);
				if (enqueue)
					_messages.Enqueue(data);
			}
		}
	}
}
