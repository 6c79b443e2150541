/*
 * Tree node with a draw-everything flag and up to two child nodes of the same kind.
 */
namespace Halfling.Game.Maps
{
    public class MapDrawInfo
    {
        internal bool drawAll = false;

        internal MapDrawInfo child1 = null;
        internal MapDrawInfo child2 = null;
    }
}
