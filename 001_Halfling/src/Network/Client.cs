using System;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Timing;

namespace Halfling.Network
{
	/// <summary>
	/// Represents a client application that can connect to other clients.
	/// </summary>
	/// <remarks>
	/// <para>Clients provide the core I/O for all network communication via <see cref="Messenger"/> instances.</para>
	/// <para>This class is thread-safe.</para>
	/// </remarks>
	public abstract class Client : IChannelManager<Channel>, IChannelManager<ClientChannel>, IDisposable
	{
		readonly DictionaryBase<int, Channel>.KeysCollection      _keys;
		readonly DictionaryBase<int, Channel>.ValuesCollection    _channels;
		readonly DictionaryBase<int, ClientChannel>.ValuesCollection    _clientChannels;

		/// <summary>Initializes a new instance of the Client class.</summary>
		/// <param name="id">The application ID of the Client.</param>
		/// <param name="mes">The Messenger instance that is creating the client.</param>
		protected Client( int id, Messenger mes )
		{
			UniqueID = id;
			Messenger = mes;
			_keys = new DictionaryBase<int, Channel>.KeysCollection( this );
			_channels = new DictionaryBase<int, Channel>.ValuesCollection( this );
			_clientChannels = new DictionaryBase<int, ClientChannel>.ValuesCollection( this );
		}

		/// <summary>Gets the channel with the specified ID.</summary>
		/// <param name="id">The ID of the channel to retrieve.</param>
		/// <returns>The channel with the specified ID, or null if a channel with said ID does not exist.</returns>
		public ClientChannel this[int id]
		{
			get
			{
				// The docs promise null for an unknown ID. That depends on the
				// GetClientChannelByID implementation.
				return GetClientChannelByID( id );
			}
		}

		/// <summary>Gets the number of channels currently associated with this client.</summary>
		public abstract int ChannelCount { get; }

		/// <summary>Gets a value indicating whether the client is connected to another client.</summary>
		public abstract bool IsConnected { get; }

		/// <summary>Gets the latency, in milliseconds, of the connection to the remote computer.</summary>
		public abstract Time Latency { get; }

		/// <summary>Gets the fraction of packets assumed to be lost to indicate an unstable connection.</summary>
		/// <remarks>
		/// <para>This value is combined with Latency in EffectiveLatency calculations.</para>
		/// </remarks>
		public abstract double PacketLoss { get; }

		/// <summary>Gets the Messenger instance that owns the Client.</summary>
		public Messenger Messenger { get; private set; }

		/// <summary>Gets the unique ID of the client.</summary>
		public int UniqueID { get; private set; }

		/// <summary>Gets the latency of packets plus the number of times packets should be sent to compensate for packet loss.</summary>
		/// <returns>The EffectiveLatency, which is equal to Latency / (1 - PacketLoss).</returns>
		public Time EffectiveLatency
		{
			get
			{
				// At a loss of 1, the divisor would be zero, so MaxValue stands for an unusable
				// link.
				if( PacketLoss != 1 )
				{
					// Divides by the fraction that arrives. For example, a latency of 100 ms with
					// a loss of 0.2 gives 100 / 0.8 = 125 ms.
					return Latency / ( 1.0 - PacketLoss );
				}
				else
				{
					return Time.MaxValue;
				}
			}
		}

		/// <summary>Raised when the client is disconnected.</summary>
		public event EventHandler<DisconnectedEventArgs> Disconnected;

		void IDisposable.Dispose()
		{
			// Disposing disconnects the client.
			Disconnect();
		}

		/// <summary>Disconnects the client or the local instance, closing the connection.</summary>
		public abstract void Disconnect();

		/// <summary>Attempts to open a new channel with the specified ID, mode, and priority.</summary>
		/// <param name="id">The ID for the new channel.</param>
		/// <param name="mode">The TransmitMode of the new channel.</param>
		/// <param name="priority">The priority of the new channel.</param>
		/// <exception cref="System.ArgumentException">A channel already exists with the specified ID.</exception>
		public virtual ClientChannel OpenChannel( int id, TransmitMode mode, int priority )
		{
			// Public entry point. Derived classes supply the channel through OpenClientChannel and
			// may override this to wrap it.
			return OpenClientChannel( id, mode, priority );
		}

