/*
 * A read-only pair of a layer index and a name, both written and read through automatic
 * serialization.
 */
using Halfling.Game.Maps;
using Halfling.Game.Maps.Terrain;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;

namespace TankyTank.Game.Maps
{
    [AutoSerializable]
    internal struct AssociatedTile
    {
        [Serial]
        public readonly int Layer;

        [Serial]
        public readonly string Name;
    }
}
