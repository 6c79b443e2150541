using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>
	/// Opens, closes and looks up channels by ID.
	/// </summary>
	/// <typeparam name="T">The type of channel managed.</typeparam>
	public interface IChannelManager<T> : IDictionary<int, T>, IEnumerable<T> where T : Channel
	{
		/// <summary>Gets the open channel with the specified ID.</summary>
		new T this[int id] { get; }

		/// <summary>Gets the number of open channels.</summary>
		new int Count { get; }

		/// <summary>Opens a channel with the specified ID, mode and priority.</summary>
		T Open( int id, TransmitMode mode, int priority );

		/// <summary>Opens a channel with an unused ID and the specified mode and priority.</summary>
		T Open( TransmitMode mode, int priority );

		/// <summary>Closes the channel with the specified ID.</summary>
		void Close( int id );

		/// <summary>Closes all open channels.</summary>
		void CloseAll();

		/// <summary>Determines whether a channel with the specified ID is open.</summary>
		bool IsOpen( int id );
	}
}
