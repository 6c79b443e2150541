/*
 * Stores a width-by-height grid of booleans as a binary tree of regions. Each node is either
 * uniform, holding one value for its whole region, or mixed, with two child halves. Nodes merge
 * back to a single value when all their cells agree again, and split when one cell changes. Each
 * node also keeps true/false counts and a world-space rectangle derived from the offset and scale.
 * Shape queries use an IShapeTester to skip whole subtrees whose rectangles the shape cannot
 * touch, and they subdivide uniform leaves only down to individual cells when needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry.Dim2;

namespace Halfling.Geometry.Containers.Dim2
{
    /// <summary>
    /// Public entry point: checks bounds and arguments, then hands every operation to the root
    /// node.
    /// </summary>
    public class BoolGrid
    {
        /// <summary>
        /// Not readonly because Clear swaps in a fresh single-node tree.
        /// </summary>
        private BoolGridNode _root;

        /// <summary>
        /// Cell coordinates run from (0,0) to (width,height); the indexer and the constructors rely
        /// on this region starting at the origin.
        /// </summary>
        private readonly IntRect _region;
        /// <summary>
        /// Offset and scale map cell coordinates to world coordinates for the shape tests; both are
        /// kept so Clear can rebuild the root with the same mapping.
        /// </summary>
        private readonly Vector _offset;
        private readonly Vector _scale;

        /// <summary>
        /// All spatial queries go through this tester, so the world meaning of "below", "left of"
        /// and "contains" is whatever it implements.
        /// </summary>
        private readonly IShapeTester<IShape, Rect> _tester;

        /// <summary>
        /// Reads and writes one cell; coordinates outside the grid throw before the tree is
        /// touched.
        /// </summary>
        public bool this[int x, int y]
        {
            get
            {
                if (!_region.Contains(new Point(x, y)))
                    throw new ArgumentOutOfRangeException();

                return _root.Get(x, y);
            }
            set
            {
                if (!_region.Contains(new Point(x, y)))
                    throw new ArgumentOutOfRangeException();

                // The root reports how its counts changed, but no caller above it needs the
                // differences, so they are dropped.
                int trueDiff, falseDiff;
                _root.Set(x, y, value, out trueDiff, out falseDiff);
            }
        }

        public BoolGrid(int width, int height, Vector offset, Vector scale, bool initValue)
            : this(width, height, offset, scale, initValue, ShapeTester<IShape, Rect>.Default)
        {
        }

        /// <summary>
        /// The array is read as [x, y], so its first dimension becomes the width and its second the
        /// height.
        /// </summary>
        public BoolGrid(bool[,] initValues, Vector offset, Vector scale)
            : this(initValues, offset, scale, ShapeTester<IShape, Rect>.Default)
        {
        }

        /// <summary>
        /// Starts as one uniform leaf covering the whole region, so building the grid costs the
        /// same whatever its size.
        /// </summary>
        public BoolGrid(int width, int height, Vector offset, Vector scale, bool initValue, IShapeTester<IShape, Rect> tester)
        {
            if (tester == null)
                throw new ArgumentNullException("tester");

            _region = new IntRect(0, 0, width, height);

            _offset = offset;
            _scale = scale;
            _tester = tester;

            _root = new BoolGridNode(_region, offset, scale, initValue, tester);
        }

        /// <summary>
        /// Builds the tree recursively from the array, splitting only where values differ. A 4x4
        /// array of all false therefore becomes a single leaf.
        /// </summary>
        public BoolGrid(bool[,] initValues, Vector offset, Vector scale, IShapeTester<IShape, Rect> tester)
        {
            if (initValues == null)
                throw new ArgumentNullException("initValues");
            if (tester == null)
                throw new ArgumentNullException("tester");

            int width = initValues.GetLength(0);
            int height = initValues.GetLength(1);
            _region = new IntRect(0, 0, width, height);

            _offset = offset;
            _scale = scale;
            _tester = tester;

            _root = new BoolGridNode(_region, offset, scale, initValues, tester);
        }

        /// <summary>
        /// Returns a fresh width-by-height array filled through CopyTo with no shift.
        /// </summary>
        public bool[,] ToArray()
        {
            bool[,] result = new bool[_region.Width, _region.Height];
            CopyTo(0, 0, result);
            return result;
        }
        /// <summary>
        /// Writes cell (cx, cy) to array[cx + x, cy + y]. The array must be large enough for the
        /// shifted grid, or the array indexing throws.
        /// </summary>
        public void CopyTo(int x, int y, bool[,] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            _root.CopyTo(x, y, array);
        }

        /// <summary>
        /// Discards the whole tree and replaces it with one uniform node, whatever shape the tree
        /// had before.
        /// </summary>
        public void Clear(bool value)
        {
            _root = new BoolGridNode(_region, _offset, _scale, value, _tester);
        }

        /// <summary>
        /// Asks whether the shape touches any cell whose value equals cells. The root-rectangle
        /// test rejects shapes that miss the grid before any recursion.
        /// </summary>
        public bool IntersectsWith(IShape search, bool cells)
        {
            if (!_tester.SearchIntersectsWithPos(search, _root.Rect))
                return false;

            return _root.IntersectsWith(search, cells);
        }
        /// <summary>
        /// True when every cell equal to cells lies inside the shape. With no such cells the answer
        /// is true even for a shape far from the grid, so the count tests must stay ahead of the
        /// rectangle test.
        /// </summary>
        public bool IsWithin(IShape search, bool cells)
        {
            if (cells && _root.TrueCount == 0)
                return true;
            if (!cells && _root.FalseCount == 0)
                return true;

            // There are matching cells here, and a shape that does not reach the grid cannot
            // contain them.
            if (!_tester.SearchIntersectsWithPos(search, _root.Rect))
                return false;

            return _root.IsWithin(search, cells);
        }

        /// <summary>
        /// Returns the points of matching cells that the shape touches. LINQ Union removes
        /// duplicates and runs lazily, so the points are produced as the result is enumerated.
        /// </summary>
        public IEnumerable<Point> FindIntersectsWith(IShape search, bool cells)
        {
            if (!_tester.SearchIntersectsWithPos(search, _root.Rect))
                return EmptyEnumerable<Point>.Instance;

            return _root.FindIntersectsWith(search, cells);
        }
        /// <summary>
        /// Like FindIntersectsWith, but only cells wholly inside the shape are returned.
        /// </summary>
        public IEnumerable<Point> FindWithin(IShape search, bool cells)
        {
            if (!_tester.SearchIntersectsWithPos(search, _root.Rect))
                return EmptyEnumerable<Point>.Instance;

            return _root.FindWithin(search, cells);
        }

        /// <summary>
        /// One tree node. Invariant: _value is null exactly when both children exist, and TrueCount
        /// + FalseCount always equals the region's area.
        /// </summary>
        private class BoolGridNode
        {
            private IntRect _region;
            private readonly Vector _offset;
            private readonly Vector _scale;

            /// <summary>
            /// Null means the region holds both values; true or false means every cell in the
            /// region has that value.
            /// </summary>
            private bool? _value;
            private BoolGridNode _leftOrTopNode;
            private BoolGridNode _rightOrBottomNode;

            private readonly IShapeTester<IShape, Rect> _tester;

            /// <summary>
            /// Chosen from the region's aspect ratio and shared with SplitRegion: taller regions
            /// split into top and bottom halves, while square or wider ones split into left and
            /// right.
            /// </summary>
            private readonly bool _isVertical;

            public Rect Rect { get; private set; }
            /// <summary>
            /// The counts let queries reject a subtree without visiting it, and let Set detect when
            /// a node has become uniform.
            /// </summary>
            public int TrueCount { get; private set; }
            public int FalseCount { get; private set; }

            /// <summary>
            /// A uniform node still fixes its split direction, since Set may later split it.
            /// </summary>
            public BoolGridNode(IntRect region, Vector offset, Vector scale, bool value, IShapeTester<IShape, Rect> tester)
            {
                _region = region;
                _offset = offset;
                _scale = scale;
                _isVertical = region.Height > region.Width;

                Rect = GetRect(region);

                _value = value;
                _leftOrTopNode = null;
                _rightOrBottomNode = null;

                _tester = tester;

                // A uniform node puts its whole area into one count, e.g. a 3x2 false region gives
                // TrueCount 0, FalseCount 6.
                if (value)
                {
                    TrueCount = region.Area;
                    FalseCount = 0;
                }
                else
                {
                    TrueCount = 0;
                    FalseCount = region.Area;
                }
            }
            /// <summary>
            /// Recursive bulk build from an array in [x, y] order; children are created only for
            /// regions that hold both values.
            /// </summary>
            public BoolGridNode(IntRect region, Vector offset, Vector scale, bool[,] values,
                IShapeTester<IShape, Rect> tester)
            {
                _region = region;
                _offset = offset;
                _scale = scale;

                Rect = GetRect(region);

                _tester = tester;
                _isVertical = region.Height > region.Width;
                // Each level rescans its own region of the array, so a cell is counted once per
                // tree level above it.
                TrueCount = CountTrue(region, values);
                FalseCount = region.Area - TrueCount;

                if (TrueCount == 0)
                    _value = false;
                else if (FalseCount == 0)
                    _value = true;
                else
                    _value = null;

                if (_value == null)
                {
                    IntRect leftOrTopRegion, rightOrBottomRegion;
                    SplitRegion(region, out leftOrTopRegion, out rightOrBottomRegion);

                    _leftOrTopNode = new BoolGridNode(leftOrTopRegion, offset, scale, values, tester);
                    _rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, offset, scale, values, tester);
                }
                else
                {
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
            }

            /// <summary>
            /// Descends through mixed nodes by asking whether the left or top child's region holds
            /// the point, and returns the value of the first uniform node reached.
            /// </summary>
            public bool Get(int x, int y)
            {
                if (_value == null)
                    return _leftOrTopNode._region.Contains(new Point(x, y))
                        ? _leftOrTopNode.Get(x, y)
                        : _rightOrBottomNode.Get(x, y);
                else
                    return _value.Value;
            }
            /// <summary>
            /// Sets one cell and reports through the out values how this subtree's true and false
            /// counts changed. A uniform node holding a different value reports the change (+1/-1);
            /// the same value reports zeros. A mixed node takes the differences from the child that
            /// holds the point.
            /// </summary>
            public void Set(int x, int y, bool value, out int trueDiff, out int falseDiff)
            {
                if (_value == true)
                    if (value == false)
                    {
                        trueDiff = -1;
                        falseDiff = 1;
                    }
                    else
                    {
                        trueDiff = 0;
                        falseDiff = 0;
                    }
                else if (_value == false)
                    if (value == true)
                    {
                        trueDiff = 1;
                        falseDiff = -1;
                    }
                    else
                    {
                        trueDiff = 0;
                        falseDiff = 0;
                    }
                else if (_leftOrTopNode._region.Contains(new Point(x, y)))
                    _leftOrTopNode.Set(x, y, value, out trueDiff, out falseDiff);
                else
                    _rightOrBottomNode.Set(x, y, value, out trueDiff, out falseDiff);

                // Counts are updated after the child has already been changed, so the uniform test
                // below sees the new totals.
                TrueCount += trueDiff;
                FalseCount += falseDiff;

                // Same rule as the array constructor: a count of zero means the node has become
                // uniform.
                if (TrueCount == 0)
                    _value = false;
                else if (FalseCount == 0)
                    _value = true;
                else
                    _value = null;

                // A node that was uniform and has now become mixed still has no children and must
                // be split. A node that was already mixed keeps its children as they are.
                if (_value == null)
                {
                    if (_leftOrTopNode == null)
                    {
                        // otherValue is the value the rest of the region keeps, that is, the
                        // node's old value. After one cell changes, one count is 1. For example,
                        // in an all-false 4-cell node set to true, TrueCount=1 and FalseCount=3,
                        // so otherValue is TrueCount != 1, which is false. In a 2-cell node both
                        // counts are 1, so !value gives the old value.
                        bool otherValue = (TrueCount == 1 && FalseCount == 1 ? !value : TrueCount != 1);

                        IntRect leftOrTopRegion, rightOrBottomRegion;
                        SplitRegion(_region, out leftOrTopRegion, out rightOrBottomRegion);

                        _leftOrTopNode = new BoolGridNode(leftOrTopRegion, _offset, _scale, otherValue, _tester);
                        _rightOrBottomNode = new BoolGridNode(rightOrBottomRegion, _offset, _scale, otherValue, _tester);

                        // Both children start uniform with otherValue, then the single cell is
                        // flipped. Those differences are dropped because this node's counts
                        // already include the change.
                        int trueDiff__, falseDiff__;
                        if (_leftOrTopNode._region.Contains(new Point(x, y)))
                            _leftOrTopNode.Set(x, y, !otherValue, out trueDiff__, out falseDiff__);
                        else
                            _rightOrBottomNode.Set(x, y, !otherValue, out trueDiff__, out falseDiff__);
                    }
                }
                else
                {
                    // Once a node is uniform again its children are discarded, which merges the
                    // subtree back into one leaf.
                    _leftOrTopNode = null;
                    _rightOrBottomNode = null;
                }
            }
            
            /// <summary>
            /// Mixed nodes pass the call to both children; uniform leaves fill their region
            /// directly, shifted by (x, y).
            /// </summary>
            public void CopyTo(int x, int y, bool[,] array)
            {
                if (_value == null)
                {
                    _leftOrTopNode.CopyTo(x, y, array);
                    _rightOrBottomNode.CopyTo(x, y, array);
                }
                else
                    for (int ix = _region.Left; ix < _region.Right; ix++)
                        for (int iy = _region.Top; iy < _region.Bottom; iy++)
                            array[ix + x, iy + y] = _value.Value;
            }

            /// <summary>
            /// Assumes the caller has already checked that the shape reaches this node's rectangle.
            /// A uniform node that reaches this point holds the wanted value (the count checks
            /// ruled out the other case), so it counts as a hit.
            /// </summary>
            public bool IntersectsWith(IShape search, bool cells)
            {
                // The early returns also cover uniform nodes of the opposite value, so the final
                // else only ever sees matching leaves.
                if (cells && TrueCount == 0)
                    return false;
                if (!cells && FalseCount == 0)
                    return false;

                if (_value == null)
                {
                    // Each child is visited only if the shape is not wholly on the far side of
                    // that child's edge along the split axis. The left or top child is tried
                    // first, and the method stops at the first hit.
                    if (_isVertical)
                    {
                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom)
                            && _leftOrTopNode.IntersectsWith(search, cells))
                            return true;

                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top)
                            && _rightOrBottomNode.IntersectsWith(search, cells))
                            return true;

                        return false;
                    }
                    else
                    {
                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right)
                            && _leftOrTopNode.IntersectsWith(search, cells))
                            return true;

                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left)
                            && _rightOrBottomNode.IntersectsWith(search, cells))
                            return true;

                        return false;
                    }
                }
                else
                    return true;
            }
            /// <summary>
            /// Uniform matching leaves pass only if the shape contains their whole rectangle; a
            /// mixed node passes only if both children pass.
            /// </summary>
            public bool IsWithin(IShape search, bool cells)
            {
                if (cells && TrueCount == 0)
                    return true;
                if (!cells && FalseCount == 0)
                    return true;

                // The count checks above return early when this node holds no cells of the wanted
                // value, so a uniform node here is a matching leaf.
                if (_value != null)
                    return _tester.SearchContainsPos(search, Rect);

                // Every matching cell must lie in the shape, so both children must pass, whichever
                // way the node is split.
                return _leftOrTopNode.IsWithin(search, cells)
                    && _rightOrBottomNode.IsWithin(search, cells);
            }

            /// <summary>
            /// Collects matching cells the shape touches: the same pruning as IntersectsWith, but
            /// every reachable child is visited and the results are unioned. A uniform matching
            /// leaf is handed to GetAllIntersecting to pick out its individual cells.
            /// </summary>
            public IEnumerable<Point> FindIntersectsWith(IShape search, bool cells)
            {
                if (cells && TrueCount == 0)
                    return EmptyEnumerable<Point>.Instance;
                if (!cells && FalseCount == 0)
                    return EmptyEnumerable<Point>.Instance;

                // Mixed nodes recurse into the children. The uniform case (reached only when it
                // matches) subdivides its region against the shape instead.
                if (_value == null)
                {
                    if (_isVertical)
                    {
                        IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
                            result = result.Union(_leftOrTopNode.FindIntersectsWith(search, cells));

                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
                            result = result.Union(_rightOrBottomNode.FindIntersectsWith(search, cells));

                        return result;
                    }
                    else
                    {
                        IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
                            result = result.Union(_leftOrTopNode.FindIntersectsWith(search, cells));

                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
                            result = result.Union(_rightOrBottomNode.FindIntersectsWith(search, cells));

                        return result;
                    }
                }
                else
                    return GetAllIntersecting(search, _region, Rect);
            }
            /// <summary>
            /// Same walk as FindIntersectsWith, but a uniform leaf yields only the cells the shape
            /// fully contains.
            /// </summary>
            public IEnumerable<Point> FindWithin(IShape search, bool cells)
            {
                if (cells && TrueCount == 0)
                    return EmptyEnumerable<Point>.Instance;
                if (!cells && FalseCount == 0)
                    return EmptyEnumerable<Point>.Instance;

                if (_value == null)
                {
                    if (_isVertical)
                    {
                        IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                        if (!_tester.SearchIsBelow(search, _leftOrTopNode.Rect.Bottom))
                            result = result.Union(_leftOrTopNode.FindWithin(search, cells));

                        if (!_tester.SearchIsAbove(search, _rightOrBottomNode.Rect.Top))
                            result = result.Union(_rightOrBottomNode.FindWithin(search, cells));

                        return result;
                    }
                    else
                    {
                        IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                        if (!_tester.SearchIsRightOf(search, _leftOrTopNode.Rect.Right))
                            result = result.Union(_leftOrTopNode.FindWithin(search, cells));

                        if (!_tester.SearchIsLeftOf(search, _rightOrBottomNode.Rect.Left))
                            result = result.Union(_rightOrBottomNode.FindWithin(search, cells));

                        return result;
                    }
                }
                else
                    return GetAllWithin(search, _region, Rect);
            }

            /// <summary>
            /// Maps a cell region to world space. For example, region (2,3,4,1) with scale (0.5,2)
            /// and offset (10,0) gives Rect(11, 6, 2, 2).
            /// </summary>
            private Rect GetRect(IntRect region)
            {
                return new Rect(
                    region.X * _scale.X + _offset.X,
                    region.Y * _scale.Y + _offset.Y,
                    region.Width * _scale.X,
                    region.Height * _scale.Y
                );
            }

            /// <summary>
            /// Converts a grid row boundary to a world Y coordinate. GetHorizontal does the same
            /// for a column boundary and world X.
            /// </summary>
            private double GetVertical(int split)
            {
                return split * _scale.Y + _offset.Y;
            }
            private double GetHorizontal(int split)
            {
                return split * _scale.X + _offset.X;
            }

            /// <summary>
            /// Splits a uniform leaf's region the same way the tree would and collects the cells
            /// the shape touches. The region and rect arguments always describe the same area, one
            /// in cells and one in world units.
            /// </summary>
            private IEnumerable<Point> GetAllIntersecting(IShape search, IntRect region, Rect rect)
            {
                // Guards against empty regions such as a zero-width grid. Splitting a region of
                // size two or more always gives two non-empty halves.
                if (region.Width == 0 || region.Height == 0)
                    return EmptyEnumerable<Point>.Instance;

                // A contained block returns all its cells at once without splitting further.
                if (_tester.SearchContainsPos(search, rect))
                    return GetAll(region);

                // A single cell reached here was not pruned by the tester's side tests, so it is
                // reported as touching the shape.
                if (region.Area == 1)
                    return new SingleEnumerable<Point>(new Point(region.X, region.Y));

                int split;
                bool splitVertical;
                // Uses the same rule as the tree's splits, so the halves line up with the node
                // boundaries. For example, a 5-wide, 3-high region starting at X=0 splits at X=2.
                SplitRegion(region, out split, out splitVertical);

                if (splitVertical)
                {
                    IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                    double splitPoint = GetVertical(split);

                    // Each half's world rectangle is built from the parent rectangle and the split
                    // line, not recomputed from the region, so rounding stays consistent across
                    // levels.
                    if (!_tester.SearchIsBelow(search, splitPoint))
                    {
                        var leftOrTopRegion = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                        var leftOrTopRect = Rect.FromEdges(rect.Left, rect.Top, rect.Right, splitPoint);
                        result = result.Union(GetAllIntersecting(search, leftOrTopRegion, leftOrTopRect));
                    }
                    if (!_tester.SearchIsAbove(search, splitPoint))
                    {
                        var rightOrBottomRegion = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                        var rightOrBottomRect = Rect.FromEdges(rect.Left, splitPoint, rect.Right, rect.Bottom);
                        result = result.Union(GetAllIntersecting(search, rightOrBottomRegion, rightOrBottomRect));
                    }

                    return result;
                }
                else
                {
                    IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                    double splitPoint = GetHorizontal(split);

                    if (!_tester.SearchIsRightOf(search, splitPoint))
                    {
                        var leftOrTopRegion = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                        var leftOrTopRect = Rect.FromEdges(rect.Left, rect.Top, splitPoint, rect.Bottom);
                        result = result.Union(GetAllIntersecting(search, leftOrTopRegion, leftOrTopRect));
                    }
                    if (!_tester.SearchIsLeftOf(search, splitPoint))
                    {
                        var rightOrBottomRegion = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                        var rightOrBottomRect = Rect.FromEdges(splitPoint, rect.Top, rect.Right, rect.Bottom);
                        result = result.Union(GetAllIntersecting(search, rightOrBottomRegion, rightOrBottomRect));
                    }

                    return result;
                }
            }

            /// <summary>
            /// Same subdivision as GetAllIntersecting, but a cell is reported only when the shape
            /// contains its whole rectangle.
            /// </summary>
            private IEnumerable<Point> GetAllWithin(IShape search, IntRect region, Rect rect)
            {
                if (region.Width == 0 || region.Height == 0)
                    return EmptyEnumerable<Point>.Instance;

                if (_tester.SearchContainsPos(search, rect))
                    return GetAll(region);

                // A single cell that is not contained is rejected. Unlike the intersect version,
                // reaching it is not enough here.
                if (region.Area <= 1)
                    return EmptyEnumerable<Point>.Instance;

                int split;
                bool splitVertical;
                SplitRegion(region, out split, out splitVertical);

                if (splitVertical)
                {
                    IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                    double splitPoint = GetVertical(split);

                    if (!_tester.SearchIsBelow(search, splitPoint))
                    {
                        var leftOrTopRegion = IntRect.FromEdges(region.Left, region.Top, region.Right, split);
                        var leftOrTopRect = Rect.FromEdges(rect.Left, rect.Top, rect.Right, splitPoint);
                        result = result.Union(GetAllWithin(search, leftOrTopRegion, leftOrTopRect));
                    }
                    if (!_tester.SearchIsAbove(search, splitPoint))
                    {
                        var rightOrBottomRegion = IntRect.FromEdges(region.Left, split, region.Right, region.Bottom);
                        var rightOrBottomRect = Rect.FromEdges(rect.Left, splitPoint, rect.Right, rect.Bottom);
                        result = result.Union(GetAllWithin(search, rightOrBottomRegion, rightOrBottomRect));
                    }

                    return result;
                }
                else
                {
                    IEnumerable<Point> result = EmptyEnumerable<Point>.Instance;

                    double splitPoint = GetHorizontal(split);

                    if (!_tester.SearchIsRightOf(search, splitPoint))
                    {
                        var leftOrTopRegion = IntRect.FromEdges(region.Left, region.Top, split, region.Bottom);
                        var leftOrTopRect = Rect.FromEdges(rect.Left, rect.Top, splitPoint, rect.Bottom);
                        result = result.Union(GetAllWithin(search, leftOrTopRegion, leftOrTopRect));
                    }
                    if (!_tester.SearchIsLeftOf(search, splitPoint))
                    {
                        var rightOrBottomRegion = IntRect.FromEdges(split, region.Top, region.Right, region.Bottom);
                        var rightOrBottomRect = Rect.FromEdges(splitPoint, rect.Top, rect.Right, rect.Bottom);
                        result = result.Union(GetAllWithin(search, rightOrBottomRegion, rightOrBottomRect));
                    }

                    return result;
                }
            }
            
            /// <summary>
            /// Yields every cell of the region row by row, top to bottom. It is an iterator, so
            /// nothing is produced until the result is enumerated.
            /// </summary>
            private static IEnumerable<Point> GetAll(IntRect region)
            {
                for (int y = region.Top; y < region.Bottom; y++)
                    for (int x = region.Left; x < region.Right; x++)
                        yield return new Point(x, y);
            }

            /// <summary>
            /// Returns the split coordinate on the halving axis: Y + Height/2 for tall regions,
            /// otherwise X + Width/2. Integer division puts the odd extra cell in the right or
            /// bottom half.
            /// </summary>
            private static void SplitRegion(IntRect region, out int split, out bool isSplitVertically)
            {
                if (region.Height > region.Width)
                {
                    isSplitVertically = true;
                    split = region.Y + region.Height / 2;
                }
                else
                {
                    isSplitVertically = false;
                    split = region.X + region.Width / 2;
                }
            }
            /// <summary>
            /// Produces the two child regions for the same split. For example, width 3 and height 5
            /// gives a top half 3x2 and a bottom half 3x3 starting two rows down.
            /// </summary>
            private static void SplitRegion(IntRect region, out IntRect leftOrTopRegion, out IntRect rightOrBottomRegion)
            {
                if (region.Height > region.Width)
                {
                    leftOrTopRegion = new IntRect(region.Left, region.Top, region.Width, region.Height / 2);
                    rightOrBottomRegion = new IntRect(region.Left, region.Top + region.Height / 2, region.Width, region.Height - region.Height / 2);
                }
                else
                {
                    leftOrTopRegion = new IntRect(region.Left, region.Top, region.Width / 2, region.Height);
                    rightOrBottomRegion = new IntRect(region.Left + region.Width / 2, region.Top, region.Width - region.Width / 2, region.Height);
                }
            }

            /// <summary>
            /// Counts true entries of the [x, y] array inside the region; the region must lie
            /// within the array bounds.
            /// </summary>
            private static int CountTrue(IntRect region, bool[,] values)
            {
                int count = 0;
                for (int x = region.Left; x < region.Right; x++)
                    for (int y = region.Top; y < region.Bottom; y++)
                        if (values[x, y])
                            count++;
                return count;
            }
        }
    }
}
