/*
 * Unit tests for the 2D geometry shapes (segment, rect, pixel rect, circle, ray, line, polygon),
 * the GeoTree spatial index, BoolGrid, direction and angle arithmetic, time-based interpolators
 * and 2D and 3D matrices. Each test checks engine results against values worked out by hand from
 * the literal shapes, comparing floating-point results to a set number of decimal places through
 * the two Near helpers. GeoTree is instead checked against brute-force filtering of the same list.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Geometry.Dim2;
using Halfling.Interpolation;
using Halfling.Timing;
using Xunit;
using Matrix3 = Halfling.Geometry.Dim3.Matrix;
using Vector3 = Halfling.Geometry.Dim3.Vector;

namespace Tests.Engine
{
    public class GeometryTests
    {
        /// <summary>
        /// The precision overload of Assert.Equal rounds both values to the given number of decimal
        /// places before comparing them.
        /// </summary>
        private static void Near(Vector expected, Vector actual, int digits = 9)
        {
            Assert.Equal(expected.X, actual.X, digits);
            Assert.Equal(expected.Y, actual.Y, digits);
        }

        /// <summary>
        /// The 3D form always compares to 5 places.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.X, actual.X, 5);
            Assert.Equal(expected.Y, actual.Y, 5);
            Assert.Equal(expected.Z, actual.Z, 5);
        }

        [Fact]
        public void SegmentsCrossTouchOverlapOrMiss()
        {
            var a = new Segment(new Vector(0, 0), new Vector(4, 4));
            // The two diagonals of the 4x4 square cross at its centre (2,2).
            Near(new Vector(2, 2), a.FindIntersection(new Segment(new Vector(0, 4), new Vector(4, 0))).Value);
            // Touching at an end counts; a near miss does not.
            Assert.True(a.IntersectsWith(new Segment(new Vector(4, 4), new Vector(6, 0))));
            // (3,0)-(5,2) lies on y = x - 3, which is parallel to a, so there is no crossing
            // point.
            Assert.Null(a.FindIntersection(new Segment(new Vector(3, 0), new Vector(5, 2))));
            // Collinear pieces meet only when they overlap.
            Assert.True(a.IntersectsWith(new Segment(new Vector(3, 3), new Vector(9, 9))));
            Assert.False(a.IntersectsWith(new Segment(new Vector(5, 5), new Vector(9, 9))));
            // (0,1)-(4,5) lies on y = x + 1, parallel to a but not on the same line, so it never
            // meets a.
            Assert.False(a.IntersectsWith(new Segment(new Vector(0, 1), new Vector(4, 5))));
            // Distance from a point past the end is to that end; from the side, to the line.
            Assert.Equal(5, a.DistanceTo(new Vector(7, 8)), 9);
            Assert.Equal(Math.Sqrt(2), a.DistanceTo(new Vector(0, 2)), 9);
            Assert.Equal(Math.Sqrt(2) / 2, a.DistanceTo((IShape)new Segment(new Vector(0, 1), new Vector(4, 5))), 9);
        }

        [Fact]
        public void RectContainsIntersectsClipsAndMeasures()
        {
            // The rect spans x 0..10 and y 0..5, and its edges count as inside.
            var r = new Rect(0, 0, 10, 5);
            Assert.True(r.Contains(new Vector(10, 5)));
            Assert.False(r.Contains(new Vector(10.001, 2)));
            // The circle centred at (5, 2.5) with radius 2.5 just touches the top and bottom edges
            // and still fits; radius 2.6 pokes out.
            Assert.True(r.Contains((IShape)new Circle(5, 2.5, 2.5)));
            Assert.False(r.Contains((IShape)new Circle(5, 2.5, 2.6)));
            // Rects that share only the corner (10,5) intersect, while a 0.5 gap does not.
            Assert.True(r.IntersectsWith(new Rect(10, 5, 3, 3)));
            Assert.False(r.IntersectsWith(new Rect(10.5, 0, 3, 3)));
            // x 8..13 against 0..10 gives 8..10, and y 1..10 against 0..5 gives 1..5, which is
            // Rect(8, 1, 2, 4).
            Assert.Equal(new Rect(8, 1, 2, 4), r.FindIntersection(new Rect(8, 1, 5, 9)).Value);
            Assert.Null(r.FindIntersection(new Rect(0, 6, 1, 1)));

            // The horizontal segment at y 2 is clipped to the left and right edges; the one at y 6
            // passes below the rect.
            var clipped = r.FindIntersection(new Segment(new Vector(-5, 2), new Vector(15, 2))).Value;
            Near(new Vector(0, 2), clipped.Point1);
            Near(new Vector(10, 2), clipped.Point2);
            Assert.Null(r.FindIntersection(new Segment(new Vector(-5, 6), new Vector(15, 6))));

            // (13,9) is 3 right of and 4 below the corner (10,5): 5. A point inside is at distance
            // 0.
            Assert.Equal(5, r.DistanceTo(new Vector(13, 9)), 9);
            Assert.Equal(0, r.DistanceTo(new Vector(3, 3)));
            // The circle centre at x 16 is 6 from the right edge, minus radius 5 gives 1; the
            // vertical segment at x 12 is 2 away.
            Assert.Equal(1, r.DistanceTo((IShape)new Circle(16, 2, 5)), 9);
            Assert.Equal(2, r.DistanceTo((IShape)new Segment(new Vector(12, -10), new Vector(12, 10))), 9);

            // Setting one edge moves only that edge.
            var e = r;
            // Left = 2 keeps Right at 10 and Bottom = 7 keeps Top at 0; FromEdges takes left, top,
            // right, bottom.
            e.Left = 2;
            e.Bottom = 7;
            Assert.Equal(Rect.FromEdges(2, 0, 10, 7), e);
            // Regularize swaps the reversed edges (left 3 > right -1, top 8 > bottom 2) into
            // order.
            Assert.Equal(Rect.FromEdges(-1, 2, 3, 8), Rect.FromEdges(3, 8, -1, 2).Regularize());
            // The fractional values come out rounded to the nearest whole numbers, giving (0, 0,
            // 10, 5).
            Assert.Equal(new IntRect(0, 0, 10, 5), (IntRect)new Rect(0.2, -0.3, 9.9, 5.1));

            // Pixel rectangles are half-open: the right and bottom edges are outside.
            var px = new IntRect(0, 0, 10, 5);
            // Only x 0..9 and y 0..4 are inside the 10x5 pixel rect.
            Assert.True(px.Contains(new System.Drawing.Point(9, 4)));
            Assert.False(px.Contains(new System.Drawing.Point(10, 4)));
            // Pixel rects that are merely adjacent at x 10 share no pixel; the overlapping one
            // gives edges 8..10 by 2..5.
            Assert.Null(px.FindIntersection(new IntRect(10, 0, 5, 5)));
            Assert.Equal(IntRect.FromEdges(8, 2, 10, 5), px.FindIntersection(new IntRect(8, 2, 5, 5)).Value);
        }

        [Fact]
        public void CircleRules()
        {
            var c = new Circle(0, 0, 5);
            // The line y = 5 touches the radius-5 circle at (0,5) and counts, y = 5.01 misses it,
            // and (6,0)-(10,0) lies wholly outside.
            Assert.True(c.IntersectsWith(new Segment(new Vector(-10, 5), new Vector(10, 5)))); // tangent
            Assert.False(c.IntersectsWith(new Segment(new Vector(-10, 5.01), new Vector(10, 5.01))));
            Assert.False(c.IntersectsWith(new Segment(new Vector(6, 0), new Vector(10, 0))));
            // At y 3 the circle spans x ±4 (a 3-4-5 triangle), and the segment ends inside at x 2,
            // so the piece runs from (-4,3) to (2,3).
            var chord = c.FindIntersection(new Segment(new Vector(-10, 3), new Vector(2, 3))).Value;
            Near(new Vector(-4, 3), chord.Point1);
            Near(new Vector(2, 3), chord.Point2);
            // The inner circle's centre is sqrt 2 ≈ 1.41 out, and 1.41 + 3 < 5, so it fits; for
            // the other, 3 + 3 = 6 > 5.
            Assert.True(c.Contains((IShape)new Circle(1, 1, 3)));
            Assert.False(c.Contains((IShape)new Circle(3, 0, 3)));
            // The centres are 10 apart and the radii sum to 8, leaving a gap of 2; centres 7 apart
            // overlap, so the distance is 0.
            Assert.Equal(2, c.DistanceTo(new Circle(10, 0, 3)), 9);
            Assert.Equal(0, c.DistanceTo(new Circle(7, 0, 3)), 9);
            // The nearest corner (3,3) is sqrt 18 ≈ 4.24 from the centre, inside radius 5; (4,4)
            // is sqrt 32 ≈ 5.66 away.
            Assert.True(c.IntersectsWith(new Rect(3, 3, 5, 5)));
            Assert.False(c.IntersectsWith(new Rect(4, 4, 5, 5)));
            // The angle runs from +x toward +y, so π/2 points to (0,5).
            Near(new Vector(0, 5), c.FindPointAtDirection(new Direction(Math.PI / 2)));
        }

        [Fact]
        public void RayRules()
        {
            var ray = new Ray(new Vector(0, 0), new Vector(1, 0));
            Assert.True(ray.Contains(new Vector(50, 0)));
            Assert.False(ray.Contains(new Vector(-1, 0)));
            // The circle at (20,3) with radius 3 just touches the x axis ahead of the origin and
            // counts; one behind the origin is missed.
            Assert.True(ray.IntersectsWith(new Circle(20, 3, 3)));
            Assert.False(ray.IntersectsWith(new Circle(-20, 0, 3)));
            // From an origin inside the circle the part starts at the origin.
            var part = ray.FindIntersection(new Circle(0, 0, 2)).Value;
            Near(new Vector(0, 0), part.Point1);
            Near(new Vector(2, 0), part.Point2);
            // The ray enters the rect at x 5 and leaves it at x 7, both at y 0.
            var inRect = ray.FindIntersection(new Rect(5, -1, 2, 2)).Value;
            Near(new Vector(5, 0), inRect.Point1);
            Near(new Vector(7, 0), inRect.Point2);
            // A segment behind the origin is measured from the origin, here 3; the point (10,4)
            // ahead is 4 off the ray.
            Assert.Equal(3, ray.DistanceTo(new Segment(new Vector(-3, -5), new Vector(-3, 5))), 9);
            Assert.Equal(4, ray.DistanceTo(new Vector(10, 4)), 9);
            // The infinite line x = 3 meets the ray at (3,0).
            Assert.Equal(new Vector(3, 0), new Line(new Vector(3, -1), new Vector(3, 1)).FindIntersection(ray).Value);
        }

        [Fact]
        public void PolygonRules()
        {
            // A concave L shape.
            var poly = new Polygon(new Vector(0, 0), new Vector(4, 0), new Vector(4, 1), new Vector(1, 1), new Vector(1, 4), new Vector(0, 4));
            // Six vertices give six edges, including the closing edge back to (0,0).
            Assert.Equal(6, poly.Edges.Count());
            Assert.True(poly.Contains(new Vector(0.5, 3)));
            // (4, 0.5) lies on the right edge, and boundary points count as contained.
            Assert.True(poly.Contains(new Vector(4, 0.5)));
            // (2,2) lies in the notch between the two arms of the L.
            Assert.False(poly.Contains(new Vector(2, 2)));
            // Both ends inside, but the segment cuts across the notch.
            Assert.False(poly.Contains((IShape)new Segment(new Vector(3, 0.5), new Vector(0.5, 3))));
            // Ends on two edges of the notch, crossing none, yet passing outside.
            Assert.False(poly.Contains((IShape)new Segment(new Vector(2, 1), new Vector(1, 2))));
            // The segment stays inside the vertical arm along x = 0.5.
            Assert.True(poly.Contains((IShape)new Segment(new Vector(0.5, 3), new Vector(0.5, 0.5))));
            // A segment wholly inside counts as intersecting; (2,2)-(2,-2) crosses the bottom arm,
            // while (2,2)-(3,2) stays in the notch.
            Assert.True(poly.IntersectsWith(new Segment(new Vector(0.2, 2), new Vector(0.8, 3))));
            Assert.True(poly.IntersectsWith(new Segment(new Vector(2, 2), new Vector(2, -2))));
            Assert.False(poly.IntersectsWith(new Segment(new Vector(2, 2), new Vector(3, 2))));
            // (2,2) is 1 from the edge y = 1 and 1 from the edge x = 1.
            Assert.Equal(1, poly.DistanceTo(new Vector(2, 2)), 9);
            Assert.True(poly.IntersectsWith(new Rect(0.5, 0.5, 0.1, 0.1)));
            Assert.Equal(new Rect(0, 0, 4, 4), poly.BoundingRect);
        }

        [Fact]
        public void GeoTreeFindsLikeBruteForce()
        {
            var tree = new GeoTree<int, Circle>();
            // Sixty circles sit on a 10 by 6 grid of centres spaced 7 in x and 9 in y, with radii
            // cycling 1, 2, 3 and the index as the object.
            var all = Enumerable.Range(0, 60).Select(i => new Geo<int, Circle>(i, new Circle((i % 10) * 7.0, (i / 10) * 9.0, 1 + i % 3))).ToList();
            foreach (var g in all)
            {
                tree.Add(g);
            }
            // Small searches all over the area, so that many straddle the tree's splits.
            for (double x = -2; x < 70; x += 3.5)
            {
                for (double y = -2; y < 50; y += 4.5)
                {
                    var search = new Rect(x, y, 9, 7);
                    // FindWithin must match the circles wholly inside the search and
                    // FindIntersectsWith those touching it; both sides are sorted because the
                    // tree's order is free.
                    Assert.Equal(all.Where(g => search.Contains((IShape)g.Position)).Select(g => g.Object).OrderBy(i => i),
                        tree.FindWithin(search).Select(g => g.Object).OrderBy(i => i));
                    Assert.Equal(all.Where(g => g.Position.IntersectsWith(search)).Select(g => g.Object).OrderBy(i => i),
                        tree.FindIntersectsWith(search).Select(g => g.Object).OrderBy(i => i));
                }
            }
            // Circles with centres at x 14, 21, 28, 35 and y 9, 18 have radii of at most 3 and fit
            // inside x 10..40, y 5..25, which makes 8; the neighbouring rows and columns stick
            // out.
            Assert.Equal(8, tree.FindWithin(new Rect(10, 5, 30, 20)).Count());

            // A second removal of the same entry returns false and leaves the count at 59.
            Assert.True(tree.Remove(all[13]));
            Assert.False(tree.Remove(all[13]));
            Assert.Equal(59, tree.Count);
            // A small circle at the removed entry's old centre no longer finds it.
            Assert.DoesNotContain(13, tree.FindIntersectsWith(new Circle(all[13].Position.Center, 0.5)).Select(g => g.Object));
        }

        [Fact]
        public void BoolGridIsWithinNeedsEveryMatchingCell()
        {
            // Set cells at both ends, so each half of the root holds one.
            var grid = new BoolGrid(new bool[,] { { true }, { false }, { false }, { true } }, Vector.Zero, new Vector(1, 1));
            // IsWithin(rect, v) holds only when every cell equal to v lies in the rect: x 0..1
            // misses the true cell at x 3, the full width holds both, and x 1..3 holds both false
            // cells.
            Assert.False(grid.IsWithin(new Rect(0, 0, 1, 1), true));
            Assert.True(grid.IsWithin(new Rect(0, 0, 4, 1), true));
            Assert.True(grid.IsWithin(new Rect(1, 0, 2, 1), false));
        }

        [Fact]
        public void DirectionWrapsAndTurnsTheShortWay()
        {
            // Radians are wrapped into [0, 2π): -π/2 becomes 3π/2, 2π becomes 0, extra whole turns
            // drop away, and 3π/2 + π wraps to π/2.
            Assert.Equal(3 * Math.PI / 2, new Direction(-Math.PI / 2).Radians, 12);
            Assert.Equal(0, new Direction(2 * Math.PI).Radians);
            Assert.Equal(0.5, new Direction(0.5 + 4 * Math.PI).Radians, 12);
            Assert.Equal(Math.PI / 2, ((Direction)(3 * Math.PI / 2) + Math.PI).Radians, 12);

            Direction nearZero = 0.1, justBelow = 2 * Math.PI - 0.1;
            // The short way from 0.1 to 2π - 0.1 crosses zero and is 0.2 long, and it runs toward
            // smaller radians, so the sign is -1.
            Assert.Equal(0.2, nearZero.AngularDistanceTo(justBelow), 12);
            Assert.Equal(-1, nearZero.AngularSignTo(justBelow));
            Assert.Equal(1, justBelow.AngularSignTo(nearZero));
            Assert.Equal(0, nearZero.AngularSignTo(nearZero));

            // Turning 0.15 from 0.1 toward smaller radians gives -0.05, which wraps to 2π - 0.05;
            // a step of 0.5 exceeds the 0.2 gap and stops exactly on the target.
            Assert.Equal(2 * Math.PI - 0.05, nearZero.RotateToward(justBelow, 0.15).Radians, 12);
            Assert.Equal(justBelow, nearZero.RotateToward(justBelow, 0.5));
        }

        [Fact]
        public void AngleDistanceIgnoresWholeTurns()
        {
            Direction nearZero = 0.1, justBelow = 2 * Math.PI - 0.1;
            // Angle distance ignores whole turns: π + 0.1 + 4π minus 0.1, after dropping two
            // turns, is π.
            Assert.Equal(Math.PI, ((Angle)0.1).AngularDistanceTo(Math.PI + 0.1 + 4 * Math.PI), 9);
            Assert.Equal(0.2, ((Angle)nearZero).AngularDistanceTo((Angle)justBelow), 9);
        }

        [Fact]
        public void TerpsAreLinearAndHoldTheEnds()
        {
            // The value goes from 10 at time 2 to 20 at time 4, holding 10 before the start,
            // reaching 15 halfway and holding 20 after the end.
            var d = new TerpDouble(10, new Time(2), 20, new Time(4));
            Assert.Equal(10, d.Interpolate(new Time(1)));
            Assert.Equal(15, d.Interpolate(new Time(3)), 9);
            Assert.Equal(20, d.Interpolate(new Time(4)));
            Assert.Equal(20, d.Interpolate(new Time(9)));
            // SetValue starts from the value at the given time: 15 at time 3, heading to 0 at time
            // 5, so time 4 gives 7.5.
            d.SetValue(new Time(3), 0, new Time(5));
            Assert.Equal(15, d.StartValue, 9);
            Assert.Equal(7.5, d.Interpolate(new Time(4)), 9);

            var v = new TerpVector2D(new Vector(0, 0));
            v.SetValue(new Time(0), new Vector(10, -10), new Time(2));
            Near(new Vector(5, -5), v.Interpolate(new Time(1)));
            Near(new Vector(10, -10), v.Interpolate(new Time(3)));

            // The direction crosses zero the short way, so at time 2 it is at 0 rather than π.
            var dir = new TerpDirection(new Direction(2 * Math.PI - 0.2));
            dir.SetValue(new Time(0), new Direction(0.2), new Time(4));
            Assert.Equal(0, dir.Interpolate(new Time(2)).AngularDistanceTo(Direction.Zero), 9);
            Assert.Equal(0.2, dir.Interpolate(new Time(8)).Radians, 12);

            var r = new TerpRect(new Rect(0, 0, 10, 10), new Time(0), new Rect(10, 20, 30, 10), new Time(10));
            // Each component moves linearly: halfway, (0,0,10,10) and (10,20,30,10) give
            // (5,10,20,10).
            Assert.Equal(new Rect(5, 10, 20, 10), r.Interpolate(new Time(5)));
            Assert.Equal(r.EndValue, r.Interpolate(new Time(10)));
            // Reset makes the rect constant, so any time gives the new value.
            r.Reset(new Rect(1, 1, 1, 1));
            Assert.Equal(new Rect(1, 1, 1, 1), r.Interpolate(new Time(5)));
        }

        [Fact]
        public void MatricesTransformAndUndo()
        {
            // (1,1) is scaled by (2,3) to (2,3), rotated a quarter turn to (-3,2) and moved by
            // (10,20) to (7,22).
            var m = Matrix.Transformation(new Vector(2, 3), (float)(Math.PI / 2), new Vector(10, 20));
            // The rotation arrives as a float, so results are near, not exact.
            Near(new Vector(7, 22), m.Transform(new Vector(1, 1)), 5);
            Near(new Vector(1, 1), m.Untransform(new Vector(7, 22)), 5);
            // In m * Scaling the scaling applies first: (4,1) becomes (8,2), then m takes it
            // through (16,6) and (-6,16) to (4,36).
            Near(new Vector(4, 36), (m * Matrix.Scaling(new Vector(2, 2))).Transform(new Vector(4, 1)), 5);
            var moved = (Polygon)m.Transform(new Rect(0, 0, 1, 1));
            // Only the (1,1) corner maps to (7,22), so Points[2] is that corner.
            Near(new Vector(7, 22), moved.Points[2], 5);
            // To3D keeps the 2D mapping and carries z through unchanged.
            Near(new Vector3(7, 22, 5), m.To3D().Transform(new Vector3(1, 1, 5)));

            // The translation applies first, and the projection maps x 0..800 to -1..1 and y
            // 0..600 to 1..-1: the origin moves to (100,0), and 100 / 400 - 1 = -0.75.
            var proj = Matrix3.ProjectionOrthogonal(800, 600, 1) * Matrix3.Translation(new Vector(100, 0));
            Near(new Vector3(-0.75, 1, 0), proj.Transform(new Vector3(0, 0, 0)));
            // (800,600) moves to (900,600): 900 / 400 - 1 = 1.25 and 1 - 2 = -1, while z 0.5 stays
            // within depth 1.
            Near(new Vector3(1.25, -1, 0.5), proj.Transform(new Vector3(800, 600, 0.5)));
            var rot = Matrix3.RotationXY(Math.PI / 2);
            // A quarter turn in the XY plane maps (3,4) to (-4,3) and leaves z alone; Untransform
            // reverses it.
            Near(new Vector3(-4, 3, 1), rot.Transform(new Vector3(3, 4, 1)));
            Near(new Vector3(3, 4, 1), rot.Untransform(new Vector3(-4, 3, 1)));
        }
    }
}