		/// <summary>Attempts to open a new channel with a unique ID and the specified mode and priority.</summary>
		/// <param name="mode">The TransmitMode of the new channel.</param>
		/// <param name="priority">The priority of the new channel.</param>
		public ClientChannel OpenChannel( TransmitMode mode, int priority )
		{
			// The ID comes from GetAvailableID, so a channel opened with that ID in between makes
			// this call throw.
			return OpenChannel( GetAvailableID(), mode, priority );
		}

		/// <summary>Closes the channel with the given ID.</summary>
		/// <param name="id">The ID of the Channel to close.</param>
		/// <exception cref="System.ArgumentException">No channel exists with the specified ID.</exception>
		public abstract void CloseChannel( int id );

		/// <summary>Closes all open channels.</summary>
		public void CloseAllChannels()
		{
			// The loop enumerates a snapshot, because Close may change the live collection.
			foreach( var channel in new List<ClientChannel>( this ) )
				channel.Close();
		}

		/// <summary>Determines whether a channel with the specified ID is currently open.</summary>
		/// <param name="id">The ID to check for an open channel.</param>
		/// <returns>True if a channel with the specified ID has already been opened; false, otherwise.</returns>
		public abstract bool IsChannelOpen( int id );

		/// <summary>Finds the next ID which does not have a channel assigned to it.</summary>
		/// <returns>An unused ID.</returns>
		/// <exception cref="System.InvalidOperationException">All possible channel ID's are already in use.</exception>
		public int GetAvailableID()
		{
			//Note: This method may result in a race condition if ChannelCount is a high enough number and channels
			//      are closed while this method is running.

			for( int id = int.MinValue; id <= int.MaxValue; id++ )
			{
				// The first free ID scanning upward from int.MinValue is returned.
				if( !IsChannelOpen( id ) )
				{
					return id;
				}
			}

			// The count shown is uint.MaxValue.
			throw new InvalidOperationException( "The maximum number of channels (" + uint.MaxValue + ") are already open." );
		}

		/// <summary>
		/// Obtains a text representation of this instance's transferral speed in a debug format.
		/// </summary>
		/// <returns>A string representing the network transfer statistics.</returns>
		public virtual string GetDebugText()
		{
			// For example, "7 (100 ms, 20% = 125 ms)" for latency 100 and a loss of 0.2.
			return UniqueID + " (" + Latency + " ms, " + ( PacketLoss * 100 ) + "% = " + EffectiveLatency + " ms)";
		}

		IEnumerator<Channel> IEnumerable<Channel>.GetEnumerator()
		{
			// The enumerator is disposed when the iteration ends or is abandoned.
			using( var enumerator = GetEnumerator() )
			{
				while( enumerator.MoveNext() )
				{
					var channel = enumerator.Current;
					yield return channel;
				}
			}
		}

		Channel IChannelManager<Channel>.this[int id]
		{
			get { return this[id]; }
		}

		Channel IChannelManager<Channel>.Open( int id, TransmitMode mode, int priority )
		{
			return OpenChannel( id, mode, priority );
		}

		Channel IChannelManager<Channel>.Open( TransmitMode mode, int priority )
		{
			return OpenChannel( mode, priority );
		}

		int IChannelManager<Channel>.Count
		{
			get { return ChannelCount; }
		}

		void IChannelManager<Channel>.Close( int id )
		{
			CloseChannel( id );
		}

		void IChannelManager<Channel>.CloseAll()
		{
			CloseAllChannels();
		}

		bool IChannelManager<Channel>.IsOpen( int id )
		{
			return IsChannelOpen( id );
		}

		void IDictionary<int, Channel>.Add( int key, Channel value )
		{
			// Channels come only from OpenChannel.
			throw new NotSupportedException();
		}

		bool IDictionary<int, Channel>.ContainsKey( int key )
		{
			return IsChannelOpen( key );
		}

		ICollection<int> IDictionary<int, Channel>.Keys
		{
			get { return _keys; }
		}

