namespace TankyTank
{
	/// <summary>
	/// Indicates the type of multiplayer host/join used.
	/// </summary>
	enum MultiplayerMode
	{
		/// <summary>
		/// Multiplayer mode using the matchmaking servers.
		/// </summary>
		Internet,

		/// <summary>
		/// Multiplayer mode using LAN broadcasts to find matches.
		/// </summary>
		LAN,

		/// <summary>
		/// Multiplayer mode using the host's IP address to find matches.
		/// </summary>
		DirectConnect,
	}
}
