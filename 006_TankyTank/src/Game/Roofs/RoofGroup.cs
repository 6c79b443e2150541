/*
 * Groups roofs whose rects touch or lie within one unit of each other, keeps their combined
 * bounding rect and distinct depth levels, and answers point queries against them. After all roofs
 * are added, Prepare must run once. It indexes the roofs in a spatial tree and trims every roof
 * edge down to the parts no other roof covers. It then merges collinear pieces and walks those
 * edges tile by tile against the game map to collect inverse-shadow segments. The point queries
 * and PointCanSeePoint read the two trees Prepare builds, so they depend on it having run after
 * the last Add.
 */
using System;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Geometry.Dim2;
using System.Linq;
using Halfling.Interpolation;

namespace TankyTank.Game.Roofs
{
    /// <summary>
    /// Abstract, so a concrete subtype is what gets created; the constructor already adds the first
    /// roof, and further roofs join through Add or AddRange.
    /// </summary>
    abstract class RoofGroup : IRoofGroup, IEnumerable<Roof>
    {
        #region Enums

        /// <summary>
        /// Names which side of a rect an edge came from; processSegment uses it to pick the same
        /// side of an overlapping roof and to choose whether pieces are keyed by X or by Y.
        /// </summary>
        private enum RoofEdge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        #endregion

        #region Fields

        /// <summary>
        /// Source of the map tile size, the map dimensions, the tall-tile lookups and the
        /// inverse-shadow threshold used below.
        /// </summary>
        private Game game;

        /// <summary>
        /// Every roof ever added, in insertion order; enumeration and Prepare read this list, while
        /// roofTree only exists once Prepare has run.
        /// </summary>
        private List<Roof> roofs = new List<Roof>();
        protected GeoTree<Roof, Rect> roofTree;

        /// <summary>
        /// Distinct depth levels of the member roofs; Add checks Contains before appending, so each
        /// level appears once.
        /// </summary>
        protected List<DepthLevel> depthLevels = new List<DepthLevel>();

        /// <summary>
        /// Keyed by inverse-shadow segment, each entry holding that segment's fade state.
        /// </summary>
        protected Dictionary<Segment, InvShadowInfo> invShadowInfos = new Dictionary<Segment, InvShadowInfo>();
        /// <summary>
        /// Filled by Prepare with one entry per collected inverse-shadow segment, each stored with
        /// itself as its shape; PointCanSeePoint queries it.
        /// </summary>
        protected GeoTree<Segment, Segment> invShadowSegTree;

        #endregion

        #region Constructors

