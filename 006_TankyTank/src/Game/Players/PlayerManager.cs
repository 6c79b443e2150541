using System;
using System.Collections.Generic;

namespace TankyTank.Game.Players
{
    /// <summary>
    /// Owns the players of a game, keyed by UniqueID and enumerated in the order they joined.
    /// Subclasses announce joins and leaves.
    /// </summary>
    class PlayerManager : IPlayers, IEnumerable<IPlayer>, IEnumerable<Player>
    {
        private Dictionary<int, Player> players = new Dictionary<int, Player>();
        private List<Player> order = new List<Player>();

        /// <summary>
        /// Throws if a player with the same ID is already in the game.
        /// </summary>
        public virtual void Join(PlayerInit init)
        {
            add(init);
        }

        /// <summary>
        /// Throws if no player has this ID.
        /// </summary>
        public virtual void Leave(int id)
        {
            Player player;
            if (!players.TryGetValue(id, out player))
                throw new InvalidOperationException("Player '" + id + "' does not exist.");
            players.Remove(id);
            order.Remove(player);
        }

        /// <summary>
        /// Fills in players that are already in the game, without announcing them.
        /// </summary>
        public void AddRange(IEnumerable<PlayerInit> inits)
        {
            foreach (PlayerInit init in inits)
                add(init);
        }

        public PlayerInit[] GetInitData()
        {
            List<PlayerInit> initList = new List<PlayerInit>(Count);
            foreach (Player player in this)
                initList.Add(player.GetInitData());
            return initList.ToArray();
        }

        public bool Exists(int id)
        {
            return players.ContainsKey(id);
        }

        public int Count { get { return players.Count; } }

        public Player this[int id]
        {
            get
            {
                Player player;
                if (!players.TryGetValue(id, out player))
                    throw new KeyNotFoundException("Player '" + id + "' does not exist.");
                return player;
            }
        }
        IPlayer IPlayers.this[int id] { get { return this[id]; } }

        public IEnumerator<Player> GetEnumerator()
        {
            return order.GetEnumerator();
        }

        IEnumerator<IPlayer> IEnumerable<IPlayer>.GetEnumerator()
        {
            foreach (Player player in this)
                yield return player;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Subclasses override this to build their own Player type.
        /// </summary>
        protected virtual Player makePlayer(PlayerInit init)
        {
            return new Player(init);
        }

        private void add(PlayerInit init)
        {
            if (players.ContainsKey(init.PlayerID))
                throw new InvalidOperationException("Player '" + init.PlayerID + "' already exists.");

            Player player = makePlayer(init);
            players.Add(init.PlayerID, player);
            order.Add(player);
        }
    }
}
