using System;
using System.Collections.Generic;

namespace Halfling.Network {
	/// <summary>
	/// Opens MulticastChannels: each one holds a channel with its ID on every connected client,
	/// local and remote, kept up to date as clients connect and disconnect.
	/// </summary>
	public class Multicaster {
		#region Fields
		readonly Dictionary<int,MulticastChannel> _channels = new Dictionary<int,MulticastChannel>();
		#endregion

		#region Properties
		/// <summary>
		/// Gets the Messenger whose clients the channels reach.
		/// </summary>
		public Messenger Messenger { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of Multicaster.
		/// </summary>
		public Multicaster(Messenger mes) {
			if(mes == null)
				throw new ArgumentNullException("mes");
			Messenger = mes;
			// Subscribed here, while the Messenger is being built, so these handlers run before
			// any handler of the user.
			mes.ClientConnected += OnClientConnected;
			mes.ClientDisconnected += OnClientDisconnected;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Opens a MulticastChannel and a channel with the same ID, mode and priority on every
		/// connected client.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">A MulticastChannel with the ID is already open.</exception>
		public MulticastChannel OpenChannel(int id, TransmitMode mode, int priority) {
			if(IsChannelOpen(id))
				throw new InvalidOperationException("Multicast channel '" + id + "' is already open.");

			MulticastChannel channel = new MulticastChannel(this, id, mode, priority);
			_channels.Add(id, channel);
			foreach(Client client in new List<Client>(Messenger)) {
				channel.AddChannel(OpenOn(client, id, mode, priority));
			}
			return channel;
		}
		/// <summary>
		/// Opens a MulticastChannel with priority 0.
		/// </summary>
		public MulticastChannel OpenChannel(int id, TransmitMode mode) {
			return OpenChannel(id, mode, 0);
		}
		/// <summary>
		/// Determines whether a MulticastChannel with the ID is open.
		/// </summary>
		public bool IsChannelOpen(int id) {
			return _channels.ContainsKey(id);
		}
		/// <summary>
		/// Closes the MulticastChannel with the ID and its channel on every client.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">No MulticastChannel with the ID is open.</exception>
		public void CloseChannel(int id) {
			if(!IsChannelOpen(id))
				throw new InvalidOperationException("Multicast channel '" + id + "' is either not open or already closed.");

			MulticastChannel channel = _channels[id];
			_channels.Remove(id);
			foreach(ClientChannel member in new List<ClientChannel>(channel)) {
				channel.RemoveChannel(member);
				if(member.IsOpen)
					member.Close();
			}
		}
		/// <summary>
		/// An ID already open on the client is reused rather than opened again.
		/// </summary>
		static ClientChannel OpenOn(Client client, int id, TransmitMode mode, int priority) {
			if(client.IsChannelOpen(id))
				return client[id];
			return client.OpenChannel(id, mode, priority);
		}
		void OnClientConnected(object sender, ClientEventArgs<Client> e) {
			foreach(MulticastChannel channel in new List<MulticastChannel>(_channels.Values)) {
				channel.AddChannel(OpenOn(e.Client, channel.UniqueID, channel.TransmitMode, channel.Priority));
			}
		}
		void OnClientDisconnected(object sender, ClientDisconnectedEventArgs<Client> e) {
			// Removed at once: a member whose client is gone would throw when the hub forwards to it.
			foreach(MulticastChannel channel in _channels.Values) {
				foreach(ClientChannel member in new List<ClientChannel>(channel)) {
					if(member.Client == e.Client)
						channel.RemoveChannel(member);
				}
			}
		}
		#endregion
	}
}
