/*
 * Server-side roof manager that makes the base RoofManager build ServerRoof and ServerRoofGroup
 * objects through its factory overrides. It re-exposes the lookups and collections with those
 * server types. The game is stored before init runs because makeRoof and makeGroup pass it to each
 * new roof and group.
 */
namespace TankyTank.Game.Roofs {
    using System.Collections.Generic;


    using TankyTank.Game.Maps;

    class ServerRoofManager : RoofManager {

        private ServerGame game;

        public ServerRoofManager(ServerGame game, IEnumerable<MapRoof> initRoofs)
            : base(game) {
            this.game = game;
            this.init(initRoofs);
        }

        public new ServerRoofGroup GetRoofGroup(Halfling.Geometry.Dim2.Vector point) {
            return (ServerRoofGroup)base.GetRoofGroup(point);
        }

        public IEnumerable<ServerRoof> GetRoofs(Halfling.Geometry.Dim2.Vector point) {
            ServerRoofGroup rg = this.GetRoofGroup(point);
            if (rg != null) {
                return rg.GetRoofs(point);
            }
            // A point outside every roof group yields an empty sequence rather than null.
            return new Halfling.Collections.EmptyEnumerable<ServerRoof>();
        }

        public new IEnumerable<ServerRoof> Roofs {
            get {
                // The foreach casts each base roof to ServerRoof, so a non-server roof would throw
                // here.
                foreach (ServerRoof roof in base.Roofs) {
                    yield return roof;
                }
            }
        }


        public new IEnumerable<ServerRoofGroup> Groups {
            get {
                foreach (ServerRoofGroup rg in base.Groups) {
                    yield return rg;
                }
            }
        }

        protected override Roof makeRoof(MapRoof mr) {
            return new ServerRoof(this.game, mr);
        }

        protected override RoofGroup makeGroup(Roof roof) {
            return new ServerRoofGroup(this.game, (ServerRoof)roof);
        }

    }
}
