using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Network
{
	/// <summary>
	/// Represents a collection of channels used for arbitrary aggregation and filtering of messages from multiple sources.
	/// </summary>
	public class ChannelGroup : CollectionBase<IChannel>, IChannel
	{
		/// <summary>Initializes an instance of the ChannelGroup class.</summary>
		/// <remarks>Initializes the ChannelGroup as empty, with no received messages.</remarks>
		public ChannelGroup()
		{		
		}

		/// <summary>
		/// Initializes an instance of the ChannelGroup class.
		/// </summary>
		/// <param name="channels">The collection of channels to include in the group.</param>
		/// <exception cref="ArgumentNullException"><paramref name="channels"/> is <c>null</c>.</exception>
		public ChannelGroup( IEnumerable<IChannel> channels )
		{
			// A null element in the sequence makes Add throw part way through, after the earlier
			// channels are already added.
			if( channels == null )
			{
				throw new ArgumentNullException( "channels" );
			}

			foreach( var channel in channels )
			{
				Add( channel );
			}
		}

		/// <summary>Occurs when a message is received along an included channel.</summary>
		/// <remarks>The handler can set Enqueue to false to keep the message out of the group's queue.</remarks>
		public event EventHandler<GroupMessageReceivedEventArgs> MessageReceived;
		/// <summary>
		/// Handlers attached through the IChannel interface go to a separate event. They run after
		/// the typed MessageReceived handlers.
		/// </summary>
		event EventHandler<MessageReceivedEventArgs> IChannel.MessageReceived
		{
			add { _messageReceivedEvent += value; }
			remove { _messageReceivedEvent -= value; }
		}

		private event EventHandler<MessageReceivedEventArgs> _messageReceivedEvent;

		/// <summary>Occurs when a message has been removed from the received messages queue.</summary>
		public event EventHandler<EventArgs> MessageDequeued;

		/// <summary>Gets the number of messages queued for reading.</summary>
		public int QueuedMessageCount
		{
			get { return _messages.Count; }
		}

		#region Base Implementations

		/// <summary>Gets the number of channels in the <see cref="ChannelGroup"/>.</summary>
		public override int Count
		{
			get { return _channels.Count; }
		}

		#endregion

		readonly List<IChannel> _channels = new List<IChannel>();
		/// <summary>
		/// Holds one entry per queued message: the channel the message arrived on, in arrival
		/// order. The message data itself stays in that channel's own queue.
		/// </summary>
		readonly List<IChannel> _messages = new List<IChannel>();

		#region Base Implementations

		/// <summary>Adds an item to the <see cref="ChannelGroup"/>.</summary>
		/// <param name="channel">The item to add to the <see cref="ChannelGroup"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="channel"/> is <c>null</c>.</exception>
		public override void Add( IChannel channel )
		{
			if( channel == null )
			{
				throw new ArgumentNullException( "channel" );
			}

			// Duplicates are not rejected. A channel added twice is subscribed twice, so each of
			// its messages is queued twice.
			_channels.Add( channel );
			channel.MessageReceived += OnMessageReceived;
			channel.MessageDequeued += OnMessageDequeued;
		}

		/// <summary>Removes the first occurrence of a specific object from the <see cref="ChannelGroup"/>.</summary>
		/// <param name="channel">The item to remove from the <see cref="ChannelGroup"/>.</param>
		/// <returns>True if the item was successfully removed; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="channel"/> is <c>null</c>.</exception>
		public override bool Remove( IChannel channel )
		{
			if( channel == null )
			{
				throw new ArgumentNullException( "channel" );
			}

			// Unsubscribes before removal. Entries already queued in _messages for this channel
			// are dropped once the channel is no longer in the group.
			channel.MessageReceived -= OnMessageReceived;
			channel.MessageDequeued -= OnMessageDequeued;

			bool removed = _channels.Remove( channel );
			if( !_channels.Contains( channel ) )
			{
				_messages.RemoveAll( c => c == channel );
			}
			return removed;
		}

		/// <summary>Removes all items from the <see cref="ChannelGroup"/>.</summary>
		public override void Clear()
		{
			// Remove is called on the first item until the list is empty, so each channel is also
			// unsubscribed.
			while( _channels.Count > 0 )
			{
				Remove( _channels[0] );
			}
		}
		
		#endregion

		/// <summary>Sends a message over the all of the group's channels and allows the remote client to receive it.</summary>
		/// <param name="message">The data to send.</param>
		/// <exception cref="ArgumentNullException"><paramref name="message"/> is <c>null</c>.</exception>
		public void SendMessage( byte[] message )
		{
			if( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			// The same array instance is passed to every channel.
			foreach( var channel in _channels )
			{
				channel.SendMessage( message );
			}
		}

		/// <summary>Sends a message over the all of the group's channels and allows the remote client to receive it.</summary>
		/// <param name="message">An array which contains a region to send.</param>
		/// <param name="startIndex">The index of the start of the data region to send.</param>
		/// <param name="length">The length of the data region to send.</param>
		/// <exception cref="ArgumentNullException"><paramref name="message"/> is <c>null</c>.</exception>
		public void SendMessage( byte[] message, int startIndex, int length )
		{
			if( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			// Copies only the region, then sends it to every channel.
			var messageToSend = new byte[length];
			Array.Copy( message, startIndex, messageToSend, 0, length );

			SendMessage( messageToSend );
		}

		byte[] IChannel.DequeueMessage()
		{
			// The interface form returns only the bytes and drops the source channel.
			return DequeueMessage().Data;
		}

		/// <summary>Gets the next message in the ChannelGroup's shared queue.</summary>
		/// <returns>The next message in the queue.</returns>
		public ReceivedGroupMessage DequeueMessage()
		{
			if( _messages.Count == 0 )
			{
				throw new InvalidOperationException( "There are no queued messages to receive." );
			}

			// Reads from the channel that received the oldest queued message. The entry is removed
			// when that channel raises MessageDequeued, not here.
			var channel = _messages[0];
			// The group's order is valid only if each channel dequeues its messages in the order
			// it received them.
			return new ReceivedGroupMessage( channel, channel.DequeueMessage() );
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection of channels.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public override IEnumerator<IChannel> GetEnumerator()
		{
			return _channels.GetEnumerator();
		}

		/// <summary>
		/// Invoked when a message is received saves messages for retrieval from ChannelGroup.
		/// </summary>
		/// <param name="sender">The channel which received the message.</param>
		/// <param name="e">Information about the received message.</param>
		protected virtual void OnMessageReceived( object sender, MessageReceivedEventArgs e )
		{
			// The group's handlers start from the channel's Enqueue decision. The result is
			// written back, so it also decides whether the source channel keeps the message.
			bool enqueue = e.Enqueue;

			InvokeMessageReceived( e.Data, e.SourceID, sender as IChannel, ref enqueue );

			e.Enqueue = enqueue;
			if( enqueue )
			{
				// The entry is added only when the final Enqueue value is true.
				_messages.Add( sender as IChannel );
			}
		}

		void OnMessageDequeued( object sender, EventArgs e )
		{
			// Removes the first entry for that channel, which matches its oldest queued message.
			_messages.Remove( sender as IChannel );
			InvokeMessageDequeued();
		}

		void InvokeMessageReceived( byte[] message, int sourceID, IChannel sourceChannel, ref bool enqueue )
		{
			if( MessageReceived != null )
			{
				// The typed handlers run first, and their Enqueue result becomes the starting
				// value for the interface handlers.
				var args = new GroupMessageReceivedEventArgs( message, sourceID, sourceChannel, enqueue );
				MessageReceived( this, args );
				enqueue = args.Enqueue;
			}

			if( _messageReceivedEvent != null )
			{
				var args = new MessageReceivedEventArgs( message, sourceID, enqueue );
				_messageReceivedEvent( this, args );
				enqueue = args.Enqueue;
			}
		}

		void InvokeMessageDequeued()
		{
			if( MessageDequeued != null )
			{
				MessageDequeued( this, EventArgs.Empty );
			}
		}
	}
}
