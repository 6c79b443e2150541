using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;

namespace Halfling.Network {
	/// <summary>
	/// An open Channel of communication between a group of clients.
	/// </summary>
	/// <remarks>
	/// The client that opens a MulticastChannel may not communicate via it unless it also registers itself manually.
	/// </remarks>
	public sealed class MulticastChannel : Channel, IEnumerable<ClientChannel>, IDisposable {
		#region Fields
		/// <summary>
		/// The hub holds the registered client channels and the received-message queue. The channel
		/// forwards both to callers.
		/// </summary>
		readonly ChannelHub _hub;
		readonly TransmitMode _mode;
		#endregion

		#region Events
		public event EventHandler<MulticastMessageReceivedEventArgs> MessageReceived;
		#endregion

		#region Properties
		/// <summary>
		/// Returns a channel of communication for the corresponding client.
		/// </summary>
		public ClientChannel this[int clientID] {
			get {
				// Linear search over the registered channels, so each lookup costs O(n).
				foreach(ClientChannel channel in this) {
					if(channel.Client.UniqueID == clientID) {
						return channel;
					}
				}
				throw new KeyNotFoundException("Client channel '" + clientID + "' is not open.");
			}
		}
		/// <summary>
		/// Returns the number of queued messages to be received.
		/// </summary>
		public override int QueuedMessageCount {
			get {
				return _hub.QueuedMessageCount;
			}
		}
		public int UniqueID { get; private set; }
		/// <summary>
		/// Gets whether the channel is open.
		/// </summary>
		public override bool IsOpen {
			get {
				// Open state is owned by the Multicaster, keyed by this ID, not kept here. After
				// Close, this goes false for this instance.
				return Multicaster.IsChannelOpen(UniqueID);
			}
		}
		public override TransmitMode TransmitMode {
			get {
				return _mode;
			}
		}
		public override int Priority { get; set; }
		/// <summary>
		/// Gets the Multicaster
		/// </summary>
		public Multicaster Multicaster { get; private set; }
		/// <summary>
		/// Gets/sets whether the channel should enqueue received messages to be read.
		/// </summary>
		public bool ForwardMessages {
			get {
				return _hub.ForwardMessages;
			}
			set {
				_hub.ForwardMessages = value;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of MulticastChannel.
		/// </summary>
		internal MulticastChannel(Multicaster mul, int id, TransmitMode mode, int priority)
			: base(mul.Messenger) {
			this.Multicaster = mul;
			this.UniqueID = id;
			_mode = mode;
			Priority = priority;
			// Forwarding starts disabled, so received messages are not queued for DequeueMessage
			// until ForwardMessages is set.
			_hub = new ChannelHub { ForwardMessages = false };
			_hub.MessageReceived += OnMessageReceived;
			_hub.MessageDequeued += OnMessageDequeued;
		}
		#endregion

		#region Methods
		void IDisposable.Dispose() {
			Close();
		}
		/// <summary>
		/// Closes the channel from receiving any messages.
		/// </summary>
		public override void Close() {
			Multicaster.CloseChannel(UniqueID);
		}
		/// <summary>
		/// Sends the specified message to all clients connected to the channel.
		/// </summary>
		/// <param name="message"></param>
		public override void SendMessage(byte[] message) {
			if(message == null)
				throw new ArgumentNullException("message");
			if(!IsOpen)
				throw new InvalidOperationException("Cannot send messages from an unopened channel.");
			_hub.SendMessage(message);
		}
		/// <summary>
		/// Returns an enumerator that iterates through all registered clients.
		/// </summary>
		public IEnumerator<ClientChannel> GetEnumerator() {
			foreach(ClientChannel channel in _hub) {
				yield return channel;
			}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		public ReceivedMulticastMessage DequeueMulticastMessage() {
			if(_hub.QueuedMessageCount == 0) {
				throw new InvalidOperationException("There are no queued messages to receive.");
			}
			ReceivedGroupMessage msg = _hub.DequeueMessage();
			// The hub holds only ClientChannel sources, so the cast recovers the sending Client.
			return new ReceivedMulticastMessage(((ClientChannel)msg.SourceChannel).Client, msg.Data);
		}
		public override byte[] DequeueMessage() {
			return DequeueMulticastMessage().Data;
		}
		internal void AddChannel(ClientChannel channel) {
			_hub.Add(channel);
		}
		internal void RemoveChannel(ClientChannel channel) {
			_hub.Remove(channel);
		}
		void OnMessageReceived(object sender, GroupMessageReceivedEventArgs e) {
			// The enqueue decision goes through the base Channel handler and then MessageReceived.
			// Either one may veto it, and the final value is written back to the hub.
			bool enq = e.Enqueue;
			InvokeMessageReceived(e.Data, ((ClientChannel)e.SourceChannel).Client, ref enq);
			e.Enqueue = enq;
		}
		void OnMessageDequeued(object sender, EventArgs e) {
			InvokeMessageDequeued();
		}
		protected void InvokeMessageReceived(byte[] message, Client sourceClient, ref bool enqueue) {
			InvokeMessageReceived(message, sourceClient.UniqueID, ref enqueue);
			if(MessageReceived != null) {
				MulticastMessageReceivedEventArgs pars = new MulticastMessageReceivedEventArgs(message, sourceClient, enqueue);
				MessageReceived(this, pars);
				// The result from the base handler is passed in as the initial Enqueue, and this
				// handler's answer overrides it.
				enqueue = pars.Enqueue;
			}
		}
		#endregion
	}

	public class ReceivedMulticastMessage {
		public ReceivedMulticastMessage(Client sourceClient, byte[] data) {
			SourceClient = sourceClient;
			Data = data;
		}
		public Client SourceClient { get; private set; }
		public byte[] Data { get; private set; }
	}
}
