/*
 * Server-side roof that keeps its ServerGame and exposes its group as a ServerRoofGroup by casting
 * the base group, which fails if that group is another type.
 */
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;

using TankyTank.Game.Maps;

namespace TankyTank.Game.Roofs
{
    class ServerRoof : Roof
    {
        private ServerGame game;


        public ServerRoof(ServerGame game, MapRoof mr)
            : base(game, mr)
        {
            this.game = game;
        }

        public new ServerRoofGroup Group { get { return (ServerRoofGroup)base.Group; } }
    }
}
