/*
 * Steps through a fixed list of points and tracks how far the walk has gone. TotalLength is taken
 * as given by the creator, while CurrentLength is summed here from straight-line distances between
 * consecutive points. A straight step adds 1 and a diagonal step adds about 1.414, so the two
 * lengths can differ if the creator used other costs.
 */
using System;
using System.Drawing;
using System.Collections.ObjectModel;

namespace Halfling.Pathfinding
{
    public class CompleteGridPath : IPath<Point>
    {
        public double TotalLength { get; private set; }
        public ReadOnlyCollection<Point> Path { get; private set; }

        private int _cur;
        private double _curLength;

        Point IPath<Point>.CurrentNode
        {
            get { return Path[_cur]; }
        }
        

        public CompleteGridPath(double totalLength, ReadOnlyCollection<Point> path)
        {
            TotalLength = totalLength;
            Path = path;
        }

        /// <summary>
        /// Throws InvalidOperationException on the last point; otherwise adds the distance to the
        /// next point before moving onto it.
        /// </summary>
        Point IPath<Point>.GetNextNode()
        {
            if (((IPath<Point>)this).IsFinished)
            {
                throw new InvalidOperationException("The path has been finished; there is no next node to retrieve.");
            }

            _curLength += DistanceBetween(Path[_cur], Path[_cur + 1]);
            _cur++;
            return Path[_cur];
        }

        double IPath<Point>.CurrentLength
        {
            get { return _curLength; }
        }


        bool IPath<Point>.IsFinished
        {
            // Finished once _cur is on the last index, so a one-point path is finished from the
            // start.
            get { return _cur == Path.Count - 1; }
        }

        private static double DistanceBetween(Point p1, Point p2)
        {
            int xDiff = Math.Abs(p1.X - p2.X);
            int yDiff = Math.Abs(p1.Y - p2.Y);
            return Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
        }
    }
}
