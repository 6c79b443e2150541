namespace TankyTank.Game.Maps {
    using Halfling.Serialization;

    [AutoSerializable]
    internal class MapInit {
        [Serial]
        public readonly int[][,]  Map;//2d array of int's, one value for each type of thing the mapmaker selected per layer
        [Serial]
        public readonly MapDoodad[] MapDoodads;
        [Serial]
        public readonly MapRoof[] MapRoofs;
        [Serial]
        public readonly string MapFilename;

        public MapInit(int[][,] map, MapDoodad[] mapDoodads, MapRoof[] mapRoofs, string mapFilename) {
            // Clone is shallow: the outer arrays are copied, but the inner [,] layers and the
            // array elements are shared with the caller.
            Map = (int[][,])map.Clone();
            MapDoodads = (MapDoodad[])mapDoodads.Clone();
            MapRoofs = (MapRoof[])mapRoofs.Clone();
            MapFilename = mapFilename;
        }

    }
}
