/*
 * Static helpers that derive grids from a bool passability grid indexed [x, y]: per-cell adjacency
 * flags, corner passability and flood-fill region indices, plus a grid distance used for step
 * costs and heuristics. The flood fill walks the adjacency flags, so its adjacency argument must
 * have the same dimensions as the passability grid. Overloads taking an IntRect work on a sub-area
 * that must lie inside the grid and return arrays indexed by offset within that rect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Collections;

namespace Halfling.Pathfinding
{
    public static class GridTools
    {
        /// <summary>
        /// Counts diagonal steps as the smaller axis difference and straight steps for the rest.
        /// For (0,0) to (3,1): xDiff 3, yDiff 1, 1 diagonal and 4 - 2 = 2 straights gives 2 + 1.414
        /// = 3.414; without diagonals it is 4.
        /// </summary>
        public static double CalcGridDistanceBetween(Point p1, Point p2, bool diagonalsAllowed,
            double straightCost = 1.0, double diagonalCost = 1.41421356)
        {
            int xDiff = Math.Abs(p1.X - p2.X);
            int yDiff = Math.Abs(p1.Y - p2.Y);
            int totalStraights = (xDiff + yDiff);
            if (diagonalsAllowed)
            {
                int totalDiagonals = Math.Min(xDiff, yDiff);
                double total = (totalStraights - (2 * totalDiagonals)) * straightCost + totalDiagonals * diagonalCost;
                return total;
            }
            else
            {
                return totalStraights * straightCost;
            }
        }

        /// <summary>
        /// The result is one smaller in each dimension; entry (x,y) is true only when all four
        /// cells around that grid corner are passable.
        /// </summary>
        public static bool[,] CreateCornerPassabilityGrid(bool[,] passability)
        {
            int width = passability.GetLength(0);
            int height = passability.GetLength(1);
            bool[,] cornerGrid = new bool[width - 1, height - 1];
            for (int y = 0; y < height - 1; y++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    cornerGrid[x, y] = passability[x, y] && passability[x + 1, y] &&
                        passability[x, y + 1] && passability[x + 1, y + 1];
                }
            }
            return cornerGrid;
        }

        public static AdjacencyFlags[,] CreateAdjacencyGrid(bool[,] passability, bool diagonalsAllowed)
        {
            IntRect rect = new IntRect(0, 0, passability.GetLength(0), passability.GetLength(1));
            return CreateAdjacencyGrid(passability, diagonalsAllowed, rect);
        }

        /// <summary>
        /// Cells outside rect count as not adjacent, so no flag points out of the rect, and blocked
        /// cells keep 0 flags.
        /// </summary>
        public static AdjacencyFlags[,] CreateAdjacencyGrid(bool[,] passability, bool diagonalsAllowed, IntRect rect)
        {
            if (rect.Left < 0 || rect.Right > passability.GetLength(0) ||
                rect.Top < 0 || rect.Bottom > passability.GetLength(1))
            {
                throw new ArgumentOutOfRangeException("rect");
            }

            AdjacencyFlags[,] grid = new AdjacencyFlags[rect.Width, rect.Height];
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    if (IsValidNode(passability, new Point(x, y), rect))
                    {
                        AdjacencyFlags flags =
                            (IsValidNode(passability, new Point(x, y - 1), rect) ? AdjacencyFlags.Top : 0) |
                            (IsValidNode(passability, new Point(x - 1, y), rect) ? AdjacencyFlags.Left : 0) |
                            (IsValidNode(passability, new Point(x + 1, y), rect) ? AdjacencyFlags.Right : 0) |
                            (IsValidNode(passability, new Point(x, y + 1), rect) ? AdjacencyFlags.Bottom : 0);
                        if (diagonalsAllowed)
                        {
                            // A diagonal flag needs only the diagonal cell to be passable, so a
                            // diagonal can pass between two blocked orthogonal cells.
                            flags ^=
                                (IsValidNode(passability, new Point(x - 1, y - 1), rect) ? AdjacencyFlags.TopLeft : 0) |
                                (IsValidNode(passability, new Point(x + 1, y - 1), rect) ? AdjacencyFlags.TopRight : 0) |
                                (IsValidNode(passability, new Point(x - 1, y + 1), rect) ?
                                AdjacencyFlags.BottomLeft : 0) |
                                (IsValidNode(passability, new Point(x + 1, y + 1), rect) ?
                                AdjacencyFlags.BottomRight : 0);
                        }
                        grid[x - rect.X, y - rect.Y] = flags;
                    }
                }
            }
            return grid;
        }

        public static short[,] CreateFloodGrid(bool[,] passability, AdjacencyFlags[,] adjacency, bool diagonalsAllowed)
        {
            IntRect rect = new IntRect(0, 0, passability.GetLength(0), passability.GetLength(1));
            return CreateFloodGrid(passability, adjacency, diagonalsAllowed, rect);
        }

        public static short[,] CreateFloodGrid(bool[,] passability, AdjacencyFlags[,] adjacency,
            bool diagonalsAllowed, IntRect rect)
        {
            // adjacency is indexed by whole-map coordinates, while the returned grid is indexed by
            // offset within rect; 0 marks blocked cells and regions are numbered 1, 2, ... in the
            // order they are found.
            if (passability.GetLength(0) != adjacency.GetLength(0) ||
                passability.GetLength(1) != adjacency.GetLength(1))
            {
                throw new ArgumentException("The dimensions of the specified passability and adjacency grids must be the same.");
            }
            if (rect.Left < 0 || rect.Right > passability.GetLength(0) ||
                rect.Top < 0 || rect.Bottom > passability.GetLength(1))
            {
                throw new ArgumentOutOfRangeException("rect");
            }

            short[,] grid = new short[rect.Width, rect.Height];
            HashSet<Point> remaining = new HashSet<Point>();
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    if (passability[x, y])
                    {
                        // Only passable cells inside rect are queued, which keeps the fill from
                        // spreading past the rect even though adjacency covers the whole map.
                        remaining.Add(new Point(x, y));
                    }
                    else
                    {
                        grid[x - rect.Left, y - rect.Top] = 0;
                    }
                }
            }

            short curIndex = 1;
            Queue<Point> contiguous = new Queue<Point>(grid.Length);
            while (remaining.Count > 0)
            {
                // Seeds the next region with a remaining point; the predicate accepts any point.
                contiguous.Enqueue(remaining.Find(point => true));
                while (contiguous.Count > 0)
                {
                    Point pos = contiguous.Dequeue();
                    // Skips cells already filled and neighbours outside rect, which were never
                    // added to remaining; a cell can be queued more than once.
                    if (remaining.Contains(pos))
                    {
                        remaining.Remove(pos);
                        grid[pos.X - rect.Left, pos.Y - rect.Top] = curIndex;
                        AdjacencyFlags adjacent = adjacency[pos.X, pos.Y];
                        if ((adjacent & AdjacencyFlags.Top) != 0)
                        {
                            contiguous.Enqueue(new Point(pos.X, pos.Y - 1));
                        }
                        if ((adjacent & AdjacencyFlags.Left) != 0)
                        {
                            contiguous.Enqueue(new Point(pos.X - 1, pos.Y));
                        }
                        if ((adjacent & AdjacencyFlags.Right) != 0)
                        {
                            contiguous.Enqueue(new Point(pos.X + 1, pos.Y));
                        }
                        if ((adjacent & AdjacencyFlags.Bottom) != 0)
                        {
                            contiguous.Enqueue(new Point(pos.X, pos.Y + 1));
                        }
                        // Diagonal flags are used only when diagonalsAllowed is true, even if the
                        // adjacency grid contains them.
                        if (diagonalsAllowed)
                        {
                            if ((adjacent & AdjacencyFlags.TopLeft) != 0)
                            {
                                contiguous.Enqueue(new Point(pos.X - 1, pos.Y - 1));
                            }
                            if ((adjacent & AdjacencyFlags.TopRight) != 0)
                            {
                                contiguous.Enqueue(new Point(pos.X + 1, pos.Y - 1));
                            }
                            if ((adjacent & AdjacencyFlags.BottomLeft) != 0)
                            {
                                contiguous.Enqueue(new Point(pos.X - 1, pos.Y + 1));
                            }
                            if ((adjacent & AdjacencyFlags.BottomRight) != 0)
                            {
                                contiguous.Enqueue(new Point(pos.X + 1, pos.Y + 1));
                            }
                        }
                    }
                }
                contiguous.Clear();
                ++curIndex;
            }

            return grid;
        }

        private static bool IsValidNode(bool[,] grid, Point node, IntRect rect)
        {
            // True only for a passable cell inside rect; this is what keeps adjacency flags within
            // the rect.
            if (node.X < rect.Left || node.X >= rect.Right ||
                node.Y < rect.Top || node.Y >= rect.Bottom)
            {
                return false;
            }
            return grid[node.X, node.Y];
        }
    }
}