        public RoofGroup(Game game, Roof initRoof)
        {
            this.game = game;

            this.Add(initRoof);
            // Add unions the roof's rect with whatever BoundingRect held before, which here is the
            // property's default value; this assignment replaces that union with the first roof's
            // own rect so later Adds grow from it.
            this.BoundingRect = initRoof.Rect;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when the roof's rect, grown by 1 on every side, meets the rect of at least
        /// one member, so a gap under one unit still counts as adjacent. For example, with
        /// overlapping Y ranges, a member spanning X 10.5 to 20 and a candidate spanning X 0 to 10
        /// give a test rect from -1 to 11, which overlaps.
        /// </summary>
        public bool ShouldGroupWith(Roof roof)
        {
            Rect toCheck = roof.Rect.Inflate(1, 1);

            // The bounding-rect check rejects far roofs before the per-roof scan; passing it alone
            // is not enough, since the bounding rect can cover empty space between members.
            if (toCheck.IntersectsWith(this.BoundingRect))
            {
                foreach (var myRoof in this)
                {
                    if (toCheck.IntersectsWith(myRoof.Rect))
                        return true;
                }

                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Sets roof.Group to this group and grows the bounding rect; trees built by an earlier
        /// Prepare are not updated here, so Prepare has to run again after adding.
        /// </summary>
        public void Add(Roof roof)
        {
            roofs.Add(roof);

            var rect = roof.Rect;
            roof.Group = this;

            this.BoundingRect = this.BoundingRect.Union(rect);

            if (!depthLevels.Contains(roof.Rules.DepthLevel))
                depthLevels.Add(roof.Rules.DepthLevel);
        }
        public void AddRange(IEnumerable<Roof> roofs)
        {
            foreach (var roof in roofs)
                this.Add(roof);
        }

        /// <summary>
        /// Builds both search structures from the current roofs. The roof tree has to exist first
        /// because processSegment queries it to find overlapping neighbours. Each of the four edges
        /// of every roof is cut down to its uncovered pieces, which are filed by side and by the
        /// coordinate of their line. Those pieces are merged where they touch, and the merged edges
        /// are then split along map tiles into runs that become inverse-shadow segments.
        /// </summary>
        public void Prepare()
        {
            //// Construct the roof tree. ////////////////////////////////////////////////////////////////////////////////

            roofTree = new GeoTree<Roof, Rect>(RoofTester.Instance);

            foreach (var roof in this.roofs)
                roofTree.Add(roof, roof.Rect);

            //// Construct the inverse shadow segment tree. //////////////////////////////////////////////////////////////

            MultiDictionary<double, Segment> leftRoofEdgeSegs = new MultiDictionary<double, Segment>(true);
            MultiDictionary<double, Segment> rightRoofEdgeSegs = new MultiDictionary<double, Segment>(true);
            MultiDictionary<double, Segment> topRoofEdgeSegs = new MultiDictionary<double, Segment>(true);
            MultiDictionary<double, Segment> bottomRoofEdgeSegs = new MultiDictionary<double, Segment>(true);

            // Add all edges of the given roofs.
            foreach (var roof in this.roofs)
            {
                // Each call puts the uncovered parts of one side into that side's dictionary,
                // keyed by X for left and right edges and by Y for top and bottom, so collinear
                // pieces share a key.
                processSegment(roof, roof.Rect.LeftSegment, RoofEdge.Left, leftRoofEdgeSegs);
                processSegment(roof, roof.Rect.RightSegment, RoofEdge.Right, rightRoofEdgeSegs);
                processSegment(roof, roof.Rect.TopSegment, RoofEdge.Top, topRoofEdgeSegs);
                processSegment(roof, roof.Rect.BottomSegment, RoofEdge.Bottom, bottomRoofEdgeSegs);
            }

            this.invShadowSegTree = new GeoTree<Segment, Segment>();

            List<Segment> invShadowSegs = new List<Segment>();

            foreach (var roof in this.roofs)
            {
                // The merge helpers fold touching pieces on one line into a single piece before
                // the tile walk; passing true as invertLogic keeps only the stretches beside tiles
                // that are not tall.
                foreach (var item in processVerticalCoincisions(leftRoofEdgeSegs))
                    getShadowSegsLeft(item, invShadowSegs, true);
                foreach (var item in processVerticalCoincisions(rightRoofEdgeSegs))
                    getShadowSegsRight(item, invShadowSegs, true);
                foreach (var item in processHorizontalCoincisions(topRoofEdgeSegs))
                    getShadowSegsTop(item, invShadowSegs, true);
                foreach (var item in processHorizontalCoincisions(bottomRoofEdgeSegs))
                    getShadowSegsBottom(item, invShadowSegs, true);
            }

            // Each segment is its own shape in the tree, so a query hands back the segment itself.
            foreach (var seg in invShadowSegs)
            {
                this.invShadowSegTree.Add(seg, seg);
            }
        }

        #region Helpers

        /// <summary>
        /// Tree tester whose ModifyPos returns each rect grown by 1 on every side, the same margin
        /// ShouldGroupWith and processSegment use; one shared instance serves every group.
        /// </summary>
        private class RoofTester : ModifyingShapeTester<IShape, Rect>
        {
            #region Constructors

            private RoofTester() { }

            #endregion

            #region Methods

            protected override Rect ModifyPos(Rect pos)
            {
                return pos.Inflate(1, 1);
            }

            #endregion

            #region Properties

            public static readonly RoofTester Instance = new RoofTester();

            #endregion
        }

        /// <summary>
        /// For each X key, repeatedly takes one segment from a working bag and looks for another
        /// that shares or overlaps it. When one is found, both are replaced by a single segment
        /// from the lowest to the highest Y, pointing the same way as the taken segment, and that
        /// result goes back into the bag to be checked again. A segment that touches nothing is
        /// yielded as final. For example, pieces at X 64 from Y 0 to 39 and from 39 to 50 become
        /// one piece from 0 to 50.
        /// </summary>
        private static IEnumerable<Segment> processVerticalCoincisions(IDictionary<double, ICollection<Segment>> segs)
        {
            foreach (var key in segs.Keys)
            {
                var curSegs = segs[key];
                Bag<Segment> setToExamine = new Bag<Segment>(curSegs);

                while (setToExamine.Count > 0)
                {
                    bool didAdd = false;

                    Segment curSeg = setToExamine.First();
                    setToExamine.Remove(curSeg);

                    foreach (var seg in setToExamine)
                    {
                        // Testing both ways catches one segment lying wholly inside the other, as
                        // well as partial overlap and shared endpoints.
                        if (curSeg.Contains(seg.Point1) || curSeg.Contains(seg.Point2) ||
                            seg.Contains(curSeg.Point1) || seg.Contains(curSeg.Point2))
                        {
                            setToExamine.Remove(seg);

                            double min = Math.Min(Math.Min(curSeg.Point1.Y, curSeg.Point2.Y), Math.Min(seg.Point1.Y, seg.Point2.Y));
                            double max = Math.Max(Math.Max(curSeg.Point1.Y, curSeg.Point2.Y), Math.Max(seg.Point1.Y, seg.Point2.Y));

                            if (curSeg.Point1.Y < curSeg.Point2.Y)
                                setToExamine.Add(new Segment(new Vector(key, min), new Vector(key, max)));
                            else
                                setToExamine.Add(new Segment(new Vector(key, max), new Vector(key, min)));

                            didAdd = true;
                            // Leaving the foreach right after the bag changed stops enumeration
                            // over the altered collection; the outer while picks up the new state.
                            break;
                        }
                    }

                    if (!didAdd)
                        yield return curSeg;
                }
            }
        }
        /// <summary>
        /// Same merging as processVerticalCoincisions, but along X within each Y key, for top and
        /// bottom edges.
        /// </summary>
        private static IEnumerable<Segment> processHorizontalCoincisions(IDictionary<double, ICollection<Segment>> segs)
        {
            foreach (var key in segs.Keys)
            {
                var curSegs = segs[key];
                Bag<Segment> setToExamine = new Bag<Segment>(curSegs);

                while (setToExamine.Count > 0)
                {
                    bool didAdd = false;

                    Segment curSeg = setToExamine.First();
                    setToExamine.Remove(curSeg);

                    foreach (var seg in setToExamine)
                    {
                        if (curSeg.Contains(seg.Point1) || curSeg.Contains(seg.Point2) ||
                            seg.Contains(curSeg.Point1) || seg.Contains(curSeg.Point2))
                        {
                            setToExamine.Remove(seg);

                            double min = Math.Min(Math.Min(curSeg.Point1.X, curSeg.Point2.X), Math.Min(seg.Point1.X, seg.Point2.X));
                            double max = Math.Max(Math.Max(curSeg.Point1.X, curSeg.Point2.X), Math.Max(seg.Point1.X, seg.Point2.X));

                            if (curSeg.Point1.X < curSeg.Point2.X)
                                setToExamine.Add(new Segment(new Vector(min, key), new Vector(max, key)));
                            else
                                setToExamine.Add(new Segment(new Vector(max, key), new Vector(min, key)));

                            didAdd = true;
                            break;
                        }
                    }

                    if (!didAdd)
                        yield return curSeg;
                }
            }
        }

        /// <summary>
        /// Splits one edge of roof into the parts that no other roof covers and files each of those
        /// in outSegs. A work queue holds the pieces still to test. For every other roof whose
        /// rect, grown by 1, overlaps a piece, the overlapped stretch is cut out and the stretches
        /// before and after it are queued again; a piece with no covering neighbour is kept.
        /// Example: an edge at X 10 from Y 0 to 100, with a neighbour spanning Y 40 to 60 across
        /// that X, is covered from 39 to 61, queueing 0 to 39 and 61 to 100.
        /// </summary>
        private void processSegment(Roof roof, Segment seg, RoofEdge edge, MultiDictionaryBase<double, Segment> outSegs)
        {
            // Records the original direction so every queued piece keeps it; the merge and
            // tile-walk helpers read endpoints by position and expect that direction.
            bool needsFlip = seg.Point1.X < seg.Point2.X || seg.Point1.Y < seg.Point2.Y;

            Queue<Segment> queue = new Queue<Segment>();
            queue.Enqueue(seg);

            while (queue.Count > 0)
            {
                seg = queue.Dequeue();

                bool isCovered = false;

                // Relies on roofTree, so Prepare must build the tree before calling this.
                foreach (var otherRoof in this.roofTree.FindIntersectsWith(seg).Select(geo => geo.Object))
                {
                    if (otherRoof == roof)
                        continue;

                    Rect otherRect = otherRoof.Rect.Inflate(1, 1);
                    Segment coveredPart = otherRect.FindIntersection(seg).Value;

                    // A zero-length overlap, such as a single touching point, covers nothing.
                    if (coveredPart.LengthSquared == 0)
                        continue;

                    Segment edgeToCheck;
                    switch (edge)
                    {
                    case RoofEdge.Left:
                        edgeToCheck = otherRoof.Rect.LeftSegment;
                        break;
                    case RoofEdge.Right:
                        edgeToCheck = otherRoof.Rect.RightSegment;
                        break;
                    case RoofEdge.Top:
                        edgeToCheck = otherRoof.Rect.TopSegment;
                        break;
                    case RoofEdge.Bottom:
                        edgeToCheck = otherRoof.Rect.BottomSegment;
                        break;
                    default:
                        throw new NotSupportedException("Unknown roof edge '" + edge + "'.");
                    }

                    // A neighbour whose same-side edge lies on the same line does not cover this
                    // edge; the two are collinear parts of the outline and are left for the merge
                    // step to join.
                    if (coveredPart.Line.CoincidesWith(edgeToCheck.Line))
                        continue;

                    isCovered = true;

                    // Turns the covered stretch to run in the original direction, so Point1 is the
                    // end nearer seg.Point1 and the two remainders below come out in order.
                    if (needsFlip != (coveredPart.Point1.X < coveredPart.Point2.X || coveredPart.Point1.Y < coveredPart.Point2.Y))
                    {
                        Vector temp = coveredPart.Point1;
                        coveredPart.Point1 = coveredPart.Point2;
                        coveredPart.Point2 = temp;
                    }

                    // A remainder is queued only where the covered stretch stops short of an end
                    // of the piece; a fully covered piece adds nothing.
                    if (coveredPart.Point1 != seg.Point1)
                        queue.Enqueue(new Segment(seg.Point1, coveredPart.Point1));
                    if (coveredPart.Point2 != seg.Point2)
                        queue.Enqueue(new Segment(coveredPart.Point2, seg.Point2));
                }

                if (!isCovered)
                {
                    // Uncovered pieces are keyed by the coordinate that stays constant along them:
                    // X for vertical edges, Y for horizontal ones.
                    switch (edge)
                    {
                    case RoofEdge.Left:
                    case RoofEdge.Right:
                        outSegs.Add(seg.Point1.X, seg);
                        break;
                    case RoofEdge.Top:
                    case RoofEdge.Bottom:
                        outSegs.Add(seg.Point1.Y, seg);
                        break;
                    default:
                        throw new NotSupportedException("Unknown roof edge '" + edge + "'.");
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tile rows beside a left edge from low Y to high Y, testing the tile columns
        /// just left and right of the edge. It adds to segs each maximal run of rows where the test
        /// differs from invertLogic; with invertLogic true, that means rows where neither tile is
        /// tall. The first and last rows are clipped to the edge's ends. Expects Point1 to hold the
        /// larger Y, and emits runs from low Y to high Y.
        /// </summary>
        private void getShadowSegsLeft(Segment leftEdge, List<Segment> segs, bool invertLogic)
        {
            // This will look at the tiles that contacts this segment and decide where to make non-invShadow segments.
            // Convert the left wall to vector counters that contact this. We will do contact testing as vector counters
            var mapTileSize = game.Map.TileSize;
            var roofX = leftEdge.Point1.X;
            var roofY1 = leftEdge.Point2.Y;
            var roofY2 = leftEdge.Point1.Y;

            // Sampling 1 unit either side of the edge picks the tile columns on both sides; only
            // the right one is clamped to the map width.
            var counterX1 = (int) ((roofX - 1) / mapTileSize.X);
            var counterX2 = (int) ((roofX + 1) / mapTileSize.X);
            counterX2 = Math.Min(counterX2, game.Map.Width - 1);

            // With tiles 32 high and an edge from Y 10 to Y 100 on a map over four rows high,
            // counterY1 is 0 and counterY2 starts at 2, then rises to 3 because 100 lies past row
            // 2. Rows 0 to 3 are visited and clipped to 10..32, 32..64, 64..96 and 96..100.
            var counterY1 = (int) (roofY1 / mapTileSize.Y);
            var counterY2 = (int) (roofY2 / mapTileSize.Y) - 1;
            if (roofY2 > counterY2*mapTileSize.Y && counterY2 < game.Map.Height - 1)
                counterY2++;

            Segment? curSegTemp = null;
            for (var counterY = counterY1; counterY <= counterY2; counterY++)
            {
                var vs1 = new Vector(roofX, counterY*mapTileSize.Y);
                if (counterY == counterY1)
                    vs1.Y = roofY1;
                var vs2 = new Vector(roofX, (counterY + 1)*mapTileSize.Y);
                if (counterY == counterY2)
                    vs2.Y = roofY2;

                var curSeg = new Segment(vs1, vs2);

                // In that example, if row 2 were tall beside an edge at X 64, this walk would
                // yield two runs, from Y 10 to 64 and from 96 to 100.
                if ((game.Map.IsTall(counterX1, counterY) || game.Map.IsTall(counterX2, counterY)) != invertLogic)
                {
                    if (!curSegTemp.HasValue)
                        curSegTemp = curSeg;
                    else
                        curSegTemp = new Segment(curSegTemp.Value.Point1, curSeg.Point2);
                }
                else if (curSegTemp.HasValue)
                {
                    segs.Add(curSegTemp.Value);
                    curSegTemp = null;
                }
            }
            // Flushes a run that reaches the last row.
            if (curSegTemp.HasValue)
                segs.Add(curSegTemp.Value);
        }
        /// <summary>
        /// Mirror of getShadowSegsLeft for a right edge. Expects Point2 to hold the larger Y, walks
        /// rows from high Y down to low Y, and builds each piece from its larger-Y end to its
        /// smaller-Y end, so runs come out in the same direction as the edge.
        /// </summary>
        private void getShadowSegsRight(Segment rightEdge, List<Segment> segs, bool invertLogic)
        {
            // This will look at the tiles that contacts this segment and decide where to make non-invShadow segments.
            // Convert the right wall to vector counters that contact this. We will do contact testing as vector counters
            var mapTileSize = game.Map.TileSize;
            var roofX = rightEdge.Point1.X;
            var roofY1 = rightEdge.Point1.Y;
            var roofY2 = rightEdge.Point2.Y;

            var counterX1 = (int) ((roofX - 1) / mapTileSize.X);
            var counterX2 = (int) ((roofX + 1) / mapTileSize.X);
            counterX2 = Math.Min(counterX2, game.Map.Width - 1);

            // Row bounds start from the far end, roofY2, since this loop counts down.
            var counterY1 = (int) (roofY2 / mapTileSize.Y) - 1;
            var counterY2 = (int) (roofY1 / mapTileSize.Y);
            if (roofY2 > counterY1*mapTileSize.Y && counterY1 < game.Map.Height - 1)
                counterY1++;

            Segment? curSegTemp = null;
            for (var counterY = counterY1; counterY >= counterY2; counterY--)
            {
                var vs1 = new Vector(roofX, counterY*mapTileSize.Y);
                if (counterY == counterY2)
                    vs1.Y = roofY1;
                var vs2 = new Vector(roofX, (counterY + 1)*mapTileSize.Y);
                if (counterY == counterY1)
                    vs2.Y = roofY2;
                var curSeg = new Segment(vs2, vs1);

                if ((game.Map.IsTall(counterX1, counterY) || game.Map.IsTall(counterX2, counterY)) != invertLogic)
                {
                    if (!curSegTemp.HasValue)
                        curSegTemp = curSeg;
                    else
                        curSegTemp = new Segment(curSegTemp.Value.Point1, curSeg.Point2);
                }
                else if (curSegTemp.HasValue)
                {
                    segs.Add(curSegTemp.Value);
                    curSegTemp = null;
                }
            }
            if (curSegTemp.HasValue)
                segs.Add(curSegTemp.Value);
        }
        /// <summary>
        /// Top edges: expects Point2 to hold the larger X, walks tile columns from high X down to
        /// low X while testing the tile rows 1 unit above and below the edge, and emits runs from
        /// larger X to smaller X.
        /// </summary>
        private void getShadowSegsTop(Segment topEdge, List<Segment> segs, bool invertLogic)
        {
            // This will look at the tiles that contacts this segment and decide where to make non-invShadow segments.
            // Convert the top wall to vector counters that contact this. We will do contact testing as vector counters
            var mapTileSize = game.Map.TileSize;
            var roofY = topEdge.Point1.Y;
            var roofX1 = topEdge.Point1.X;
            var roofX2 = topEdge.Point2.X;

            var counterY1 = (int) ((roofY - 1) / mapTileSize.Y);
            var counterY2 = (int) ((roofY + 1) / mapTileSize.Y);
            counterY2 = Math.Min(counterY2, game.Map.Height - 1);

            var counterX1 = (int) (roofX2 / mapTileSize.X) - 1;
            var counterX2 = (int) (roofX1 / mapTileSize.X);
            if (roofX2 > counterX1*mapTileSize.X && counterX1 < game.Map.Width - 1)
                counterX1++;

            Segment? curSegTemp = null;
            for (var counterX = counterX1; counterX >= counterX2; counterX--)
            {
                var vs1 = new Vector(counterX*mapTileSize.X, roofY);
                if (counterX == counterX2)
                    vs1.X = roofX1;
                var vs2 = new Vector((counterX + 1)*mapTileSize.X, roofY);
                if (counterX == counterX1)
                    vs2.X = roofX2;
                var curSeg = new Segment(vs2, vs1);

                if ((game.Map.IsTall(counterX, counterY1) || game.Map.IsTall(counterX, counterY2)) != invertLogic)
                {
                    if (!curSegTemp.HasValue)
                        curSegTemp = curSeg;
                    else
                        curSegTemp = new Segment(curSegTemp.Value.Point1, curSeg.Point2);
                }
                else if (curSegTemp.HasValue)
                {
                    segs.Add(curSegTemp.Value);
                    curSegTemp = null;
                }
            }
            if (curSegTemp.HasValue)
                segs.Add(curSegTemp.Value);
        }
        /// <summary>
        /// Bottom edges: expects Point1 to hold the larger X, walks tile columns from low X to high
        /// X while testing the rows 1 unit above and below, and emits runs from smaller X to larger
        /// X.
        /// </summary>
        private void getShadowSegsBottom(Segment bottomEdge, List<Segment> segs, bool invertLogic)
        {
            // This will look at the tiles that contacts this segment and decide where to make non-invShadow segments.
            // Convert the bottom wall to vector counters that contact this. We will do contact testing as vector counters
            var mapTileSize = game.Map.TileSize;
            var roofY = bottomEdge.Point1.Y;
            var roofX1 = bottomEdge.Point2.X;
            var roofX2 = bottomEdge.Point1.X;

            var counterY1 = (int) ((roofY - 1) / mapTileSize.Y);
            var counterY2 = (int) ((roofY + 1) / mapTileSize.Y);
            counterY2 = Math.Min(counterY2, game.Map.Height - 1);

            var counterX1 = (int) (roofX1 / mapTileSize.X);
            var counterX2 = (int) (roofX2 / mapTileSize.X) - 1;
            if (roofX2 > counterX2*mapTileSize.X && counterX2 < game.Map.Width - 1)
                counterX2++;

            Segment? curSegTemp = null;
            for (var counterX = counterX1; counterX <= counterX2; counterX++)
            {
                var vs1 = new Vector(counterX*mapTileSize.X, roofY);
                if (counterX == counterX1)
                    vs1.X = roofX1;
                var vs2 = new Vector((counterX + 1)*mapTileSize.X, roofY);
                if (counterX == counterX2)
                    vs2.X = roofX2;
                var curSeg = new Segment(vs1, vs2);

                if ((game.Map.IsTall(counterX, counterY1) || game.Map.IsTall(counterX, counterY2)) != invertLogic)
                {
                    if (!curSegTemp.HasValue)
                        curSegTemp = curSeg;
                    else
                        curSegTemp = new Segment(curSegTemp.Value.Point1, curSeg.Point2);
                }
                else if (curSegTemp.HasValue)
                {
                    segs.Add(curSegTemp.Value);
                    curSegTemp = null;
                }
            }
            if (curSegTemp.HasValue)
                segs.Add(curSegTemp.Value);
        }

        #endregion

        #region Queries

        /// <summary>
        /// Enumerates members in the order they were added.
        /// </summary>
        public IEnumerator<Roof> GetEnumerator()
        {
            return roofs.GetEnumerator();
        }
        /// <summary>
        /// IRoofGroup enumeration yields the same roofs, each seen as IRoof.
        /// </summary>
        IEnumerator<IRoof> System.Collections.Generic.IEnumerable<IRoof>.GetEnumerator()
        {
            foreach (var roof in roofs)
                yield return roof;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// True when at least one roof in the tree contains the point; needs Prepare to have built
        /// roofTree.
        /// </summary>
        public bool PointIsUnderRoof(Vector point)
        {
            return !roofTree.FindContains(point).IsEmpty();
        }
        /// <summary>
        /// Stops at the first containing roof whose rules block radar; false when no roof contains
        /// the point.
        /// </summary>
        public bool PointIsRadarBlocked(Vector point)
        {
            foreach (var roof in roofTree.FindContains(point).Select(geo => geo.Object))
            {
                if (roof.Rules.BlocksRadar)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lazy: the tree query runs each time the result is enumerated.
        /// </summary>
        public IEnumerable<Roof> GetRoofs(Vector point)
        {
            return roofTree.FindContains(point).Select(geo => geo.Object);
        }
        IEnumerable<IRoof> IRoofGroup.GetRoofs(Vector point)
        {
            return roofTree.FindContains(point).Select(geo => geo.Object);
        }

        /// <summary>
        /// Looks only at inverse-shadow segments near p1, those meeting a circle of radius
        /// InvShadowThreshold around it, and returns true as soon as the sight line from p1 to p2
        /// crosses one. With no such segment nearby, the result is false.
        /// </summary>
        public bool PointCanSeePoint(Vector p1, Vector p2)
        {
            Segment lineOfSight = new Segment(p1, p2);

            var circle = new Circle(p1, game.Rules.General.InvShadowThreshold);
            foreach (var invShadow in invShadowSegTree.FindIntersectsWith(circle).Select(geo => geo.Object))
            {
                if (invShadow.IntersectsWith(lineOfSight))
                    return true;
            }

            return false;
        }

        #endregion

        #region Types

        /// <summary>
        /// Per-segment state stored in invShadowInfos: a TerpDouble fade value, a viewpoint and
        /// whether the fade runs in.
        /// </summary>
        protected class InvShadowInfo
        {
            #region Fields

            public TerpDouble CurFade;
            public Vector CurViewpoint;
            public bool FadeIn;

            #endregion
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Union of the rects of all added roofs; its setter is private, so only the constructor
        /// and Add change it.
        /// </summary>
        public Rect BoundingRect { get; private set; }

        #endregion
    }
}
