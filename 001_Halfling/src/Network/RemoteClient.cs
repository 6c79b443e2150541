using Halfling.Collections;
using System;
using System.Collections.Generic;
using System.Net;

namespace Halfling.Network
{
    /// <summary>
    /// Class that represents a client connected to a server.
    /// </summary>
    public abstract class RemoteClient : Client, IChannelManager<RemoteChannel>
    {
        protected RemoteClient(int id, NetworkMessenger mes) : base(id, mes)
        {
            Messenger = mes;
            // The values collection wraps this object itself, so it reflects the open channels
            // live rather than holding a copy.
            _remoteChannels = new DictionaryBase<int, RemoteChannel>.ValuesCollection(this);
        }

        /// <summary>
        /// Gets the value of whether the client is considered connected to the NetworkMessenger.
        /// </summary>
        public sealed override bool IsConnected
        {
            // Connection state lives in the messenger, keyed by UniqueID, so it stays correct
            // after the messenger drops the client.
            get { return Messenger.IsClientConnected(UniqueID); }
        }

        /// <summary>
        /// Gets the channel of the client over this end of the network connection based upon a given ID.
        /// </summary>
        public abstract RemoteChannel this[int id] { get; }

        /// <summary>
        /// Gets the IP address of the client
        /// </summary>
        public abstract IPAddress IPAddress { get; }

        /// <summary>
        /// Gets the port that the client is connected on.
        /// </summary>
        public abstract int Port { get; }

        /// <summary>
        /// Gets the transmission rate.
        /// </summary>
        /// <remarks>
        /// This value specifies the bandwidth in bytes per second that is available for communicating with the client.  If
        /// the NetworkMessenger tries transmitting more data to the client than it can handle, packets may be lost.
        /// </remarks>
        public abstract int SendRate { get; }

        /// <summary>
        /// Gets the NetworkMessenger that the client is connected to.
        /// </summary>
        public NetworkMessenger Messenger { get; private set; }

        /// <summary>
        /// Disconnects the client from the NetworkMessenger.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">If the client is not connected.</exception>
        public override void Disconnect()
        {
            // An empty reason at priority zero; the messenger still decides whether the client is
            // connected.
            Disconnect(new byte[] { }, 0);
        }

        /// <summary>
        /// Disconnects the client from the NetworkMessenger with a message containing the reason for disconnecting.
        /// </summary>
        /// <param name="message">Reason for disconnecting.</param>
        /// <param name="priority">The priority of sending out disconnecting this client.</param>
        /// <exception cref="System.InvalidOperationException">If the client is not connected.</exception>
        public void Disconnect(byte[] message, int priority)
        {
            Messenger.DisconnectClient(UniqueID, message, priority);
        }

        /// <summary>
        /// Initializes and opens a channel over this end using a unique ID.
        /// The channel will be created on the remote end of the network connection as well.
        /// </summary>
        /// <param name="id">ID that identifies this channel from other channels between this end and the remote end.</param>
        /// <param name="mode">How messages are transmitted over this channel.</param>
        /// <param name="priority">Indicates the priority in which to send messages.</param>
        /// <returns>The channel opened.</returns>
        public abstract RemoteChannel OpenChannel(int id, TransmitMode mode, int priority);

        /// <summary>
        /// Opens a channel with the given ID and mode at priority 0.
        /// </summary>
        public RemoteChannel OpenChannel(int id, TransmitMode mode)
        {
            return OpenChannel(id, mode, 0);
        }

        /// <summary>
        /// Opens a channel over this end of the network connection.
        /// The channel will be created on the remote end of the network connection as well.
        /// </summary>
        /// <param name="mode">How messages are transmitted over this channel.</param>
        /// <param name="priority">Indicates the priority in which to send messages.</param>
        /// <returns>The channel opened.</returns>
        public RemoteChannel OpenChannel(TransmitMode mode, int priority)
        {
            // GetAvailableID supplies the ID, so this overload cannot collide with an open
            // channel's ID.
            return OpenChannel(GetAvailableID(), mode, priority);
        }

        /// <summary>
        /// The interface members below map onto the class's own channel operations so both views
        /// share one set of open channels.
        /// </summary>
        int IChannelManager<RemoteChannel>.Count
        {
            get { return ChannelCount; }
        }

        RemoteChannel IChannelManager<RemoteChannel>.Open(int id, TransmitMode mode, int priority)
        {
            return OpenChannel(id, mode, priority);
        }

        RemoteChannel IChannelManager<RemoteChannel>.Open(TransmitMode mode, int priority)
        {
            return OpenChannel(mode, priority);
        }

        void IChannelManager<RemoteChannel>.Close(int id)
        {
            CloseChannel(id);
        }

        void IChannelManager<RemoteChannel>.CloseAll()
        {
            CloseAllChannels();
        }

