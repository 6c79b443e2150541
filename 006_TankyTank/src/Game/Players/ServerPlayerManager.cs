using System;

namespace TankyTank.Game.Players
{
    /// <summary>
    /// Player manager that tells the clients about every player that joins or leaves.
    /// </summary>
    class ServerPlayerManager : PlayerManager
    {
        private ServerGame game;

        public ServerPlayerManager(ServerGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// The player is added before the join is sent, so it exists locally when the message
        /// goes out.
        /// </summary>
        public override void Join(PlayerInit init)
        {
            base.Join(init);
            game.SendPlayerJoin(init);
        }

        public override void Leave(int id)
        {
            base.Leave(id);
            game.SendPlayerLeave(id);
        }

        public new ServerPlayer this[int id]
        {
            get { return (ServerPlayer)base[id]; }
        }

        /// <summary>
        /// Players that are not AI; the mode's player limit counts only these.
        /// </summary>
        public int GetHumanCount()
        {
            int count = 0;
            foreach (Player player in this)
                if (!player.IsAI)
                    count++;
            return count;
        }

        public bool ExistsNamed(string name)
        {
            foreach (Player player in this)
                if (String.Equals(player.Name, name, StringComparison.Ordinal))
                    return true;
            return false;
        }

        protected override Player makePlayer(PlayerInit init)
        {
            return new ServerPlayer(init);
        }
    }
}
