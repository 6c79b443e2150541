/*
 * Keeps the server's tanks, sends each spawn or drop to clients after changing the local set, and
 * builds ServerTank objects for it.
 */
namespace TankyTank.Game.Tanks
{
    class ServerTankManager : TankManager
    {
        private ServerGame game;
        
        public ServerTankManager(ServerGame game)
            : base(game)
        {
            this.game = game;
        }

        public void Create(TankInit init)
        {
            Add(init);
            game.SendTankSpawn(init);
        }
        
        public void Destroy(int id)
        {
            Remove(id);
            game.SendTankDrop(id);
        }

        public new ServerTank this[int id]
        {
            // Because of the as cast, a tank that is not a ServerTank is returned as null.
            get { return base[id] as ServerTank; }
        }

        protected override Tank makeTank(TankInit init)
        {
            return new ServerTank(game, init);
        }
    }
}