        bool IChannelManager<RemoteChannel>.IsOpen(int id)
        {
            return IsChannelOpen(id);
        }

        /// <summary>
        /// Every enumeration below, including CopyTo and the key/value pairs, goes through this
        /// enumerator.
        /// </summary>
        abstract public IEnumerator<RemoteChannel> GetEnumerator();

        /// <summary>
        /// Channels can only come from OpenChannel, which also creates them remotely, so adding an
        /// existing object is refused.
        /// </summary>
        void IDictionary<int, RemoteChannel>.Add(int key, RemoteChannel value)
        {
            throw new NotSupportedException();
        }

        bool IDictionary<int, RemoteChannel>.ContainsKey(int key)
        {
            return IsChannelOpen(key);
        }

        ICollection<int> IDictionary<int, RemoteChannel>.Keys
        {
            // Keys come from the Channel-typed dictionary view of this same object, so both views
            // share one key set.
            get { return ((IDictionary<int, Channel>)this).Keys; }
        }

        /// <summary>
        /// Returns false instead of throwing when the channel is closed, as the dictionary contract
        /// requires.
        /// </summary>
        bool IDictionary<int, RemoteChannel>.Remove(int key)
        {
            if (!IsChannelOpen(key)) { return false; }
            CloseChannel(key);
            return true;
        }

        /// <summary>
        /// Open status is checked first so a missing key gives false and null, never an exception
        /// from the indexer.
        /// </summary>
        bool IDictionary<int, RemoteChannel>.TryGetValue(int key, out RemoteChannel value)
        {
            if (IsChannelOpen(key))
            {
                value = this[key];
                return true;
            }
            value = null;
            return false;
        }

        ICollection<RemoteChannel> IDictionary<int, RemoteChannel>.Values { get { return _remoteChannels; } }

        RemoteChannel IDictionary<int, RemoteChannel>.this[int key]
        {
            get { return this[key]; }
            // Replacing a channel by assignment is not allowed; channels change only by opening
            // and closing.
            set { throw new NotSupportedException(); }
        }

        void ICollection<KeyValuePair<int, RemoteChannel>>.Add(KeyValuePair<int, RemoteChannel> item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clearing the dictionary closes every channel, which also affects the remote end.
        /// </summary>
        void ICollection<KeyValuePair<int, RemoteChannel>>.Clear()
        {
            CloseAllChannels();
        }

        /// <summary>
        /// Matches only when the open channel under that key is the same instance as the one given.
        /// </summary>
        bool ICollection<KeyValuePair<int, RemoteChannel>>.Contains(KeyValuePair<int, RemoteChannel> item)
        {
            return IsChannelOpen(item.Key) && this[item.Key] == item.Value;
        }

        /// <summary>
        /// No bounds check is made; the array needs ChannelCount free slots from arrayIndex, or
        /// indexing throws partway through.
        /// </summary>
        void ICollection<KeyValuePair<int, RemoteChannel>>.CopyTo(KeyValuePair<int, RemoteChannel>[] array, int arrayIndex)
        {
            int i = arrayIndex;
            foreach (RemoteChannel c in this)
            {
                array[i++] = new KeyValuePair<int, RemoteChannel>(c.UniqueID, c);
            }
        }

        int ICollection<KeyValuePair<int, RemoteChannel>>.Count
        {
            get { return ChannelCount; }
        }

        /// <summary>
        /// Reported as writable because Remove and Clear work, even though Add always throws.
        /// </summary>
        bool ICollection<KeyValuePair<int, RemoteChannel>>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The channel closes only when key and instance both match, so a stale pair is left alone.
        /// </summary>
        bool ICollection<KeyValuePair<int, RemoteChannel>>.Remove(KeyValuePair<int, RemoteChannel> item)
        {
            if (IsChannelOpen(item.Key) && this[item.Key] == item.Value)
            {
                CloseChannel(item.Key);
                return true;
            }
            return false;
        }

        IEnumerator<KeyValuePair<int, RemoteChannel>> IEnumerable<KeyValuePair<int, RemoteChannel>>.GetEnumerator()
        {
            foreach (RemoteChannel c in this)
            {
                yield return new KeyValuePair<int, RemoteChannel>(c.UniqueID, c);
            }
        }

        protected override ClientChannel OpenClientChannel(int id, TransmitMode mode, int priority)
        {
            return OpenChannel(id, mode, priority);
        }

        protected override ClientChannel GetClientChannelByID(int id)
        {
            return this[id];
        }

        /// <summary>
        /// Re-yields each RemoteChannel as ClientChannel so the base class can enumerate without
        /// knowing the derived type.
        /// </summary>
        protected override IEnumerator<ClientChannel> GetClientChannelEnumerator()
        {
            foreach (RemoteChannel c in this)
            {
                yield return c;
            }
        }

        private readonly DictionaryBase<int, RemoteChannel>.ValuesCollection _remoteChannels;
    }
}
