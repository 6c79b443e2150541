/*
 * Connects Messenger instances inside one process and keeps, for each one, a dictionary of
 * LocalClient objects keyed by the peer Messenger's ID. Connecting or disconnecting takes effect
 * on the calling side at once. The peer only learns of it through queues that it drains at the
 * start of ReceiveMessages, so each side must keep calling ReceiveMessages, directly or through
 * the background loop, to see its peers come and go. The actual sending and receiving of messages
 * is passed on to each LocalClient. The nested LocalClientManager and the explicit interface
 * members expose the same dictionary as collections that can be read and removed from, where
 * removing means disconnecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Halfling.Collections;
using Halfling.Timing;

namespace Halfling.Network {
	/// <summary>
	/// Handles bi-directional local connections between instances of itself.
	/// </summary>
	public class Messenger : IClientManager<Client>, System.Collections.Generic.IDictionary<int,Client>, System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<int,Client>>, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int,Client>>, IDisposable {
		#region Fields
		/// <summary>
		/// Set by StartAsyncMessageHandling and cleared when the loop is stopped or the instance is
		/// disposed; HandlingMessagesAsync reports whether it is null.
		/// </summary>
		Thread _lastAsynMessageHandlerThread;
		/// <summary>
		/// Filled by other Messengers' ConnectTo under a lock on this queue, and moved into
		/// _connectedClients by HandlePendingConnections.
		/// </summary>
		readonly Queue<LocalClient> _pendingConnections = new Queue<LocalClient>();
		/// <summary>
		/// Holds IDs of peers that have already dropped this Messenger; drained by
		/// HandlePendingDisconnections.
		/// </summary>
		readonly Queue<int> _pendingDisconnections = new Queue<int>();
		/// <summary>
		/// Keyed by the remote Messenger's UniqueID, so at most one connection per peer can exist.
		/// </summary>
		readonly Dictionary<int,LocalClient> _connectedClients = new Dictionary<int,LocalClient>();
		/// <summary>
		/// Key and value views built on this instance in the constructor and returned by the
		/// explicit IDictionary Keys and Values members.
		/// </summary>
		readonly DictionaryBase<int,Client>.KeysCollection _keys;
		readonly DictionaryBase<int,Client>.ValuesCollection _clients;
		/// <summary>
		/// Pause between passes of the background loop, converted to a TimeSpan there.
		/// </summary>
		readonly Time _asyncMessageHandlingInterval = new Time(0.1);
		#endregion

		#region Events
		/// <summary>
		/// Raised at once for connections made with ConnectTo, but for incoming connections only
		/// when ReceiveMessages picks them up.
		/// </summary>
		public event EventHandler<ClientEventArgs<Client>> ClientConnected;
		public event EventHandler<ClientDisconnectedEventArgs<Client>> ClientDisconnected;
		#endregion

		#region Properties
		public virtual int ClientCount {
			get {
				return _connectedClients.Count;
			}
		}
		/// <summary>
		/// For an unknown ID the dictionary throws KeyNotFoundException; the explicit TryGetValue
		/// returns null instead.
		/// </summary>
		public virtual Client this[int clientID] {
			get {
				return _connectedClients[clientID];
			}
		}
		/// <summary>
		/// Gets whether messages are being sent and received asynchronously.
		/// </summary>
		/// <seealso cref="StartAsyncMessageHandling"/>
		/// <seealso cref="StopAsyncMessageHandling"/>
		public bool HandlingMessagesAsync {
			get {
				return _lastAsynMessageHandlerThread != null;
			}
		}
		public LocalClientManager LocalClients { get; private set; }
		public int UniqueID { get; private set; }
		/// <summary>
		/// Gets the Multicaster linked to this Messenger.
		/// </summary>
		public Multicaster Multicaster { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of Messenger.
		/// </summary>
		public Messenger() {
			UniqueID = CreateUniqueID();
			Multicaster = new Multicaster(this);
			LocalClients = new LocalClientManager(this);
			_keys = new DictionaryBase<int,Client>.KeysCollection(this);
			_clients = new DictionaryBase<int,Client>.ValuesCollection(this);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Disposes of resources being used by this instance.
		/// </summary>
		public virtual void Dispose() {
			// The loop thread is stopped first. Disconnecting then queues a disconnection on every
			// peer, and the following SendMessages flushes each client's outgoing queue.
			if(_lastAsynMessageHandlerThread != null) {
				_lastAsynMessageHandlerThread.Abort();
				// Join waits until the aborted loop has ended, so the loop no longer touches the
				// client dictionary while the disconnections below run.
				_lastAsynMessageHandlerThread.Join();
				_lastAsynMessageHandlerThread = null;
			}
			DisconnectAllClients();
			SendMessages();
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Sends all queued outgoing messages.
		/// </summary>
		/// <seealso cref="ReceiveMessages"/>
		/// <seealso cref="SendReceiveMessages"/>
		public virtual void SendMessages() {
			// Only flushes queued outgoing data; new peers and disconnections are picked up by
			// ReceiveMessages, not here.
			foreach(LocalClient client in _connectedClients.Values) {
				client.SendMessages();
			}
		}
		/// <summary>
		/// Receives all incoming messages.
		/// </summary>
		/// <seealso cref="SendMessages"/>
		/// <seealso cref="SendReceiveMessages"/>
		public virtual void ReceiveMessages() {
			// Connections are applied before disconnections. If a peer connected and then
			// disconnected before this call, its client is added and then removed again. In the
			// reverse order the disconnection would be skipped, because the ID is not yet known,
			// and a stale client would remain.
			HandlePendingConnections();
			HandlePendingDisconnections();
			foreach(LocalClient con in _connectedClients.Values) {
				con.ReceiveMessages();
			}
		}
		/// <summary>
		/// Sends and receives all queued messages.
		/// </summary>
		/// <seealso cref="SendMessages"/>
		/// <seealso cref="ReceiveMessages"/>
		public void SendReceiveMessages() {
			// Sending comes first, so data this side queued goes out before new input is read.
			SendMessages();
			ReceiveMessages();
		}
		/// <summary>
		/// Starts sending and receiving messages automatically.
		/// </summary>
		public void StartAsyncMessageHandling() {
			// Only one loop thread can run; calling start twice without a stop throws.
			if(_lastAsynMessageHandlerThread != null)
				throw new InvalidOperationException("Asynchronus message handling already started.");

			_lastAsynMessageHandlerThread = new Thread(AsyncMessageHandlerThread);
			_lastAsynMessageHandlerThread.Start();
		}
		/// <summary>
		/// Stops sending and receiving messages automatically.
		/// </summary>
		public void StopAsyncMessageHandling() {
			if(_lastAsynMessageHandlerThread == null)
				throw new InvalidOperationException("Asynchronus message handling either not started or already stopped.");

			// The field is cleared right away without waiting for the thread to end, so
			// HandlingMessagesAsync turns false at once and a new start may follow.
			_lastAsynMessageHandlerThread.Abort();
			_lastAsynMessageHandlerThread = null;
		}
		/// <summary>
		/// Connects to another Messenger.
		/// </summary>
		public virtual LocalClient ConnectTo(Messenger target) {
			if(target == null)
				throw new ArgumentNullException("target");

			// The target may still hold this Messenger from a connection it has not yet seen end,
			// or from its own ConnectTo that this side has not yet received.
			if(IsClientConnected(target.UniqueID) || target.IsClientConnected(UniqueID))
				throw new InvalidOperationException("LocalClient '" + target.UniqueID + "' is already connected.");

			// Two client objects are made. thisClient, keyed by the target's ID, is kept here and
			// returned. serverClient, keyed by this Messenger's ID and given thisClient, goes to
			// the target.
			LocalClient thisClient = new LocalClient(target.UniqueID, this);
			LocalClient serverClient = new LocalClient(UniqueID, target, thisClient);
			// This side counts as connected and raises its events now; the target adds
			// serverClient and raises its own events only in its next ReceiveMessages.
			_connectedClients.Add(thisClient.UniqueID, thisClient);
			InvokeClientConnected(thisClient);
			LocalClients.InvokeClientConnected(thisClient);
			// This writes directly into the other Messenger's queue, under the same lock that the
			// target takes when it dequeues.
			lock(target._pendingConnections) {
				target._pendingConnections.Enqueue(serverClient);
			}
			return thisClient;
		}
		/// <summary>
		/// Disconnects the specified remote host.
		/// </summary>
		public virtual void DisconnectClient(int clientID) {
			if(!IsClientConnected(clientID))
				throw new InvalidOperationException("Client '" + clientID + "' is not connected.");

			// The entry is removed before the events are raised, so handlers already see
			// IsClientConnected return false for this ID.
			LocalClient con = _connectedClients[clientID];
			_connectedClients.Remove(clientID);
			InvokeClientDisconnected(con, DisconnectionCause.DeliberateLocal, null);
			LocalClients.InvokeClientDisconnected(con, DisconnectionCause.DeliberateLocal, null);
			// Tells the peer, reached through TargetClient, by queuing this Messenger's ID, which
			// is the key the peer stores this side under.
			con.TargetClient._pendingDisconnections.Enqueue(this.UniqueID);
		}
		/// <summary>
		/// Disconnects all remote hosts.
		/// </summary>
		public void DisconnectAllClients() {
			// Iterates a copied list because DisconnectClient removes from the dictionary that the
			// enumerator walks, and changing a Dictionary during enumeration throws.
			foreach(Client client in new List<Client>(this)) {
				DisconnectClient(client.UniqueID);
			}
		}
		/// <summary>
		/// Determines whether the specified host is connected.
		/// </summary>
		public virtual bool IsClientConnected(int clientID) {
			return _connectedClients.ContainsKey(clientID);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		/// <summary>
		/// Walks the live dictionary through LocalClients, so callers must not connect or
		/// disconnect while iterating.
		/// </summary>
		public virtual IEnumerator<Client> GetEnumerator() {
			foreach(LocalClient client in LocalClients) {
				yield return client;
			}
		}
		public virtual string GetDebugText() {
			StringBuilder builder = new StringBuilder();
			builder.Append(GetType().Name + "\n");
			foreach(Client client in this) {
				builder.Append("\tClient: " + client.GetDebugText() + "\n");
			}
			return builder.ToString();
		}
		static int CreateUniqueID() {
			// A hash of a fresh GUID, so IDs are 32-bit values that differ between Messengers only
			// with high probability.
			return Guid.NewGuid().GetHashCode();
		}
		void HandlePendingConnections() {
			// Handle any pending connections
			while(_pendingConnections.Count > 0) {
				LocalClient newlyConnected;
				// Each dequeue takes the lock because other Messengers enqueue from their own
				// ConnectTo calls.
				lock(_pendingConnections) {
					newlyConnected = _pendingConnections.Dequeue();
				}
				// Dictionary.Add throws if a client with the same ID is already connected.
				_connectedClients.Add(newlyConnected.UniqueID, newlyConnected);
				InvokeClientConnected(newlyConnected);
				LocalClients.InvokeClientConnected(newlyConnected);
			}
		}
		void HandlePendingDisconnections() {
			while(_pendingDisconnections.Count > 0) {
				int clientID = _pendingDisconnections.Dequeue();
				// The check drops echoes. Example: A drops B and queues A's ID to B. B's next
				// ReceiveMessages finds A connected and calls DisconnectClient, which queues B's
				// ID back to A. A finds B no longer connected and ignores it.
				if(IsClientConnected(clientID)) {
					// The events on this side also report DeliberateLocal here, because
					// DisconnectClient always passes that cause.
					DisconnectClient(clientID);					
				}
			}
		}
		protected void InvokeClientConnected(Client client) {
			if(ClientConnected != null) {
				ClientConnected(this, new ClientEventArgs<Client>(client));
			}
		}
		protected void InvokeClientDisconnected(Client client, DisconnectionCause cause, byte[] data) {
			if(ClientDisconnected != null) {
				ClientDisconnected(this, new ClientDisconnectedEventArgs<Client>(client, cause, data));
			}
			// The client's own Disconnected notice is raised whether or not anyone subscribed to
			// the Messenger event.
			client.InvokeDisconnected(cause, data);
		}
		void AsyncMessageHandlerThread() {
			// Runs until aborted by StopAsyncMessageHandling or Dispose; each pass sends, then
			// receives, then sleeps.
			while(true) {
				SendReceiveMessages();
				Thread.Sleep((TimeSpan)_asyncMessageHandlingInterval);
			}
		}
		#endregion

		#region LocalClientManager class
		/// <summary>
		/// A second view over the same dictionary, typed as LocalClient, with its own events that
		/// the Messenger raises right after its own; removing through it disconnects.
		/// </summary>
		public sealed class LocalClientManager : IClientManager<LocalClient>, System.Collections.Generic.IDictionary<int,LocalClient>, System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<int,LocalClient>>, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int,LocalClient>> {
			readonly Messenger _mes;
			internal LocalClientManager(Messenger mes) {
				_mes = mes;
			}
			public event EventHandler<ClientEventArgs<LocalClient>> ClientConnected;
			public event EventHandler<ClientDisconnectedEventArgs<LocalClient>> ClientDisconnected;
			public int Count {
				get {
					return _mes._connectedClients.Count;
				}
			}
			public LocalClient this[int clientID] {
				get {
					return _mes._connectedClients[clientID];
				}
			}
			public void Disconnect(int id) {
				if(!IsConnected(id)) {
					throw new InvalidOperationException("The specified LocalClient is not connected to the Messenger.");
				}
				_mes.DisconnectClient(id);
			}
			public void DisconnectAll() {
				// Copied first for the same reason as in DisconnectAllClients; the removal happens
				// inside each client's Disconnect call.
				foreach(LocalClient con in new List<LocalClient>(this)) {
					con.Disconnect();
				}
			}
			public bool IsConnected(int id) {
				return _mes._connectedClients.ContainsKey(id);
			}
			public IEnumerator<LocalClient> GetEnumerator() {
				return _mes._connectedClients.Values.GetEnumerator();
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return GetEnumerator();
			}
			internal void InvokeClientConnected(LocalClient client) {
				if(ClientConnected != null) {
					ClientConnected(this, new ClientEventArgs<LocalClient>(client));
				}
			}
			internal void InvokeClientDisconnected(LocalClient client, DisconnectionCause cause, byte[] data) {
				if(ClientDisconnected != null) {
					ClientDisconnected(this, new ClientDisconnectedEventArgs<LocalClient>(client, cause, data));
				}
			}

			#region IDictionary<int,LocalClient> methods
			LocalClient IDictionary<int,LocalClient>.this[int clientID] {
				get {
					return this[clientID];
				}
				set {
					// Clients appear only by connecting, so setting and adding are not supported.
					throw new NotSupportedException();
				}
			}
			void IDictionary<int,LocalClient>.Add(int key, LocalClient value) {
				throw new NotSupportedException();
			}
			bool IDictionary<int,LocalClient>.ContainsKey(int key) {
				return IsConnected(key);
			}
			ICollection<int> IDictionary<int,LocalClient>.Keys {
				get {
					return _mes._connectedClients.Keys;
				}
			}
			/// <summary>
			/// Removal means disconnecting; unlike Disconnect, this returns false without throwing
			/// for an unknown key.
			/// </summary>
			bool IDictionary<int,LocalClient>.Remove(int key) {
				if(IsConnected(key)) {
					Disconnect(key);
					return true;
				}
				return false;
			}
			bool IDictionary<int,LocalClient>.TryGetValue(int key, out LocalClient value) {
				if(IsConnected(key)) {
					value = this[key];
					return true;
				}
				value = null;
				return false;
			}
			ICollection<LocalClient> IDictionary<int,LocalClient>.Values {
				get {
					return _mes._connectedClients.Values;
				}
			}
			#endregion

			#region ICollection<KeyValuePair<int,LocalClient>> methods
			void ICollection<KeyValuePair<int,LocalClient>>.Add(KeyValuePair<int,LocalClient> item) {
				throw new NotSupportedException();
			}
			void ICollection<KeyValuePair<int,LocalClient>>.Clear() {
				DisconnectAll();
			}
			bool ICollection<KeyValuePair<int,LocalClient>>.Contains(KeyValuePair<int,LocalClient> item) {
				// A pair matches only if the client stored under the key compares equal with == to
				// the given value.
				return IsConnected(item.Key) && this[item.Key] == item.Value;
			}
			void ICollection<KeyValuePair<int,LocalClient>>.CopyTo(KeyValuePair<int,LocalClient>[] array, int arrayIndex) {
				((ICollection<KeyValuePair<int,LocalClient>>)_mes._connectedClients).CopyTo(array, arrayIndex);
			}
			/// <summary>
			/// Reports writable because Remove and Clear work by disconnecting, even though Add
			/// throws.
			/// </summary>
			bool ICollection<KeyValuePair<int,LocalClient>>.IsReadOnly {
				get {
					return false;
				}
			}
			bool ICollection<KeyValuePair<int,LocalClient>>.Remove(KeyValuePair<int,LocalClient> item) {
				if(IsConnected(item.Key) && this[item.Key] == item.Value) {
					Disconnect(item.Key);
					return true;
				}
				return false;
			}
			#endregion

			#region IEnumerable<KeyValuePair<int,LocalClient>> methods
			System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<int,LocalClient>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int,LocalClient>>.GetEnumerator() {
				// Enumerates the live dictionary, so the same rule about not changing it during
				// iteration applies.
				return _mes._connectedClients.GetEnumerator();
			}
			#endregion
		}
		#endregion

		#region IClientManager<Client> methods
		int IClientManager<Client>.Count {
			get {
				return ClientCount;
			}
		}
		/// <summary>
		/// These explicit members forward to the public methods of the same meaning.
		/// </summary>
		void IClientManager<Client>.Disconnect(int id) {
			DisconnectClient(id);
		}
		void IClientManager<Client>.DisconnectAll() {
			DisconnectAllClients();
		}
		bool IClientManager<Client>.IsConnected(int id) {
			return IsClientConnected(id);
		}
		#endregion

		#region IDictionary<int,Client> methods
		/// <summary>
		/// Same rules as in the nested manager: adding is not supported and removal disconnects.
		/// </summary>
		void IDictionary<int,Client>.Add(int key, Client value) {
			throw new NotSupportedException();
		}
		bool IDictionary<int,Client>.ContainsKey(int key) {
			return IsClientConnected(key);
		}
		ICollection<int> IDictionary<int,Client>.Keys {
			get {
				return _keys;
			}
		}
		bool IDictionary<int,Client>.Remove(int key) {
			if(IsClientConnected(key)) {
				DisconnectClient(key);
				return true;
			}
			return false;
		}
		bool IDictionary<int,Client>.TryGetValue(int key, out Client value) {
			if(IsClientConnected(key)) {
				value = this[key];
				return true;
			}
			value = null;
			return false;
		}
		ICollection<Client> IDictionary<int,Client>.Values {
			get {
				return _clients;
			}
		}
		Client IDictionary<int,Client>.this[int key] {
			get {
				return this[key];
			}
			set {
				throw new NotSupportedException();
			}
		}
		#endregion

		#region ICollection<KeyValuePair<int,Client>> methods
		void ICollection<KeyValuePair<int,Client>>.Add(KeyValuePair<int,Client> item) {
			throw new NotSupportedException();
		}
		void ICollection<KeyValuePair<int,Client>>.Clear() {
			DisconnectAllClients();
		}
		bool ICollection<KeyValuePair<int,Client>>.Contains(KeyValuePair<int,Client> item) {
			return IsClientConnected(item.Key) && this[item.Key] == item.Value;
		}
		void ICollection<KeyValuePair<int,Client>>.CopyTo(KeyValuePair<int,Client>[] array, int arrayIndex) {
			// Writes one pair per client from arrayIndex onward, in enumeration order, so the
			// array needs ClientCount free slots from there.
			int j = arrayIndex;
			foreach(Client client in this) {
				array[j] = new KeyValuePair<int,Client>(client.UniqueID, client);
				++j;
			}
		}
		int ICollection<KeyValuePair<int,Client>>.Count {
			get {
				return ClientCount;
			}
		}
		bool ICollection<KeyValuePair<int,Client>>.IsReadOnly {
			get {
				return false;
			}
		}
		bool ICollection<KeyValuePair<int,Client>>.Remove(KeyValuePair<int,Client> item) {
			if(IsClientConnected(item.Key) && this[item.Key] == item.Value) {
				DisconnectClient(item.Key);
				return true;
			}
			return false;
		}
		#endregion

		#region IEnumerable<KeyValuePair<int,Client>> methods
		System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<int,Client>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int,Client>>.GetEnumerator() {
			foreach(Client client in this) {
				// Pairs are built on the fly from each client's UniqueID, which is the key it was
				// stored under.
				yield return new KeyValuePair<int,Client>(client.UniqueID, client);
			}
		}
		#endregion
	}
}
