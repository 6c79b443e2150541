namespace TankyTank.Game.Players
{
    /// <summary>
    /// Player manager that shows a message for every player that joins or leaves after the
    /// client has started.
    /// </summary>
    class ClientPlayerManager : PlayerManager
    {
        private ClientGame game;

        public ClientPlayerManager(ClientGame game)
        {
            this.game = game;
        }

        public override void Join(PlayerInit init)
        {
            base.Join(init);
            game.Messages.ShowPlayerJoin(init);
        }

        /// <summary>
        /// The player is looked up before it is removed, so the message can still name it.
        /// </summary>
        public override void Leave(int id)
        {
            Player player = this[id];
            base.Leave(id);
            game.Messages.ShowPlayerLeave(player);
        }
    }
}
