using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Network
{
	/// <summary>
	/// Provides functionality for opening and closing BroadcastChannels.
	/// </summary>
	public abstract class Broadcaster : IChannelManager<Channel>, IChannelManager<BroadcastChannel>
	{
		readonly DictionaryBase<int, Channel>.KeysCollection      _keys;
		readonly DictionaryBase<int, Channel>.ValuesCollection    _channels;
		readonly DictionaryBase<int, BroadcastChannel>.ValuesCollection    _broadcastChannels;

		/// <summary>Initializes an instance of the Broadcaster class.</summary>
		/// <param name="mes">The Messenger instance that owns the broadcaster.</param>
		protected Broadcaster( NetworkMessenger mes )
		{
			Messenger = mes;
			_keys = new DictionaryBase<int, Channel>.KeysCollection( this );
			_channels = new DictionaryBase<int, Channel>.ValuesCollection( this );
			_broadcastChannels = new DictionaryBase<int, BroadcastChannel>.ValuesCollection( this );
		}

		/// <summary>Gets the BroadcastChannel with the specified ID.</summary>
		/// <param name="id">The ID of the BroadcastChannel to get.</param>
		/// <returns>The BroadcastChannel with the specified ID.</returns>
		public abstract BroadcastChannel this[int id] { get; }

		/// <summary>Gets the number of open broadcast channels.</summary>
		public abstract int ChannelCount { get; }

		/// <summary>Gets the Messenger instance that owns the Broadcaster.</summary>
		public NetworkMessenger Messenger { get; private set; }

		/// <summary>Attempts to open a new channel with the specified ID and priority.</summary>
		/// <param name="id">The ID for the new channel.</param>
		/// <param name="priority">The priority of the new channel.</param>
		/// <returns>A BroadcastChannel that can be used to send and receive the broadcasted messages.</returns>
		/// <remarks>
		/// <para>
		/// This is a shortcut for <see cref="OpenChannel(int,int,int)"/> that uses Messenger's <see cref="Messenger.Port"/>.
		/// </para>
		/// </remarks>
		public BroadcastChannel OpenChannel( int id, int priority )
		{
			return OpenChannel( id, Messenger.Port, priority );
		}

		/// <summary>Attempts to open a new channel with a unique ID and the specified priority.</summary>
		/// <param name="priority">The priority of the new channel.</param>
		/// <returns>A BroadcastChannel that can be used to send and receive the broadcasted messages.</returns>
		/// <remarks>
		/// <para>
		/// This is a shortcut for <see cref="OpenChannel(int,int,int)"/> that uses Messenger's <see cref="Messenger.Port"/> and a unique ID.
		/// </para>
		/// </remarks>
		public BroadcastChannel OpenChannel( int priority )
		{
			return OpenChannel( GetAvailableID(), Messenger.Port, priority );
		}

		/// <summary>Attempts to open a new channel with the specified ID on the Messenger's port, with priority 0.</summary>
		/// <param name="id">The ID for the new channel.</param>
		/// <param name="mode">Must be <see cref="TransmitMode.Untracked"/>.</param>
		/// <exception cref="System.ArgumentException"><paramref name="mode"/> is not Untracked.</exception>
		public BroadcastChannel OpenChannel( int id, TransmitMode mode )
		{
			if( mode != TransmitMode.Untracked )
				throw new System.ArgumentException( "BroadcastChannels must use the Untracked TransmitMode." );
			return OpenChannel( id, 0 );
		}

		/// <summary>Closes all open BroadcastChannels.</summary>
		public void CloseAllChannels()
		{
			// Closing a channel may remove it from the collection being enumerated, so the loop
			// runs over a snapshot list instead.
			foreach( var channel in new List<BroadcastChannel>( this ) )
				channel.Close();
		}

		/// <summary>Attempts to open a new channel with the specified ID and port.</summary>
		/// <param name="id">The ID for the new channel.</param>
		/// <param name="port">The port from which messages should be broadcasted.</param>
		/// <param name="priority">The priority of the new channel.</param>
		/// <returns>A BroadcastChannel that can be used to send and receive the broadcasted messages.</returns>
		/// <exception cref="System.ArgumentException">A channel already exists with the specified ID or port.</exception>
		public abstract BroadcastChannel OpenChannel( int id, int port, int priority );

		/// <summary>Closes the BroadcastChannel with the specified ID.</summary>
		/// <param name="id">The ID of the BroadcastChannel to close.</param>
		/// <exception cref="System.ArgumentException">No BroadcastChannel exists with the specified ID.</exception>
		public abstract void CloseChannel( int id );

		/// <summary>Determines whether a BroadcastChannel with the specified ID exists.</summary>
		/// <param name="id">The ID to check for a BroadcastChannel.</param>
		/// <returns>True if a BroadcastChannel with the specified ID exists; false, otherwise.</returns>
		public abstract bool IsChannelOpen( int id );

		/// <summary>Returns an enumerator that iterates through the open BroadcastChannels.</summary>
		/// <returns>An enumerator that iterates through the open BroadcastChannels.</returns>
		public abstract IEnumerator<BroadcastChannel> GetEnumerator();

		/// <summary>Finds the next ID which does not have a BroadcastChannel assigned to it.</summary>
		/// <returns>An unused ID.</returns>
		/// <exception cref="System.InvalidOperationException">All possible channel ID's are already in use.</exception>
		public int GetAvailableID()
		{
			// Scans upward from int.MinValue and returns the first ID with no open channel, so the
			// first call on an empty broadcaster yields int.MinValue.
			for( int id = int.MinValue; id <= int.MaxValue; id++ )
			{
				if( !IsChannelOpen( id ) )
				{
					return id;
				}
			}

			// The count in the message is uint.MaxValue, the number of int IDs less one.
			throw new System.InvalidOperationException( "The maximum number of broadcast channels (" + uint.MaxValue + ") are already open." );
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator<Channel> IEnumerable<Channel>.GetEnumerator()
		{
			// Re-yields each BroadcastChannel as a Channel, because IEnumerator<BroadcastChannel>
			// cannot be returned where IEnumerator<Channel> is expected.
			foreach( var channel in this )
				yield return channel;
		}
		Channel IChannelManager<Channel>.this[int id]
		{
			get { return this[id]; }
		}
		/// <summary>
		/// Broadcast channels accept only the Untracked mode. Any other mode throws before a
		/// channel is opened.
		/// </summary>
		Channel IChannelManager<Channel>.Open( int id, TransmitMode mode, int priority )
		{
			// The two-argument OpenChannel uses the Messenger's port.
			if( mode == TransmitMode.Untracked )
				return OpenChannel( id, priority );
			else
				throw new System.ArgumentException( "BroadcastChannels must use the Untracked TransmitMode." );
		}
		/// <summary>
		/// Like the overload above, but the ID comes from GetAvailableID.
		/// </summary>
		Channel IChannelManager<Channel>.Open( TransmitMode mode, int priority )
		{
			if( mode == TransmitMode.Untracked )
				return OpenChannel( priority );
			else
				throw new System.ArgumentException( "BroadcastChannels must use the Untracked TransmitMode." );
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

		/// <summary>
		/// Channels are created only through OpenChannel, so adding an existing instance is
		/// refused.
		/// </summary>
		void IDictionary<int, Channel>.Add( int key, Channel value )
		{
			throw new System.NotSupportedException();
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
		/// Removing a key closes the channel. It returns false rather than throwing when the ID is
		/// not open.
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
				// The indexer is reached only after IsChannelOpen, so a missing ID gives null and
				// false rather than an exception.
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
			// Assigning a channel to an ID is not supported. Entries come only from OpenChannel.
			set { throw new System.NotSupportedException(); }
		}

		void ICollection<KeyValuePair<int, Channel>>.Add( KeyValuePair<int, Channel> item )
		{
			throw new System.NotSupportedException();
		}

		void ICollection<KeyValuePair<int, Channel>>.Clear()
		{
			// Clearing the dictionary view closes every channel.
			CloseAllChannels();
		}

		bool ICollection<KeyValuePair<int, Channel>>.Contains( KeyValuePair<int, Channel> item )
		{
			// A pair matches only when the ID is open and maps to the same instance by reference.
			return IsChannelOpen( item.Key ) && this[item.Key] == item.Value;
		}

		/// <summary>
		/// The array must have room for ChannelCount entries from arrayIndex on. Each key is the
		/// channel's UniqueID.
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
			// Reports false because Remove and Clear work by closing channels, even though Add is
			// not supported.
			get { return false; }
		}

		bool ICollection<KeyValuePair<int, Channel>>.Remove( KeyValuePair<int, Channel> item )
		{
			// The channel is closed only if the pair's instance is still the one open under that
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
			foreach( var channel in this )
				yield return new KeyValuePair<int, Channel>( channel.UniqueID, channel );
		}

		int IChannelManager<BroadcastChannel>.Count
		{
			get { return ChannelCount; }
		}

		/// <summary>
		/// This is the same Untracked-only rule as the Channel-typed Open.
		/// </summary>
		BroadcastChannel IChannelManager<BroadcastChannel>.Open( int id, TransmitMode mode, int priority )
		{
			if( mode == TransmitMode.Untracked )
				return OpenChannel( id, priority );
			else
				throw new System.ArgumentException( "BroadcastChannels must use the Untracked TransmitMode." );
		}

		/// <summary>
		/// The ID comes from GetAvailableID.
		/// </summary>
		BroadcastChannel IChannelManager<BroadcastChannel>.Open( TransmitMode mode, int priority )
		{
			if( mode == TransmitMode.Untracked )
				return OpenChannel( priority );
			else
				throw new System.ArgumentException( "BroadcastChannels must use the Untracked TransmitMode." );
		}

		void IChannelManager<BroadcastChannel>.Close( int id )
		{
			CloseChannel( id );
		}

		void IChannelManager<BroadcastChannel>.CloseAll()
		{
			CloseAllChannels();
		}

		bool IChannelManager<BroadcastChannel>.IsOpen( int id )
		{
			return IsChannelOpen( id );
		}

		/// <summary>
		/// Refused, as in the Channel view.
		/// </summary>
		void IDictionary<int, BroadcastChannel>.Add( int key, BroadcastChannel value )
		{
			throw new System.NotSupportedException();
		}

		bool IDictionary<int, BroadcastChannel>.ContainsKey( int key )
		{
			return IsChannelOpen( key );
		}

		ICollection<int> IDictionary<int, BroadcastChannel>.Keys
		{
			get { return _keys; }
		}

		/// <summary>
		/// Closes the channel. It returns false when the ID is not open.
		/// </summary>
		bool IDictionary<int, BroadcastChannel>.Remove( int key )
		{
			if( !IsChannelOpen( key ) )
				return false;
			else
			{
				CloseChannel( key );
				return true;
			}
		}

		bool IDictionary<int, BroadcastChannel>.TryGetValue( int key, out BroadcastChannel value )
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

		ICollection<BroadcastChannel> IDictionary<int, BroadcastChannel>.Values
		{
			get { return _broadcastChannels; }
		}

		/// <summary>
		/// Read-only through this view. The setter always throws.
		/// </summary>
		BroadcastChannel IDictionary<int, BroadcastChannel>.this[int key]
		{
			get { return this[key]; }
			set { throw new System.NotSupportedException(); }
		}

		void ICollection<KeyValuePair<int, BroadcastChannel>>.Add( KeyValuePair<int, BroadcastChannel> item )
		{
			throw new System.NotSupportedException();
		}

		void ICollection<KeyValuePair<int, BroadcastChannel>>.Clear()
		{
			// Closes all broadcast channels.
			CloseAllChannels();
		}

		bool ICollection<KeyValuePair<int, BroadcastChannel>>.Contains( KeyValuePair<int, BroadcastChannel> item )
		{
			return IsChannelOpen( item.Key ) && this[item.Key] == item.Value;
		}

		/// <summary>
		/// The array needs room for ChannelCount entries starting at arrayIndex.
		/// </summary>
		void ICollection<KeyValuePair<int, BroadcastChannel>>.CopyTo( KeyValuePair<int, BroadcastChannel>[] array, int arrayIndex )
		{
			int i = arrayIndex;
			foreach( var channel in this )
			{
				array[i] = new KeyValuePair<int, BroadcastChannel>( channel.UniqueID, channel );
				i++;
			}
		}

		int ICollection<KeyValuePair<int, BroadcastChannel>>.Count
		{
			get { return ChannelCount; }
		}

		bool ICollection<KeyValuePair<int, BroadcastChannel>>.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Closes the channel only when the open instance under that ID is the given one.
		/// </summary>
		bool ICollection<KeyValuePair<int, BroadcastChannel>>.Remove( KeyValuePair<int, BroadcastChannel> item )
		{
			if( IsChannelOpen( item.Key ) && this[item.Key] == item.Value )
			{
				CloseChannel( item.Key );
				return true;
			}

			return false;
		}

		IEnumerator<KeyValuePair<int, BroadcastChannel>> IEnumerable<KeyValuePair<int, BroadcastChannel>>.GetEnumerator()
		{
			foreach( var channel in this )
				yield return new KeyValuePair<int, BroadcastChannel>( channel.UniqueID, channel );
		}
	}
}
