namespace TankyTank.Game.Players
{
    /// <summary>
    /// The server's player, which also keeps the tank type the player asked for.
    /// </summary>
    class ServerPlayer : Player
    {
        public ServerPlayer(PlayerInit init)
            : base(init)
        {
            PreferredTank = -1;
        }

        /// <summary>
        /// An index into the rules' tanks; -1 means no preference, and the mode picks one at
        /// random.
        /// </summary>
        public int PreferredTank { get; set; }
    }
}