		/// <summary>
		/// Closes the channel. It returns false when the ID is not open.
		/// </summary>
		bool IDictionary<int, Channel>.Remove( int key )
		{
			if( !IsChannelOpen( key ) )
				return false;
			else
			{
				CloseChannel( key );
				return true;
			}
		}

		bool IDictionary<int, Channel>.TryGetValue( int key, out Channel value )
		{
			if( IsChannelOpen( key ) )
			{
				// Guarded by IsChannelOpen, so an unknown ID yields null and false.
				value = this[key];
				return true;
			}
			else
			{
				value = null;
				return false;
			}
		}

		ICollection<Channel> IDictionary<int, Channel>.Values
		{
			get { return _channels; }
		}

		Channel IDictionary<int, Channel>.this[int key]
		{
			get { return this[key]; }
			// Assigning by ID is not supported.
			set { throw new NotSupportedException(); }
		}

		void ICollection<KeyValuePair<int, Channel>>.Add( KeyValuePair<int, Channel> item )
		{
			throw new NotSupportedException();
		}

		void ICollection<KeyValuePair<int, Channel>>.Clear()
		{
			CloseAllChannels();
		}

		bool ICollection<KeyValuePair<int, Channel>>.Contains( KeyValuePair<int, Channel> item )
		{
			// Matches only when the ID maps to the same instance.
			return IsChannelOpen( item.Key ) && this[item.Key] == item.Value;
		}

		/// <summary>
		/// The array needs room for ChannelCount entries starting at arrayIndex. Keys are the
		/// channel UniqueIDs.
		/// </summary>
		void ICollection<KeyValuePair<int, Channel>>.CopyTo( KeyValuePair<int, Channel>[] array, int arrayIndex )
		{
			int i = arrayIndex;
			foreach( var channel in this )
			{
				array[i] = new KeyValuePair<int, Channel>( channel.UniqueID, channel );
				i++;
			}
		}

		int ICollection<KeyValuePair<int, Channel>>.Count
		{
			get { return ChannelCount; }
		}

		bool ICollection<KeyValuePair<int, Channel>>.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<KeyValuePair<int, Channel>>.Remove( KeyValuePair<int, Channel> item )
		{
			// Closes the channel only if the pair's instance is the one currently open under that
			// ID.
			if( IsChannelOpen( item.Key ) && this[item.Key] == item.Value )
			{
				CloseChannel( item.Key );
				return true;
			}

			return false;
		}

