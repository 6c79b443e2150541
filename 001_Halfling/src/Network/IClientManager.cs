using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>
	/// Looks up and disconnects connected clients by ID.
	/// </summary>
	/// <typeparam name="T">The type of client managed.</typeparam>
	public interface IClientManager<T> : IEnumerable<T> where T : Client
	{
		/// <summary>Gets the number of connected clients.</summary>
		int Count { get; }

		/// <summary>Gets the connected client with the specified ID.</summary>
		T this[int id] { get; }

		/// <summary>Disconnects the client with the specified ID.</summary>
		void Disconnect( int id );

		/// <summary>Disconnects all clients.</summary>
		void DisconnectAll();

		/// <summary>Determines whether the client with the specified ID is connected.</summary>
		bool IsConnected( int id );
	}
}
