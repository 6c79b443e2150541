using System;
using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>
	/// A Client who's connection is a simple reference from one implementation of the <see cref="Messenger"/> class to another.
	/// </summary>
	public sealed class LocalClient : Client, IChannelManager<LocalChannel>, IDictionary<int, LocalChannel>, IEnumerable<LocalChannel>
	{
		#region Fields
		/// <summary>
		/// Links two clients one-to-one. The three-argument constructor sets both sides, and the
		/// two-argument one leaves this null until another client targets this one. TargetClient
		/// and SendMessages need the link.
		/// </summary>
		private LocalClient _target;
		private readonly Dictionary<int, LocalChannel> _channels = new Dictionary<int, LocalChannel>();
		/// <summary>
		/// EnqueueMessage fills the outgoing queue, and SendMessages moves its contents into the
		/// target's incoming queue, which ReceiveMessages drains. Delivery needs both calls.
		/// </summary>
		private readonly Queue<QueuedLocalMessage> _queuedOutgoingMessages = new Queue<QueuedLocalMessage>();
		private readonly Queue<QueuedLocalMessage> _queuedIncomingMessages = new Queue<QueuedLocalMessage>();
		#endregion

		#region Properties
		/// <summary>
		/// Gets the number of channels.
		/// </summary>
		/// <value>The number of channels.</value>
		public override int ChannelCount { get { return _channels.Count; } }

		/// <summary>
		/// Gets the opened <see cref="LocalChannel"/> with the specified ID.
		/// </summary>
		/// <param name="id">The channel index.</param>
		/// <returns>The <see cref="LocalChannel"/> with the specified ID.</returns>
		public new LocalChannel this[int id]
		{
			get
			{
				// We don't need to check if id is greater than -1 because IsChannelOpen takes care of that for us.
				if (!IsChannelOpen(id))
					throw new InvalidOperationException("Specified channel '" + id + "' is not open.");
				// IsChannelOpen also requires a connection, so a channel still held in _channels
				// throws here once the client is disconnected.
				return _channels[id];
			}
		}
		/// <summary>
		/// Gets the messenger on the other side of the connection.
		/// </summary>
		public Messenger TargetClient { get { return _target.Messenger; } }
		/// <summary>
		/// Gets whether or not the local client is connected to the remote client.
		/// </summary>
		public override bool IsConnected { get { return Messenger.IsClientConnected(UniqueID); } }

		/// <summary>
		/// Gets the latency of the connection.
		/// </summary>
		public override Timing.Time Latency { get { return Timing.Time.Zero; } }
		/// <summary>
		/// Gets the packet loss of the connection.
		/// </summary>
		public override double PacketLoss { get { return 0; } }

		int IChannelManager<LocalChannel>.Count { get { return ChannelCount; } }
		int ICollection<KeyValuePair<int, LocalChannel>>.Count { get { return ChannelCount; } }

		bool ICollection<KeyValuePair<int, LocalChannel>>.IsReadOnly { get { return false; } }

		ICollection<int> IDictionary<int, LocalChannel>.Keys { get { return _channels.Keys; } }
		ICollection<LocalChannel> IDictionary<int, LocalChannel>.Values { get { return _channels.Values; } }

		LocalChannel IDictionary<int, LocalChannel>.this[int key] { get { return this[key]; } set { throw new NotSupportedException(); } }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="LocalClient"/> class.
		/// </summary>
		/// <param name="id">The local unique ID of the client.</param>
		/// <param name="messenger">The owner of this instance.</param>
		internal LocalClient(int id, Messenger messenger) : base(id, messenger)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="LocalClient"/> class.
		/// </summary>
		/// <param name="id">The local unique ID of the client.</param>
		/// <param name="messenger">The owner of this instance.</param>
		/// <param name="target">The client to receive outgoing messages.</param>
		internal LocalClient(int id, Messenger messenger, LocalClient target) : base(id, messenger)
		{
			// A target that is already paired throws, and neither client is changed.
			if (target._target == null)
			{
				target._target = this;
				_target = target;
			}
			else
				throw new Exception("Internal error: the specified target already has a target.");
		}
		#endregion

		#region Methods
		/// <summary>
		/// Disconnects the remote client.
		/// </summary>
		public override void Disconnect()
		{
			Messenger.DisconnectClient(UniqueID);
		}

		/// <summary>
		/// Opens a <see cref="LocalChannel"/>.
		/// </summary>
		/// <param name="id">The local unique ID of the channel.</param>
		/// <param name="mode">The <see cref="TransmitMode"/> used to transmit messages.</param>
		/// <param name="priority">The priority of the channel.</param>
		/// <returns>The newly opened channel.</returns>
		/// <exception cref="System.InvalidOperationException">The client is not connected or the channel with the specified ID is already opened.</exception>
		public LocalChannel OpenChannel(int id, TransmitMode mode, int priority)
		{
			// The already-open check comes first, but IsChannelOpen is false while disconnected,
			// so a disconnected client always gets the "unconnected" error.
			if (IsChannelOpen(id))
				throw new InvalidOperationException("Cannot open channel '" + id + "' because that channel is already open.");
			if (!IsConnected)
				throw new InvalidOperationException("Cannot open a channel to an unconnected client.");

			var channel = new LocalChannel(id, this, mode, priority);
			_channels.Add(id, channel);
			return channel;
		}
		/// <summary>
		/// Opens a <see cref="LocalChannel"/>.
		/// </summary>
		/// <param name="mode">The <see cref="TransmitMode"/> used to transmit messages.</param>
		/// <param name="priority">The priority of the channel.</param>
		/// <returns>The newly opened channel.</returns>
		/// <exception cref="System.InvalidOperationException">The client is not connected.</exception>
		public LocalChannel OpenChannel(TransmitMode mode, int priority)
		{
			return OpenChannel(GetAvailableID(), mode, priority);
		}
		/// <summary>
		/// Closes a channel with the given ID.
		/// </summary>
		/// <param name="id">The local unique ID of the channel.</param>
		/// <exception cref="System.InvalidOperationException">The channel is not open.</exception>
		public override void CloseChannel(int id)
		{
			if (!IsChannelOpen(id))
				throw new InvalidOperationException("Cannot close channel '" + id + "' because it is not open.");
			// Only the entry is removed. Messages still queued for this ID are later discarded by
			// ReceiveMessages.
			_channels.Remove(id);
		}
		/// <summary>
		/// Determines whether the specified channel is open.
		/// </summary>
		/// <param name="id">The local unique ID of the channel.</param>
		/// <returns><c>true</c> if the specified channel is open; otherwise, <c>false</c>.</returns>
		public override bool IsChannelOpen(int id)
		{
			// An ID counts as open only while the messenger reports this client connected.
			return _channels.ContainsKey(id) && IsConnected;
		}

		/// <summary>
		/// Returns an enumerator that iterates through all opened channels.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<LocalChannel> GetEnumerator()
		{
			// Enumeration and ChannelCount read _channels directly and, unlike IsChannelOpen,
			// ignore the connection state. Closing a channel during enumeration invalidates the
			// enumerator.
			return _channels.Values.GetEnumerator();
		}

		LocalChannel IChannelManager<LocalChannel>.Open(int id, TransmitMode mode, int priority)
		{
			return OpenChannel(id, mode, priority);
		}
		LocalChannel IChannelManager<LocalChannel>.Open(TransmitMode mode, int priority)
		{
			return OpenChannel(mode, priority);
		}
		void IChannelManager<LocalChannel>.Close(int id)
		{
			CloseChannel(id);
		}
		void IChannelManager<LocalChannel>.CloseAll()
		{
			CloseAllChannels();
		}
		bool IChannelManager<LocalChannel>.IsOpen(int id)
		{
			return IsChannelOpen(id);
		}

		void IDictionary<int, LocalChannel>.Add(int key, LocalChannel value)
		{
			// Channels are created only through OpenChannel, so adding an outside instance, like
			// setting through the indexer, is not supported.
			throw new NotSupportedException();
		}
		bool IDictionary<int, LocalChannel>.ContainsKey(int key)
		{
			return IsChannelOpen(key);
		}
		bool IDictionary<int, LocalChannel>.Remove(int key)
		{
			// Returns false instead of throwing for an ID that is not open.
			if (IsChannelOpen(key))
			{
				CloseChannel(key);
				return true;
			}
			return false;
		}
		bool IDictionary<int, LocalChannel>.TryGetValue(int key, out LocalChannel value)
		{
			if (IsChannelOpen(key))
			{
				value = this[key];
				return true;
			}
			value = null;
			return false;
		}

		void ICollection<KeyValuePair<int, LocalChannel>>.Add(KeyValuePair<int, LocalChannel> item)
		{
			throw new NotSupportedException();
		}
		void ICollection<KeyValuePair<int, LocalChannel>>.Clear()
		{
			CloseAllChannels();
		}
		bool ICollection<KeyValuePair<int, LocalChannel>>.Contains(KeyValuePair<int, LocalChannel> item)
		{
			return IsChannelOpen(item.Key) && this[item.Key] == item.Value;
		}
		void ICollection<KeyValuePair<int, LocalChannel>>.CopyTo(KeyValuePair<int, LocalChannel>[] array, int arrayIndex)
		{
			// This will throw a exception of its own if array is null or arrayIndex is invalid
			var i = arrayIndex;
			// If a later write runs past the end of the array, the items already copied stay in
			// it.
			foreach (var item in this)
				array[i++] = new KeyValuePair<int, LocalChannel>(item.UniqueID, item);
		}
		bool ICollection<KeyValuePair<int, LocalChannel>>.Remove(KeyValuePair<int, LocalChannel> item)
		{
			if (IsChannelOpen(item.Key) && this[item.Key] == item.Value)
			{
				CloseChannel(item.Key);
				return true;
			}
			return false;
		}

		IEnumerator<KeyValuePair<int, LocalChannel>> IEnumerable<KeyValuePair<int, LocalChannel>>.GetEnumerator()
		{
			foreach (var item in this)
				yield return new KeyValuePair<int, LocalChannel>(item.UniqueID, item);
		}

		/// <summary>
		/// Processes messages sent on this instance.
		/// </summary>
		internal void SendMessages()
		{
			// Flush out messages from our queue
			while (_queuedOutgoingMessages.Count > 0)
			{
				// FIFO order is kept. Nothing is processed here; messages are only handed to the
				// target's incoming queue.
				var message = _queuedOutgoingMessages.Dequeue();
				_target._queuedIncomingMessages.Enqueue(message);
			}
		}

		/// <summary>
		/// Processes messages received on this instance.
		/// </summary>
		internal void ReceiveMessages()
		{
			// Handle messages that we have received
			while (_queuedIncomingMessages.Count > 0)
			{
				// Handlers run inside this loop, and anything they send goes to the outgoing
				// queue, so the loop ends once the incoming queue is empty. A message for an ID
				// not open here is discarded.
				var msg = _queuedIncomingMessages.Dequeue();
				// No use processing a message if the channel is not open
				if (IsChannelOpen(msg.Channel))
					this[msg.Channel].ProcessMessage(msg.Data, msg.Mode);
			}
		}

		/// <summary>
		/// Enqueues the message.
		/// </summary>
		/// <param name="channel">The channel that the message was sent on.</param>
		/// <param name="data">The message being enqueued.</param>
		internal void EnqueueMessage(LocalChannel channel, byte[] data)
		{
			// Build a queued message object that we can enqueue
			lock (this)
			{
				// The receiving client looks up a channel with this same ID, so both ends must
				// open matching IDs, and the mode recorded here must equal that channel's mode.
				// Data shares the caller's array.
				var q = new QueuedLocalMessage
				{
					Channel = channel.UniqueID,
					Mode = channel.TransmitMode,
					Data = data
				};
				_queuedOutgoingMessages.Enqueue(q);
			}
		}

		/// <summary>
		/// Opens a netowrk channel.
		/// </summary>
		/// <param name="id">The index of the channel for network identification.</param>
		/// <param name="mode">The transmit mode of the channel.</param>
		/// <param name="priority">The channel's priority.</param>
		/// <returns>The opened channel.</returns>
		/// <exception cref="System.InvalidOperationException">There is already a channel with the specified index -or- the client is disconnected.</exception>
		protected override ClientChannel OpenClientChannel(int id, TransmitMode mode, int priority)
		{
			return OpenChannel(id, mode, priority);
		}
		/// <summary>
		/// Gets a channel opened by the client.
		/// </summary>
		/// <param name="id">The index of the channel for network identification.</param>
		/// <returns>The channel if it is opened.</returns>
		protected override ClientChannel GetClientChannelByID(int id)
		{
			return this[id];
		}
		/// <summary>
		/// Returns an enumerator that iterates through all opened channels.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through all opened channels.
		/// </returns>
		protected override IEnumerator<ClientChannel> GetClientChannelEnumerator()
		{
			foreach (var item in this)
				yield return item;
		}
		#endregion

		/// <summary>
		/// Represents data for a queued message for the LocalClient class.
		/// </summary>
		private struct QueuedLocalMessage
		{
			/// <summary>
			/// The unique ID of the channel on the remote client.
			/// </summary>
			public int Channel;
			/// <summary>
			/// The transmission mode used for the message.
			/// </summary>
			public TransmitMode Mode;
			/// <summary>
			/// The message data.
			/// </summary>
			public byte[] Data;
		}
	}
}
