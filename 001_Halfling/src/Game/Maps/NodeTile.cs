/*
 * Value struct grouping a tile's rectangle, type key and visibility flag, all three set together
 * by its constructor.
 */
using Halfling.Geometry.Dim2;

namespace Halfling.Game.Maps
{
    internal struct NodeTile<TKey> where TKey : struct
    {
        public Rect Position;
        public TKey Type;
        public bool Visible;

        public NodeTile(Rect pos, TKey type, bool visible)
            : this()
        {
            Position = pos;
            Type = type;
            Visible = visible;
        }
    }
}
