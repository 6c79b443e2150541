namespace TankyTank
{
    /// <summary>
    /// The priority of a message for the networking layer.
    /// </summary>
    public enum Priority
    {
        /// <summary>
        /// Critical update channel.
        /// </summary>
        CriticalUpdate = 100,

        /// <summary>
        /// Turret update channel.
        /// </summary>
        TurretUpdate = 50,


        /// <summary>
        /// Lobby message priority.
        /// </summary>
        Lobby = 0,


        /// <summary>
        /// Connection request priority.
        /// </summary>
        ConnectionRequest = int.MaxValue,

        /// <summary>
        /// Connection accept priority.
        /// </summary>
        ConnectionAccept = 0,
		
        /// <summary>
        /// Connection denial priority.
        /// </summary>
        ConnectionDeny = 0,

        /// <summary>
        /// Disconnection priority.
        /// </summary>
        Disconnection = int.MaxValue,


        /// <summary>
        /// Client Chat priority.
        /// </summary>
        Chat = int.MinValue,
    }
}
