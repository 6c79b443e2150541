using System;

namespace Halfling.Network
{
	/// <summary>Represents a network channel.</summary>
	/// <remarks>Channels are single-direction network abstractions that send and retrieve raw byte data.</remarks>
	public abstract class Channel : IChannel, IDisposable
	{
		/// <summary>Occurs when a message is received.</summary>
		/// <remarks>
		/// <para>Can enqueue set to "false" to avoid placing the message in the received message queue. If this is done, no MessageDequeued events will be raised.</para>
		/// <para>Use the <see cref="IsOpen"/> property to see if the channel is closed during this event.</para>
		/// </remarks>
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>Occurs when a message has been removed from the received messages queue.</summary>
		public event EventHandler<EventArgs> MessageDequeued;

		/// <summary>Initializes an instance of the Channel class.</summary>
		/// <param name="mes">The Messenger instance that owns the Channel.</param>
		protected Channel( Messenger mes )
		{
			Messenger = mes;
		}

		/// <summary>Gets the Messenger instance that owns this Channel.</summary>
		public Messenger Messenger { get; private set; }

		/// <summary>Gets the number of messages queued in the message buffer.</summary>
		public abstract int QueuedMessageCount { get; }

		/// <summary>Gets a value indicating whether this is channel is still open, and available.</summary>
		public abstract bool IsOpen { get; }

		/// <summary>Gets the TransmitMode used by this channel.</summary>
		public abstract TransmitMode TransmitMode { get; }

		/// <summary>Gets or sets the priority of the channel.</summary>
		public abstract int Priority { get; set; }

		/// <summary>Closes the Channel.</summary>
		public abstract void Close();

		/// <summary>Sends a message over the channel and allows the remote client to receive it.</summary>
		/// <param name="message">The data to send.</param>
		public abstract void SendMessage( Byte[] message );

		/// <summary>Gets the next message in the queue and removes it.</summary>
		/// <returns>The next message in the queue.</returns>
		public abstract Byte[] DequeueMessage();

		/// <summary>Sends a message over the channel and allows the remote client to receive it.</summary>
		/// <param name="message">An array which contains a region to send.</param>
		/// <param name="startIndex">The index of the start of the data region to send.</param>
		/// <param name="length">The length of the data region to send.</param>
		public void SendMessage( Byte[] message, int startIndex, int length )
		{
			// Only null is checked here. Array.Copy raises its own exceptions for a bad startIndex
			// or length.
			if( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			// Copies just the region. For example, startIndex 2 and length 3 send bytes 2, 3 and 4
			// as a new 3-byte message.
			Byte[] messageToSend = new Byte[length];
			Array.Copy( message, startIndex, messageToSend, 0, length );

			SendMessage( messageToSend );
		}

		void IDisposable.Dispose()
		{
			// Disposing closes the channel.
			Close();
		}

		/// <summary>Invokes the MessageReceived event.</summary>
		/// <param name="message">The received message.</param>
		/// <param name="senderID">The ID of the sending application.</param>
		/// <param name="enqueue">Specified whether to queue the message for receiving.</param>
		protected void InvokeMessageReceived( Byte[] message, int senderID, ref bool enqueue )
		{
			if( MessageReceived != null )
			{
				// Handlers share one args object, so the last handler to set Enqueue decides. That
				// value is written back through the ref parameter.
				var args = new MessageReceivedEventArgs( message, senderID, enqueue );
				MessageReceived.Invoke( this, args );
				// When there are no subscribers, enqueue is left as the caller passed it.
				enqueue = args.Enqueue;
			}
		}

		/// <summary>Invokes the MessageDequeued event.</summary>
		protected virtual void InvokeMessageDequeued()
		{
			if( MessageDequeued != null )
			{
				MessageDequeued.Invoke( this, EventArgs.Empty );
			}
		}
	}
}
