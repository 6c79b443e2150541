using System;

namespace Halfling.Network
{
	/// <summary>
	/// A source and sink of messages: a single channel or a group of them.
	/// </summary>
	public interface IChannel
	{
		/// <summary>Occurs when a message is received.</summary>
		event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>Occurs when a message has been removed from the received messages queue.</summary>
		event EventHandler<EventArgs> MessageDequeued;

		/// <summary>Gets the number of messages queued for reading.</summary>
		int QueuedMessageCount { get; }

		/// <summary>Sends a message.</summary>
		void SendMessage( byte[] message );

		/// <summary>Sends a region of an array as a message.</summary>
		void SendMessage( byte[] message, int startIndex, int length );

		/// <summary>Removes and returns the oldest queued message.</summary>
		byte[] DequeueMessage();
	}
}
