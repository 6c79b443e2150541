/*
 * Turns a cell-by-cell pathfinder route into world-space waypoints, skipping cells that can be
 * reached in a straight line. GetNextNode advances the wrapped IPath while the segment from the
 * current position to each cell's centre is passable. It stops on the last visible cell and swaps
 * in the exact end vector once the route is done.
 */
namespace TankyTank.Game.Maps {
    using System;
    using System.Drawing;

    using Halfling.Geometry.Dim2;
    using Halfling.Pathfinding;

    public class Path {

        #region Constructors

        private readonly Vector _end;
        private readonly IPath<Point> _path;
        private readonly IMap _map;

        public Path(IPath<Point> path, IMap map, Vector start, Vector end) {
            this._path = path;
            this._map = map;
            this._end = end;
            this.CurrentNode = start;

            // Loads the first waypoint unless the start already lies in the finished route's last
            // cell.
            if (!IsFinished)
                GetNextNode();
        }

        #endregion

        #region Properties

        public Vector CurrentNode { get; private set; }

        public bool IsFinished {
            get {
                //it has to be both _path.IsFinished, and we have actually reached _path.CurrentNode
                return this._path.IsFinished && VectorToCell(this.CurrentNode) == this._path.CurrentNode;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the next node in the path
        /// </summary>
        /// <returns>The current node on the path</returns>
        public Vector GetNextNode() {
            if (this.IsFinished)
                throw new InvalidOperationException("The path has been finished; there is no next node to retrieve.");

            Point previous = this._path.CurrentNode;

            int LIMIT = 16;//prevents infinite loop bugs
            for (int i = 0; i < LIMIT; ++i) {
                // At most 16 cells are skipped per call; if even the first cell is blocked,
                // previous still holds it, so that cell becomes the waypoint.
                if (!this.PointCanSeePoint(this.CurrentNode, CellToVector(this._path.CurrentNode)))
                    break;
                previous = this._path.CurrentNode;

                if (this._path.IsFinished)
                    break;
                this._path.GetNextNode();
            }

            this.CurrentNode = CellToVector(previous);

            // Snaps to the exact end instead of the final cell's centre.
            if (IsFinished)
                this.CurrentNode = this._end;

            return this.CurrentNode;
        }

        private Vector CellToVector(Point cell) {
            // Cell centre: with 32x32 tiles, cell (2,3) maps to (80,112), and VectorToCell maps
            // that back to (2,3) by truncating division.
            return new Vector((cell.X + 0.5) * this._map.TileSize.X, (cell.Y + 0.5) * this._map.TileSize.Y);
        }

        private Point VectorToCell(Vector vec) {
            return new Point((int)(vec.X / this._map.TileSize.X), (int)(vec.Y / this._map.TileSize.Y));
        }

        private bool PointCanSeePoint(Vector point1, Vector point2) {
            return this._map.IsPassable(new Segment(point1, point2));
        }

        #endregion

    }
}
