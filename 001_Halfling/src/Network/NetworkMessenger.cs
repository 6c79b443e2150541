using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Halfling.Network {
	/// <summary>
	/// A Messenger that also connects to clients over the network. Local and remote clients are
	/// seen together through the Messenger members.
	/// </summary>
	public abstract class NetworkMessenger : Messenger {
		#region Fields
		readonly Dictionary<int,RemoteClient> _remoteClients = new Dictionary<int,RemoteClient>();
		#endregion

		#region Events
		/// <summary>
		/// Occurs when a remote client asks to connect. Set Accept to let it in; ReturnMessage is
		/// sent back either way. With no handler the request is denied.
		/// </summary>
		public event EventHandler<ConnectionRequestEventArgs> ConnectionRequested;
		/// <summary>
		/// Occurs when a request made with ConnectTo is accepted; Data is the acceptor's reply.
		/// </summary>
		public event EventHandler<RemoteClientMessageEventArgs> ConnectionAccepted;
		/// <summary>
		/// Occurs when a request made with ConnectTo is denied; Data is the reply, never null.
		/// </summary>
		public event EventHandler<UnconnectedClientMessageEventArgs> ConnectionDenied;
		/// <summary>
		/// Occurs when a request made with ConnectTo got no answer in time.
		/// </summary>
		public event EventHandler<UnconnectedClientEventArgs> ConnectionRequestTimedOut;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the port this messenger listens on.
		/// </summary>
		public int Port { get; protected set; }
		/// <summary>
		/// Gets the Broadcaster that opens broadcast channels on this messenger.
		/// </summary>
		public Broadcaster Broadcaster { get; protected set; }
		public override int ClientCount {
			get {
				return base.ClientCount + _remoteClients.Count;
			}
		}
		public override Client this[int clientID] {
			get {
				RemoteClient client;
				if(_remoteClients.TryGetValue(clientID, out client))
					return client;
				return base[clientID];
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of NetworkMessenger.
		/// </summary>
		protected NetworkMessenger(int port) {
			Port = port;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Asks the messenger at the endpoint to connect, with a message for its ConnectionRequested handlers.
		/// </summary>
		public abstract void ConnectTo(IPEndPoint target, byte[] message, int priority);
		/// <summary>
		/// Asks the messenger at "host[:port]" to connect; the port defaults to this messenger's Port.
		/// </summary>
		public void ConnectTo(string target, byte[] message, int priority) {
			if(target == null)
				throw new ArgumentNullException("target");

			string host = target.Trim();
			int port = Port;
			int colon = host.LastIndexOf(':');
			if(colon >= 0) {
				port = int.Parse(host.Substring(colon + 1));
				host = host.Substring(0, colon);
			}
			IPAddress address;
			if(!IPAddress.TryParse(host, out address)) {
				address = null;
				foreach(IPAddress a in Dns.GetHostAddresses(host)) {
					if(a.AddressFamily == AddressFamily.InterNetwork) {
						address = a;
						break;
					}
				}
				if(address == null)
					throw new ArgumentException("No IPv4 address found for '" + host + "'.", "target");
			}
			ConnectTo(new IPEndPoint(address, port), message, priority);
		}
		/// <summary>
		/// Disconnects a client; a remote one is sent the data, which its side reports with
		/// DisconnectionCause.ReceivedData.
		/// </summary>
		public void DisconnectClient(int clientID, byte[] data, int priority) {
			RemoteClient client;
			if(!_remoteClients.TryGetValue(clientID, out client)) {
				base.DisconnectClient(clientID);
				return;
			}
			if(data == null)
				data = new byte[0];
			_remoteClients.Remove(clientID);
			SendDisconnection(client, data, priority);
			InvokeClientDisconnected(client, DisconnectionCause.DeliberateLocal, data);
		}
		public override void DisconnectClient(int clientID) {
			if(_remoteClients.ContainsKey(clientID))
				DisconnectClient(clientID, new byte[0], 0);
			else
				base.DisconnectClient(clientID);
		}
		public override bool IsClientConnected(int clientID) {
			return _remoteClients.ContainsKey(clientID) || base.IsClientConnected(clientID);
		}
		public override IEnumerator<Client> GetEnumerator() {
			using(IEnumerator<Client> local = base.GetEnumerator()) {
				while(local.MoveNext())
					yield return local.Current;
			}
			foreach(RemoteClient client in _remoteClients.Values)
				yield return client;
		}
		/// <summary>
		/// Gets the endpoint of the last datagram seen from the ID, connected or not; null if none.
		/// </summary>
		public abstract IPEndPoint LookupEndPoint(int uniqueID);
		/// <summary>
		/// Sends one empty datagram, which opens a path through a NAT. Callable from any thread.
		/// </summary>
		public abstract void SendEmptyMessage(IPEndPoint target);
		public override void SendMessages() {
			base.SendMessages();
			SendNetworkMessages();
		}
		public override void ReceiveMessages() {
			base.ReceiveMessages();
			ReceiveNetworkMessages();
		}
		/// <summary>
		/// Sends what is queued for the network.
		/// </summary>
		protected abstract void SendNetworkMessages();
		/// <summary>
		/// Receives from the network and raises the events.
		/// </summary>
		protected abstract void ReceiveNetworkMessages();
		/// <summary>
		/// Sends the disconnection of a client that has just been removed.
		/// </summary>
		protected abstract void SendDisconnection(RemoteClient client, byte[] data, int priority);
		/// <summary>
		/// Registers a remote client as connected, without raising events.
		/// </summary>
		protected void AddRemoteClient(RemoteClient client) {
			_remoteClients.Add(client.UniqueID, client);
		}
		/// <summary>
		/// Unregisters a remote client and raises the disconnection events.
		/// </summary>
		protected void RemoveRemoteClient(RemoteClient client, DisconnectionCause cause, byte[] data) {
			if(_remoteClients.Remove(client.UniqueID))
				InvokeClientDisconnected(client, cause, data);
		}
		protected void InvokeConnectionRequested(ConnectionRequestEventArgs e) {
			if(ConnectionRequested != null)
				ConnectionRequested(this, e);
		}
		protected void InvokeConnectionAccepted(RemoteClient client, byte[] data) {
			if(ConnectionAccepted != null)
				ConnectionAccepted(this, new RemoteClientMessageEventArgs(client, data));
		}
		protected void InvokeConnectionDenied(IPEndPoint clientEP, byte[] data) {
			if(ConnectionDenied != null)
				ConnectionDenied(this, new UnconnectedClientMessageEventArgs(clientEP, data ?? new byte[0]));
		}
		protected void InvokeConnectionRequestTimedOut(IPEndPoint clientEP) {
			if(ConnectionRequestTimedOut != null)
				ConnectionRequestTimedOut(this, new UnconnectedClientEventArgs(clientEP));
		}
		#endregion
	}
}
