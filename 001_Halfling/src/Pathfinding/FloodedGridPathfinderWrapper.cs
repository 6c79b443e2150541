/*
 * Puts a quick reachability check in front of another grid pathfinder. The flood grid, indexed by
 * whole-map coordinates, gives every passable cell the index of its connected region and 0 to
 * blocked cells. Searches between cells of different regions are therefore answered with null
 * without running the inner search.
 */
using System.Drawing;

namespace Halfling.Pathfinding
{
    public class FloodedGridPathfinderWrapper : IPathfinder<Point>
    {
        private readonly IPathfinder<Point> _pathfinder;
        private readonly short[,] _flood;

        public bool DidReachMaxIterations { get; private set; }

        public FloodedGridPathfinderWrapper(short[,]floodGrid, IPathfinder<Point> pathfinder)
        {
            _flood = floodGrid;
            _pathfinder = pathfinder;
        }

        public IPath<Point> FindShortestPath(Point start, Point end, int maxIterations = int.MaxValue)
        {
            // Reset on every call so a rejected search never reports the previous search's flag.
            DidReachMaxIterations = false;
            if (!CheckPathExists(start, end))
            {
                return null;
            }
            var result = _pathfinder.FindShortestPath(start, end, maxIterations);
            DidReachMaxIterations = _pathfinder.DidReachMaxIterations;
            return result;
        }

        public bool CheckPathExists(Point start, Point end)
        {
            // Start must be passable (index nonzero) and share its region index with end; a
            // blocked end has index 0 and so never matches.
            return
                _flood[start.X, start.Y] != 0 &&
                _flood[start.X, start.Y] == _flood[end.X, end.Y];
        }
    }
}
