using System.Linq;

namespace TankyTank
{
    /// <summary>
    /// Identifiers for various channels.
    /// </summary>
    public enum ChannelID
    {
        /// <summary>
        /// Channel for client chat.
        /// </summary>
		LobbyChat = 0,

        /// <summary>
        /// Channel used when a player joins from the client's point of view.
        /// </summary>
        LobbyPlayerJoin,
        
        /// <summary>
        /// Channel used when a player leaves from the client's point of view.
        /// </summary>
        LobbyPlayerLeave,

        /// <summary>
        /// Members after LobbyChat take implicit values counting from zero, so inserting or
        /// reordering entries shifts the channel numbers both ends must agree on.
        /// </summary>
        LobbyPlayerRename,

        /// <summary>
        /// Channel for lobby updates.
        /// </summary>
        LobbyRefresh,

        /// <summary>
        /// Starts a game.
        /// </summary>
        LobbyGameStart,

        /// <summary>
        /// Ends a game.
        /// </summary>
        LobbyGameEnd,

        /// <summary>
        /// Starts opening a port.
        /// </summary>
        LobbyOpenPort,

        /// <summary>
        /// Finishes hosting a game.
        /// </summary>
        LobbyHostingStarted,
        
        /// <summary>
        /// Normal update channel.
        /// </summary>
        Update,

        /// <summary>
        /// Turret update channel.
        /// </summary>
        TurretUpdate,

        /// <summary>
        /// The in-game chat channel.
        /// </summary>
        Chat
    }
}