		IEnumerator<KeyValuePair<int, Channel>> IEnumerable<KeyValuePair<int, Channel>>.GetEnumerator()
		{
			using( var enumerator = GetEnumerator() )
			{
				while( enumerator.MoveNext() )
				{
					var channel = enumerator.Current;
					yield return new KeyValuePair<int, Channel>( channel.UniqueID, channel );
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>Returns an enumerator that iterates through the client collection.</summary>
		/// <returns>An enumerator that iterates through the client collection.</returns>
		public IEnumerator<ClientChannel> GetEnumerator()
		{
			// Enumeration is delegated to the derived class.
			return GetClientChannelEnumerator();
		}

		int IChannelManager<ClientChannel>.Count
		{
			get { return ChannelCount; }
		}

		ClientChannel IChannelManager<ClientChannel>.Open( int id, TransmitMode mode, int priority )
		{
			return OpenChannel( id, mode, priority );
		}

		ClientChannel IChannelManager<ClientChannel>.Open( TransmitMode mode, int priority )
		{
			return OpenChannel( mode, priority );
		}

		void IChannelManager<ClientChannel>.Close( int id )
		{
			CloseChannel( id );
		}

		void IChannelManager<ClientChannel>.CloseAll()
		{
			CloseAllChannels();
		}

		bool IChannelManager<ClientChannel>.IsOpen( int id )
		{
			return IsChannelOpen( id );
		}

		void IDictionary<int, ClientChannel>.Add( int key, ClientChannel value )
		{
			// Refused, since channels are created by OpenChannel.
			throw new NotSupportedException();
		}

		bool IDictionary<int, ClientChannel>.ContainsKey( int key )
		{
			return IsChannelOpen( key );
		}

		ICollection<int> IDictionary<int, ClientChannel>.Keys
		{
			get { return _keys; }
		}

		bool IDictionary<int, ClientChannel>.Remove( int key )
		{
			if( !IsChannelOpen( key ) )
				return false;
			else
			{
				CloseChannel( key );
				return true;
			}
		}

		bool IDictionary<int, ClientChannel>.TryGetValue( int key, out ClientChannel value )
		{
			if( IsChannelOpen( key ) )
			{
				value = this[key];
				return true;
			}
			else
			{
				value = null;
				return false;
			}
		}

		ICollection<ClientChannel> IDictionary<int, ClientChannel>.Values
		{
			get { return _clientChannels; }
		}

		ClientChannel IDictionary<int, ClientChannel>.this[int key]
		{
			get { return this[key]; }
			set { throw new NotSupportedException(); }
		}

		void ICollection<KeyValuePair<int, ClientChannel>>.Add( KeyValuePair<int, ClientChannel> item )
		{
			throw new NotSupportedException();
		}

		void ICollection<KeyValuePair<int, ClientChannel>>.Clear()
		{
			// Closing all channels empties the collection.
			CloseAllChannels();
		}

		bool ICollection<KeyValuePair<int, ClientChannel>>.Contains( KeyValuePair<int, ClientChannel> item )
		{
			return IsChannelOpen( item.Key ) && this[item.Key] == item.Value;
		}

		void ICollection<KeyValuePair<int, ClientChannel>>.CopyTo( KeyValuePair<int, ClientChannel>[] array, int arrayIndex )
		{
			int i = arrayIndex;
			foreach( var channel in this )
			{
				array[i] = new KeyValuePair<int, ClientChannel>( channel.UniqueID, channel );
				i++;
			}
		}

		int ICollection<KeyValuePair<int, ClientChannel>>.Count
		{
			get { return ChannelCount; }
		}

		bool ICollection<KeyValuePair<int, ClientChannel>>.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<KeyValuePair<int, ClientChannel>>.Remove( KeyValuePair<int, ClientChannel> item )
		{
			if( IsChannelOpen( item.Key ) && this[item.Key] == item.Value )
			{
				CloseChannel( item.Key );
				return true;
			}

			return false;
		}

		IEnumerator<KeyValuePair<int, ClientChannel>> IEnumerable<KeyValuePair<int, ClientChannel>>.GetEnumerator()
		{
			using( var enumerator = GetEnumerator() )
			{
				while( enumerator.MoveNext() )
				{
					var channel = enumerator.Current;
					yield return new KeyValuePair<int, ClientChannel>( channel.UniqueID, channel );
				}
			}
		}

		/// <summary>
		/// Gets the client channel that is associated with a specific channel ID.
		/// </summary>
		/// <param name="id">The channel ID.</param>
		/// <returns>The channel associated with the channel ID.</returns>
		protected abstract ClientChannel GetClientChannelByID( int id );

		/// <summary>
		/// Gets an enumerator that iterates through all of the channels in this collection.
		/// </summary>
		/// <returns>An enumerator that iterates through all of the channels in this collection.</returns>
		protected abstract IEnumerator<ClientChannel> GetClientChannelEnumerator();

		/// <summary>
		/// Attempts to open a new client channel with the specified ID, mode, and priority.
		/// </summary>
		/// <param name="id">The ID for the new channel.</param>
		/// <param name="mode">The TransmitMode of the new channel.</param>
		/// <param name="priority">The priority of the new channel.</param>
		/// <returns>The new channel instance.</returns>
		/// <exception cref="System.ArgumentException">A channel already exists with the specified ID.</exception>
		protected abstract ClientChannel OpenClientChannel( int id, TransmitMode mode, int priority );

		/// <summary>
		/// Disconnected is raised with no lock or copy of the delegate, so subscribers must not be
		/// removed concurrently with this call.
		/// </summary>
		internal virtual void InvokeDisconnected( DisconnectionCause cause, byte[] data )
		{
			if( Disconnected != null )
			{
				// The data passed by the disconnecting side reaches handlers unchanged.
				Disconnected( this, new DisconnectedEventArgs( cause, data ) );
			}
		}
	}
}
