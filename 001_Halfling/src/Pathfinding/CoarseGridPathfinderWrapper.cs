/*
 * Finds grid paths in two levels. The constructor splits the passability grid into coarse cells
 * and flood-fills each cell into contiguous regions. It puts one CoarseNode in each region and
 * links the nodes of neighbouring cells, using edge costs from a local A* search over the two
 * cells. FindShortestPath maps start and end to their region nodes, searches that coarse graph
 * with the injected coarse pathfinder, and hands the result to Path. Path then plans the fine
 * route lazily, running one short grid search toward a coarse node a little ahead and planning
 * again as the walker moves into new coarse cells. The coarse graph is built only in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling.Geometry.Dim2;

namespace Halfling.Pathfinding
{
    public class CoarseGridPathfinderWrapper : IPathfinder<Point>
    {
        /// <summary>
        /// Walks a route one cell at a time by chaining grid paths. _gridPath covers the stretch
        /// toward the current coarse target, _coarsePath.CurrentNode. A new grid path is requested
        /// from the owner's grid pathfinder whenever the coarse path advances, and once the coarse
        /// path is finished the last stretch goes straight to _end.
        /// </summary>
        public class Path : IPath<Point>
        {
            private readonly CoarseGridPathfinderWrapper _owner;
            private readonly IPath<CoarseNode> _coarsePath;
            private readonly Point _end;
            /// <summary>
            /// The coarse node most recently advanced past; its coarse cell still counts as reached
            /// when GetNextCell decides whether to advance again.
            /// </summary>
            private CoarseNode _prevCoarseNode;
            private IPath<Point> _gridPath;
            public Point CurrentCell
            {
                get
                {
                    // _gridPath is null when the grid pathfinder found no route for the current
                    // stretch, and the position is then reported as an InconsistentGridException.
                    if (_gridPath != null)
                    {
                        return _gridPath.CurrentNode;
                    }
                    else
                    {
                        throw new InconsistentGridException();
                    }
                }
            }

            /// <summary>
            /// Grows by each grid path's change in CurrentLength per step, so replacing _gridPath
            /// with a fresh search does not reset or jump the running total.
            /// </summary>
            public double CurrentLength { get; private set; }

            public bool IsFinished
            {
                // True only once the coarse path is exhausted and the final stretch, planned
                // straight to _end, has been walked to its last cell.
                get { return _coarsePath.IsFinished && _gridPath.IsFinished; }
            }

            Point IPath<Point>.CurrentNode
            {
                get { return CurrentCell; }
            }

            internal Path(CoarseGridPathfinderWrapper owner, Point start, Point end, IPath<CoarseNode> coarsePath)
            {
                _owner = owner;
                _coarsePath = coarsePath;
                _end = end;

                // The first couple of cells in the coarse path might not be readily distinguishable from the start point,
                // so skip them, and find the path to the second relevant coarse node.
                _prevCoarseNode = _coarsePath.CurrentNode;
                // Skips at most two coarse nodes. With coarse path A,B,C,D the loop leaves
                // _prevCoarseNode at B and the target at C. With A,B it stops on B, the coarse
                // path is finished, and the first stretch is planned straight to end.
                for (int i = 0; i < 2 && !_coarsePath.IsFinished; i++)
                {
                    _prevCoarseNode = _coarsePath.CurrentNode;
                    _coarsePath.GetNextNode();
                }
                if (_coarsePath.IsFinished)
                {
                    _gridPath = _owner._gridPathfinder.FindShortestPath(start, end);
                }
                else
                {
                    _gridPath = _owner._gridPathfinder.FindShortestPath(start, _coarsePath.CurrentNode.Location);
                }
            }

            Point IPath<Point>.GetNextNode()
            {
                return GetNextCell();
            }

            /// <summary>
            /// Steps the current grid path once, adds the length of that step, then decides whether
            /// the coarse target must move on and, if so, plans a new stretch from the cell just
            /// reached. Throws InvalidOperationException once IsFinished is true.
            /// </summary>
            public Point GetNextCell()
            {
                if (IsFinished)
                {
                    throw new InvalidOperationException("The path has been finished; there is no next cell to retrieve.");
                }

                double lenBeforeNextMove = _gridPath.CurrentLength;
                _gridPath.GetNextNode();
                double lenAfterNextMove = _gridPath.CurrentLength;

                CurrentLength += lenAfterNextMove - lenBeforeNextMove;

                // Coarse cell coordinates of the new position, compared against the coarse cells
                // of the previous and target nodes below.
                Point coarseLocOfCurCell = _owner.CellToCoarseNode(_gridPath.CurrentNode);

                // Advance the coarse path while the current cell still lies within a coarse node
                // that has already been reached.
                bool advancedCoarsePath = false;
                // There are three reasons to advance. One is that the walker is in the coarse cell
                // of the node just passed. Another is that it is in the coarse cell of the target,
                // so the target moves before its exact location is reached. The last is that the
                // stretch ended with no advance yet, which forces one so a new stretch gets
                // planned. The test is repeated against the updated _prevCoarseNode, so with nodes
                // C,D,E and target C, stepping into C's cell advances to D and then, because the
                // cell now matches C, to E.
                while (!_coarsePath.IsFinished &&
                    (coarseLocOfCurCell == _owner.CellToCoarseNode(_prevCoarseNode.Location) ||
                     coarseLocOfCurCell == _owner.CellToCoarseNode(_coarsePath.CurrentNode.Location) ||
                     (_gridPath.IsFinished && !advancedCoarsePath)))
                {
                    _prevCoarseNode = _coarsePath.CurrentNode;
                    _coarsePath.GetNextNode();
                    advancedCoarsePath = true;
                }
                // Re-planning happens only after an advance, always from the current cell, so the
                // walker never backtracks to a coarse node's exact location.
                if (advancedCoarsePath)
                {
                    if (_coarsePath.IsFinished)
                    {
                        _gridPath = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _end);
                    }
                    else
                    {
                        _gridPath = _owner._gridPathfinder.FindShortestPath(_gridPath.CurrentNode, _coarsePath.CurrentNode.Location);
                    }
                }
                return CurrentCell;
            }
        }

        /// <summary>
        /// Thrown by CurrentCell when no grid path exists for the current stretch; it derives from
        /// InvalidOperationException, so handlers for that type also catch it.
        /// </summary>
        public class InconsistentGridException : InvalidOperationException
        {
            public InconsistentGridException()
                : base()
            {

            }

            public InconsistentGridException(string message)
                : base(message)
            {

            }
        }

        private readonly IPathfinder<Point> _gridPathfinder;
        private readonly IPathfinder<CoarseNode> _coarsePathfinder;
        private readonly Size _coarseCellSize;
        /// <summary>
        /// Indexed [coarse column, coarse row], with one region per coarse cell, including the
        /// partial cells at the right and bottom edges.
        /// </summary>
        private readonly CoarseRegion[,] _coarseRegions;

        /// <summary>
        /// Step costs used by DistanceBetween. The constructor sets them to 1 and about the square
        /// root of 2 before placing nodes, so node placement always uses these defaults; values set
        /// later only change CoarseNode.EstimateDistanceTo.
        /// </summary>
        public double StraightCost { get; set; }
        public double DiagonalCost { get; set; }

        bool IPathfinder<Point>.DidReachMaxIterations
        {
            // This wrapper never caps iterations: maxIterations is ignored and the coarse search
            // runs with int.MaxValue.
            get { return false; }
        }

        /// <summary>
        /// adjacency must have the same dimensions as passability or CreateFloodGrid throws
        /// ArgumentException. Both coarse sizes must be nonzero, because they are integer divisors.
        /// gridPathfinder works in whole-map cell coordinates, since Path passes absolute cells to
        /// it.
        /// </summary>
        public CoarseGridPathfinderWrapper(bool[,] passability, AdjacencyFlags[,] adjacency, bool diagonalsAllowed,
            Size coarseCellSize, IPathfinder<Point> gridPathfinder, IPathfinder<CoarseNode> coarsePathfinder)
        {
            if (passability == null) { throw new ArgumentNullException("passability"); }

            StraightCost = 1;
            DiagonalCost = 1.41421356;

            _coarseCellSize = coarseCellSize;
            _gridPathfinder = gridPathfinder;
            _coarsePathfinder = coarsePathfinder;

            // Primary goal is to perform a flood fill based on the passability, creating a grid
            // that's coarser than the original passability grid (i.e. larger cells). The cells themselves
            // will then be connected based on their relation to one another.
            // The coarse nodes will be located as close as possible to the center of each contiguous region
            // within the respective cell.
            int numCoarseCols = passability.GetLength(0) / coarseCellSize.Width;
            // Ceiling division. A width of 10 with coarse width 4 gives 10 / 4 = 2, and 2 * 4 = 8
            // < 10, so a third, partial column covers cells 8 and 9.
            if (numCoarseCols * coarseCellSize.Width < passability.GetLength(0))
            {
                ++numCoarseCols;
            }

            int numCoarseRows = passability.GetLength(1) / coarseCellSize.Height;
            if (numCoarseRows * coarseCellSize.Height < passability.GetLength(1))
            {
                ++numCoarseRows;
            }

            _coarseRegions = new CoarseRegion[numCoarseCols, numCoarseRows];

            // Create all of the coarse grid cells' regions first.
            for (int y = 0; y < numCoarseRows; y++)
            {
                for (int x = 0; x < numCoarseCols; x++)
                {
                    _coarseRegions[x, y] = CreateCoarseRegion(x, y, passability, adjacency, diagonalsAllowed);
                }
            }

            // Now go through every coarse grid cell and connect the coarse nodes with those of the other
            // cells.
            for (int y = 0; y < numCoarseRows; y++)
            {
                // Every region must exist before linking starts, because ConnectNodeToNeighbors
                // reads the nodes of the cells to the right and below.
                for (int x = 0; x < numCoarseCols; x++)
                {
                    ConnectNodeToNeighbors(x, y, passability, diagonalsAllowed);
                }
            }
        }

        /// <summary>
        /// Returns the same Path or null as the public overload; maxIterations has no effect.
        /// </summary>
        IPath<Point> IPathfinder<Point>.FindShortestPath(Point start, Point end, int maxIterations)
        {
            return FindShortestPath(start, end);
        }

        /// <summary>
        /// Graph vertex for one contiguous region of one coarse cell, placed at Location in
        /// whole-map cell coordinates. Its edges and their costs live in _neighbors, filled by
        /// TryConnectNodes in both directions at once.
        /// </summary>
        public class CoarseNode : ISelfProvidingNode<CoarseNode>
        {
            private readonly CoarseGridPathfinderWrapper _cgpw;
            private readonly bool _diagonalsAllowed;
            private readonly Dictionary<CoarseNode, double> _neighbors = new Dictionary<CoarseNode,double>();

            internal Point Location { get; private set; }


            internal CoarseNode(CoarseGridPathfinderWrapper cgwp, Point location, bool diagonalsAllowed)
            {
                _cgpw = cgwp;
                Location = location;
                _diagonalsAllowed = diagonalsAllowed;
            }

            internal void AddNeighbor(CoarseNode node, double dist)
            {
                // Dictionary.Add throws ArgumentException if the same neighbour is added twice, so
                // each pair of nodes must be linked only once.
                _neighbors.Add(node, dist);
            }

            IEnumerable<CoarseNode> ISelfProvidingNode<CoarseNode>.GetAdjacentNodes()
            {
                return _neighbors.Keys;
            }

            double ISelfProvidingNode<CoarseNode>.GetDistanceTo(CoarseNode node)
            {
                // Valid only for nodes returned by GetAdjacentNodes; the dictionary indexer throws
                // KeyNotFoundException for any other node.
                return _neighbors[node];
            }

            double ISelfProvidingNode<CoarseNode>.EstimateDistanceTo(CoarseNode node)
            {
                // Heuristic: the grid distance between the two locations with the owner's current
                // StraightCost and DiagonalCost, ignoring walls.
                return _cgpw.DistanceBetween(Location, node.Location, _diagonalsAllowed);
            }
        }

        /// <summary>
        /// Shared adapter that lets a generic pathfinder read CoarseNode edges and estimates
        /// through the nodes themselves.
        /// </summary>
        public static INodeProvider<CoarseNode> CoarseNodeProvider = SelfProvidingNodeProvider<CoarseNode>.Instance;

        /// <summary>
        /// Each point maps to its coarse cell, then to its offset inside that cell, whose flood
        /// index picks the region's node. With 4x4 coarse cells, start (9,5) lies in coarse cell
        /// (2,1) at local offset (1,1). Both points must be passable: index 0 marks blocked cells
        /// and has no entry in Nodes, so the lookup would throw KeyNotFoundException. Returns null
        /// when the coarse search finds no route.
        /// </summary>
        public virtual Path FindShortestPath(Point start, Point end)
        {
            Point startCoords = CellToCoarseNode(start);
            Point endCoords = CellToCoarseNode(end);
            CoarseRegion sRegion = _coarseRegions[startCoords.X, startCoords.Y];
            CoarseRegion eRegion = _coarseRegions[endCoords.X, endCoords.Y];
            Point localSPoint = new Point(start.X - startCoords.X * _coarseCellSize.Width,
                start.Y - startCoords.Y * _coarseCellSize.Height);
            Point localEPoint = new Point(end.X - endCoords.X * _coarseCellSize.Width,
                end.Y - endCoords.Y * _coarseCellSize.Height);
            short sIndex = sRegion.LocalFloodGrid[localSPoint.X, localSPoint.Y];
            short eIndex = eRegion.LocalFloodGrid[localEPoint.X, localEPoint.Y];
            CoarseNode sNode = sRegion.Nodes[sIndex];
            CoarseNode eNode = eRegion.Nodes[eIndex];
            var coarsePath = _coarsePathfinder.FindShortestPath(sNode, eNode, int.MaxValue);

            if (coarsePath != null)
            {
                return new Path(this, start, end, coarsePath);
            }
            return null;
        }

        /// <summary>
        /// Pairs the flood grid of one coarse cell, indexed by offset inside that cell, with the
        /// node for each nonzero flood index.
        /// </summary>
        private class CoarseRegion
        {
            public readonly short[,] LocalFloodGrid;
            public readonly Dictionary<short, CoarseNode> Nodes;

            public CoarseRegion(short[,] localFloodGrid, Dictionary<short, CoarseNode> nodes)
            {
                LocalFloodGrid = localFloodGrid;
                Nodes = nodes;
            }
        }

        private CoarseRegion CreateCoarseRegion(int x, int y, bool[,] passability, AdjacencyFlags[,] adjacency, bool diagonalsAllowed)
        {
            var nodes = new Dictionary<short, CoarseNode>();
            IntRect rect = new IntRect(x * _coarseCellSize.Width, y * _coarseCellSize.Height,
                _coarseCellSize.Width, _coarseCellSize.Height);
            // Clips the last column and row to the map, so an edge cell can be smaller than
            // _coarseCellSize and its LocalFloodGrid has those smaller dimensions.
            if (rect.Right > passability.GetLength(0))
            {
                rect.Right = passability.GetLength(0);
            }
            if (rect.Bottom > passability.GetLength(1))
            {
                rect.Bottom = passability.GetLength(1);
            }
            // The flood fill stays inside rect, so two parts of a cell that join only through
            // another coarse cell get different indices and separate nodes.
            short[,] floodGrid = GridTools.CreateFloodGrid(passability, adjacency, diagonalsAllowed, rect);
            var boundsByFloodIndex = new Dictionary<short, IntRect>();
            var pointsByFloodIndex = new Dictionary<short, HashSet<Point>>();
            
            // First pass: This tells us the bounds and points of each flood index in the grid.
            for (int yy = rect.Top, y2 = 0; yy < rect.Bottom; yy++, y2++)
            {
                for (int xx = rect.Left, x2 = 0; xx < rect.Right; xx++, x2++)
                {
                    // xx and yy are whole-map coordinates, while x2 and y2 index the local flood
                    // grid; index 0 marks blocked cells, which get no node.
                    short index = floodGrid[x2, y2];
                    if (index != 0)
                    {
                        // Determine the bounds.
                        IntRect pointBounds = new IntRect(xx, yy, 1, 1);
                        IntRect bounds = boundsByFloodIndex.ContainsKey(index) ?
                            boundsByFloodIndex[index].Union(pointBounds):
                            pointBounds;
                        boundsByFloodIndex[index] = bounds;

                        // Store the point.
                        HashSet<Point> points;
                        if (pointsByFloodIndex.ContainsKey(index))
                        {
                            points = pointsByFloodIndex[index];
                        }
                        else
                        {
                            points = new HashSet<Point>();
                            pointsByFloodIndex.Add(index, points);
                        }
                        points.Add(new Point(xx, yy));
                    }
                }
            }
            
            // Second pass: Finds the points closest to the centers of the bounds and creates the nodes there.
            foreach (short index in boundsByFloodIndex.Keys)
            {
                IntRect bounds = boundsByFloodIndex[index];
                // The bounding-box center can lie outside an irregular region, such as at the
                // inner corner of an L shape. The node therefore goes on the member point nearest
                // to it by grid distance, and on a tie the first point the HashSet enumerates
                // wins.
                Point center = bounds.Center;
                HashSet<Point> points = pointsByFloodIndex[index];
                Point bestPoint = default(Point);
                double bestDist = double.MaxValue;
                foreach (Point point in points)
                {
                    double dist = DistanceBetween(point, center, diagonalsAllowed);
                    if (dist < bestDist)
                    {
                        bestPoint = point;
                        bestDist = dist;
                    }
                }
                nodes.Add(index, new CoarseNode(this, bestPoint, diagonalsAllowed));
            }

            return new CoarseRegion(floodGrid, nodes);
        }

        /// <summary>
        /// Links each node of cell (x,y) to the nodes of the cells to the right and below and, when
        /// diagonals are allowed, below-left and below-right. Over the whole loop this visits each
        /// pair of neighbouring coarse cells exactly once, so AddNeighbor never sees a duplicate.
        /// Each search area is the union rectangle of the two cells, copied from the map, so an
        /// edge exists only if the nodes connect without leaving those two cells.
        /// </summary>
        private void ConnectNodeToNeighbors(int x, int y, bool[,] passability, bool diagonalsAllowed)
        {
            CoarseRegion region = _coarseRegions[x, y];
            foreach (CoarseNode node in region.Nodes.Values)
            {
                if (x < _coarseRegions.GetLength(0) - 1)
                {
                    // Two cells side by side: with 4x4 cells and (x,y) = (1,0) the area spans x
                    // 4..11 and y 0..3, and this node's location is shifted into that area's local
                    // coordinates.
                    IntRect neighborRect = new IntRect(x * _coarseCellSize.Width, y * _coarseCellSize.Height,
                        _coarseCellSize.Width * 2, _coarseCellSize.Height);
                    Point relOurLoc = new Point(node.Location.X - neighborRect.X, node.Location.Y - neighborRect.Y);
                    AStarGridPathfinder neighborPathfinder =
                        new AStarGridPathfinder(GridTools.CreateAdjacencyGrid(CopyPassability(neighborRect, passability),
                        diagonalsAllowed), diagonalsAllowed);
                    foreach (CoarseNode neighbor in _coarseRegions[x + 1, y].Nodes.Values)
                    {
                        TryConnectNodes(neighborRect.Location, relOurLoc, neighborPathfinder, node, neighbor);
                    }
                }
                if (y < _coarseRegions.GetLength(1) - 1)
                {
                    IntRect neighborRect = new IntRect(x * _coarseCellSize.Width, y * _coarseCellSize.Height,
                        _coarseCellSize.Width, _coarseCellSize.Height * 2);
                    Point relOurLoc = new Point(node.Location.X - neighborRect.X, node.Location.Y - neighborRect.Y);
                    AStarGridPathfinder neighborPathfinder =
                        new AStarGridPathfinder(GridTools.CreateAdjacencyGrid(CopyPassability(neighborRect, passability),
                        diagonalsAllowed), diagonalsAllowed);
                    foreach (CoarseNode neighbor in _coarseRegions[x, y + 1].Nodes.Values)
                    {
                        TryConnectNodes(neighborRect.Location, relOurLoc, neighborPathfinder, node, neighbor);
                    }
                }
                if (diagonalsAllowed && x > 0 && y < _coarseRegions.GetLength(1) - 1)
                {
                    // The below-left area starts one cell to the left: a square of 2x2 coarse
                    // cells whose top-right quarter is this cell.
                    IntRect neighborRect = new IntRect((x - 1) * _coarseCellSize.Width, y * _coarseCellSize.Height,
                        _coarseCellSize.Width * 2, _coarseCellSize.Height * 2);
                    Point relOurLoc = new Point(node.Location.X - neighborRect.X, node.Location.Y - neighborRect.Y);
                    AStarGridPathfinder neighborPathfinder =
                        new AStarGridPathfinder(GridTools.CreateAdjacencyGrid(CopyPassability(neighborRect, passability),
                        true), true);
                    foreach (CoarseNode neighbor in _coarseRegions[x - 1, y + 1].Nodes.Values)
                    {
                        TryConnectNodes(neighborRect.Location, relOurLoc, neighborPathfinder, node, neighbor);
                    }
                }
                if (diagonalsAllowed && x < _coarseRegions.GetLength(0) - 1 && y < _coarseRegions.GetLength(1) - 1)
                {
                    IntRect neighborRect = new IntRect(x * _coarseCellSize.Width, y * _coarseCellSize.Height,
                        _coarseCellSize.Width * 2, _coarseCellSize.Height * 2);
                    Point relOurLoc = new Point(node.Location.X - neighborRect.X, node.Location.Y - neighborRect.Y);
                    AStarGridPathfinder neighborPathfinder =
                        new AStarGridPathfinder(GridTools.CreateAdjacencyGrid(CopyPassability(neighborRect, passability),
                        true), true);
                    foreach (CoarseNode neighbor in _coarseRegions[x + 1, y + 1].Nodes.Values)
                    {
                        TryConnectNodes(neighborRect.Location, relOurLoc, neighborPathfinder, node, neighbor);
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the candidate's location by the same offset as relOurLoc. If the local search
        /// succeeds, both nodes get an edge costing the local path's TotalLength; if it returns
        /// null, no edge is added.
        /// </summary>
        private static void TryConnectNodes(Point offset, Point relOurLoc, AStarGridPathfinder pathfinder, CoarseNode node, CoarseNode potentialNode)
        {
            Point relPotentialLoc = new Point(
                potentialNode.Location.X - offset.X,
                potentialNode.Location.Y - offset.Y);
            CompleteGridPath path = pathfinder.FindShortestPath(relOurLoc, relPotentialLoc, int.MaxValue);
            if (path != null)
            {
                node.AddNeighbor(potentialNode, path.TotalLength);
                potentialNode.AddNeighbor(node, path.TotalLength);
            }
        }

        private static bool[,] CopyPassability(IntRect copyRect, bool[,] passability)
        {
            // Cells of copyRect beyond the map's right or bottom edge stay false, so areas at the
            // map border treat them as blocked.
            bool[,] copy = new bool[copyRect.Width, copyRect.Height];
            for (int y = copyRect.Top; y < copyRect.Bottom && y < passability.GetLength(1); y++)
            {
                for (int x = copyRect.Left; x < copyRect.Right && x < passability.GetLength(0); x++)
                {
                    copy[x - copyRect.X, y - copyRect.Y] = passability[x, y];
                }
            }
            return copy;
        }

        private double DistanceBetween(Point point1, Point point2, bool diagonalsAllowed)
        {
            return GridTools.CalcGridDistanceBetween(point1, point2, diagonalsAllowed, StraightCost, DiagonalCost);
        }

        /// <summary>
        /// Integer division by the coarse size; with 4x4 coarse cells, cell (9,5) maps to coarse
        /// cell (2,1).
        /// </summary>
        private Point CellToCoarseNode(Point cell)
        {
            return new Point(cell.X / _coarseCellSize.Width, cell.Y / _coarseCellSize.Height);
        }
    }
}
