/*
 * A value type for a 2D ray that starts at Point1 and runs without end through Point2. Equality
 * uses the start point and the direction, but ordering compares both stored points, so two rays
 * that are Equal can still compare as different. Segment and ray intersections solve the
 * parametric line equations here, while most other shapes receive this ray and do the work
 * themselves. Point distances go through FindClosestPoint, which projects onto the ray and clamps
 * only at the start.
 */
using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Ray : I2DShape, IShape, IEquatable<Ray>, IComparable, IComparable<Ray>
	{
		#region Fields

		/// <summary>
		/// Never assigned, so both points hold the default Vector value and are equal to each
		/// other.
		/// </summary>
		public static readonly Ray Zero;

		[Serial]
		[PortableHash]
		public Vector Point1;

		/// <summary>
		/// Only the direction from Point1 to this point matters to Equals, Contains and the
		/// intersection tests, not its distance from Point1.
		/// </summary>
		[Serial]
		[PortableHash]
		public Vector Point2;

		#endregion

		#region Properties

		/// <summary>
		/// Computed again on each read from the two points, so changing either field changes the
		/// direction.
		/// </summary>
		public Direction Direction { get { return Point1.DirectionTo(Point2); } }

		public Line Line { get { return new Line(Point1, Point2); } }

		/// <summary>
		/// With equal points the ray has no direction, and FindClosestPoint would divide by a zero
		/// squared length.
		/// </summary>
		public bool IsValid
		{
			get { return Point1 != Point2; }
		}

		/// <summary>
		/// Exact floating-point comparison, so rounding noise in X makes a nearly vertical ray
		/// report false.
		/// </summary>
		public bool IsVertical { get { return Point1.X == Point2.X; } }

		public bool IsHorizontal { get { return Point1.Y == Point2.Y; } }

		#endregion

		#region Constructors

		public Ray(Vector point1, Vector point2)
		{
			Point1 = point1;
			Point2 = point2;
		}

		#endregion

		#region Public Methods

		public override bool Equals(object obj)
		{
			return obj is Ray && Equals((Ray)obj);
		}

		public bool Equals(Ray ray)
		{
			// Point2 itself is not compared, so (0,0)->(1,0) equals (0,0)->(5,0) because both
			// share a start and a direction.
			return Point1 == ray.Point1 && (double)Direction == (double)ray.Direction;
		}

		int IComparable.CompareTo(object obj)
		{
			// Unboxing throws for any object that is not a Ray, including null.
			return CompareTo((Ray)obj);
		}

		/// <summary>
		/// Sorts by start point and then by Point2, which can give a nonzero result for two rays
		/// that Equals treats as the same.
		/// </summary>
		public int CompareTo(Ray ray)
		{
			var c = Point1.CompareTo(ray.Point1);

			if (c != 0)
			{
				return c;
			}

			return Point2.CompareTo(ray.Point2);
		}

		public override int GetHashCode()
		{
			// Built from the same two members as Equals, so equal rays get equal hashes even when
			// their Point2 differs.
			return Point1.GetHashCode() ^ Direction.GetHashCode();
		}

		#region Intersections

		/// <summary>
		/// Only points, segments and rays can be contained, so every other shape returns false.
		/// </summary>
		public bool Contains(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			if (s is Vector)
			{
				return Contains((Vector)s);
			}
			if (s is Segment)
			{
				return Contains((Segment)s);
			}
			if (s is Ray)
			{
				return Contains((Ray)s);
			}

			return false;
		}

		public bool Contains(Vector point)
		{
			var d1 = Point1.DistanceSquaredTo(Point2);
			var d2 = point.DistanceSquaredTo(Point2);

			// The point must lie on the line and not behind Point1. With P1=(0,0) and P2=(2,0),
			// the point (5,0) has d2=9, which is more than d1=4 but no more than its squared
			// distance 25 to P1, so it is contained. The point (-1,0) has d2=9, which is more than
			// both 4 and 1, so it is not.
			return Line.Contains(point) && (d2 <= d1 || d2 <= point.DistanceSquaredTo(Point1));
		}

		public bool Contains(Segment seg)
		{
			return Contains(seg.Point1) && Contains(seg.Point2);
		}

		public bool Contains(Ray ray)
		{
			// Both points of the other ray must lie on this ray, and the dot product of the two
			// directions must not be negative. Inside (0,0)->(1,0), the ray (2,0)->(3,0) gives 1
			// and is contained, but (3,0)->(2,0) gives -1 and is not.
			return Contains(ray.Point1) && Contains(ray.Point2)
				&& (Point2.X - Point1.X) * (ray.Point2.X - ray.Point1.X) + (Point2.Y - Point1.Y) * (ray.Point2.Y - ray.Point1.Y) >= 0;
		}

		/// <summary>
		/// A point counts as intersecting when the ray contains it.
		/// </summary>
		public bool IntersectsWith(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			if (s is Vector)
			{
				return Contains((Vector)s);
			}
			if (s is Segment)
			{
				return IntersectsWith((Segment)s);
			}
			if (s is Ray)
			{
				return IntersectsWith((Ray)s);
			}
			if (s is Line)
			{
				return IntersectsWith((Line)s);
			}
			if (s is Circle)
			{
				return IntersectsWith((Circle)s);
			}
			if (s is Rect)
			{
				return IntersectsWith((Rect)s);
			}
			if (s is Polygon)
			{
				return IntersectsWith((Polygon)s);
			}

			return false;
		}

		public bool IntersectsWith(Segment seg)
		{
			var l1p1 = seg.Point1; var l1p2 = seg.Point2;
			var l2p1 = Point1; var l2p2 = Point2;

			var l1p1x = l1p1.X; var l1p2x = l1p2.X; var l2p1x = l2p1.X; var l2p2x = l2p2.X;
			var l1p1y = l1p1.Y; var l1p2y = l1p2.Y; var l2p1y = l2p1.Y; var l2p2y = l2p2.Y;

			// The cross product of the two directions. Zero means parallel or collinear, and even
			// overlapping collinear shapes then report no intersection.
			var d = (l2p2y - l2p1y) * (l1p2x - l1p1x) - (l2p2x - l2p1x) * (l1p2y - l1p1y);

			if (d == 0)
			{
				return false; // parallel
			}

			var n1 = (l2p2x - l2p1x) * (l1p1y - l2p1y) - (l2p2y - l2p1y) * (l1p1x - l2p1x);
			var n2 = (l1p2x - l1p1x) * (l1p1y - l2p1y) - (l1p2y - l1p1y) * (l1p1x - l2p1x);

			// r1 is the position along the segment from 0 to 1, and r2 is the position along the
			// ray in units of Point2-Point1. For the ray (0,0)->(1,0) and the segment
			// (2,-1)->(2,1): d=-2, n1=-1, n2=-4, so r1=0.5 and r2=2, a crossing at (2,0).
			var r1 = n1 / d;
			var r2 = n2 / d;

			// Strict bounds exclude touching a segment endpoint or the ray's own start point.
			return r1 > 0 && r1 < 1 && r2 > 0;
		}

		public bool IntersectsWith(Ray ray)
		{
			var l1p1 = ray.Point1; var l1p2 = ray.Point2;
			var l2p1 = Point1; var l2p2 = Point2;

			var l1p1x = l1p1.X; var l1p2x = l1p2.X; var l2p1x = l2p1.X; var l2p2x = l2p2.X;
			var l1p1y = l1p1.Y; var l1p2y = l1p2.Y; var l2p1y = l2p1.Y; var l2p2y = l2p2.Y;

			var d = (l2p2y - l2p1y) * (l1p2x - l1p1x) - (l2p2x - l2p1x) * (l1p2y - l1p1y);

			if (d == 0)
			{
				return false; // parallel
			}

			var n1 = (l2p2x - l2p1x) * (l1p1y - l2p1y) - (l2p2y - l2p1y) * (l1p1x - l2p1x);
			var n2 = (l1p2x - l1p1x) * (l1p1y - l2p1y) - (l1p2y - l1p1y) * (l1p1x - l2p1x);

			var r1 = n1 / d;
			var r2 = n2 / d;

			// Both rays are unbounded ahead, so only positive parameters are required and there is
			// no upper limit of 1.
			return r1 > 0 && r2 > 0;
		}

		public bool IntersectsWith(Line line)
		{
			return line.IntersectsWith(this);
		}

		public bool IntersectsWith(Circle circle)
		{
			return circle.IntersectsWith(this);
		}

		public bool IntersectsWith(Rect rect)
		{
			return rect.IntersectsWith(this);
		}

		public bool IntersectsWith(Polygon poly)
		{
			if (poly == null)
			{
				throw new ArgumentNullException("poly");
			}

			return poly.IntersectsWith(this);
		}

		public bool IsParallelTo(Segment seg)
		{
			return Line.IsParallelTo(seg.Line);
		}

		public bool IsParallelTo(Ray ray)
		{
			return Line.IsParallelTo(ray.Line);
		}

		public bool IsParallelTo(Line line)
		{
			return Line.IsParallelTo(line);
		}

		public bool CoincidesWith(Segment segment)
		{
			return segment.Line.CoincidesWith(Line) && (Contains(segment.Point1) || Contains(segment.Point2));
		}

		public bool CoincidesWith(Ray ray)
		{
			return ray.Line.CoincidesWith(Line);
		}

		public bool CoincidesWith(Line line)
		{
			return line.CoincidesWith(Line);
		}

		/// <summary>
		/// Nullable results are unwrapped and boxed as IShape, with null meaning no intersection.
		/// Polygons are not handled here, unlike in IntersectsWith.
		/// </summary>
		public IShape FindIntersection(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			if (s is Vector)
			{
				return (IntersectsWith((Vector)s)) ? s : null;
			}
			if (s is Segment)
			{
				var intr = FindIntersection((Segment)s);
				return intr == null ? null : (IShape)intr.Value;
			}
			if (s is Ray)
			{
				var intr = FindIntersection((Ray)s);
				return intr == null ? null : (IShape)intr.Value;
			}
			if (s is Line)
			{
				var intr = FindIntersection((Line)s);
				return intr == null ? null : (IShape)intr.Value;
			}
			if (s is Circle)
			{
				var intr = FindIntersection((Circle)s);
				return intr == null ? null : (IShape)intr.Value;
			}
			if (s is Rect)
			{
				var intr = FindIntersection((Rect)s);
				return intr == null ? null : (IShape)intr.Value;
			}

			throw new NotSupportedException("Intersection type not supported.");
		}

		public Vector? FindIntersection(Segment segment)
		{
			var l1p1 = segment.Point1; var l1p2 = segment.Point2;
			var l2p1 = Point1; var l2p2 = Point2;

			var l1p1x = l1p1.X; var l1p2x = l1p2.X; var l2p1x = l2p1.X; var l2p2x = l2p2.X;
			var l1p1y = l1p1.Y; var l1p2y = l1p2.Y; var l2p1y = l2p1.Y; var l2p2y = l2p2.Y;

			var d = (l2p2y - l2p1y) * (l1p2x - l1p1x) - (l2p2x - l2p1x) * (l1p2y - l1p1y);

			if (d == 0)
			{
				return null; // parallel
			}

			var n1 = (l2p2x - l2p1x) * (l1p1y - l2p1y) - (l2p2y - l2p1y) * (l1p1x - l2p1x);
			var n2 = (l1p2x - l1p1x) * (l1p1y - l2p1y) - (l1p2y - l1p1y) * (l1p1x - l2p1x);

			var r1 = n1 / d;
			var r2 = n2 / d;

			if (r1 > 0 && r1 < 1 && r2 > 0)
			{
				// Puts r1 back into the segment's own equation to get the crossing point.
				return l1p1 + r1 * (l1p2 - l1p1);
			}

			return null;
		}

		public Vector? FindIntersection(Ray ray)
		{
			var l1p1 = ray.Point1; var l1p2 = ray.Point2;
			var l2p1 = Point1; var l2p2 = Point2;

			var l1p1x = l1p1.X; var l1p2x = l1p2.X; var l2p1x = l2p1.X; var l2p2x = l2p2.X;
			var l1p1y = l1p1.Y; var l1p2y = l1p2.Y; var l2p1y = l2p1.Y; var l2p2y = l2p2.Y;

			var d = (l2p2y - l2p1y) * (l1p2x - l1p1x) - (l2p2x - l2p1x) * (l1p2y - l1p1y);

			if (d == 0)
			{
				return null; // parallel
			}

			var n1 = (l2p2x - l2p1x) * (l1p1y - l2p1y) - (l2p2y - l2p1y) * (l1p1x - l2p1x);
			var n2 = (l1p2x - l1p1x) * (l1p1y - l2p1y) - (l1p2y - l1p1y) * (l1p1x - l2p1x);

			var r1 = n1 / d;
			var r2 = n2 / d;

			if (r1 > 0 && r2 > 0)
			{
				return l1p1 + r1 * (l1p2 - l1p1);
			}

			return null;
		}

		public Vector? FindIntersection(Line line)
		{
			return line.FindIntersection(this);
		}

		public Segment? FindIntersection(Circle circle)
		{
			return circle.FindIntersection(this);
		}

		public Segment? FindIntersection(Rect rect)
		{
			return rect.FindIntersection(this);
		}

		#endregion

		#region Distances

		/// <summary>
		/// A null shape throws here, but DistanceSquaredTo lets null fall through to
		/// NotSupportedException, because an is test on null is false.
		/// </summary>
		public double DistanceTo(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			if (s is Vector)
			{
				return DistanceTo((Vector)s);
			}
			if (s is Segment)
			{
				return DistanceTo((Segment)s);
			}
			if (s is Ray)
			{
				return DistanceTo((Ray)s);
			}
			if (s is Line)
			{
				return DistanceTo((Line)s);
			}
			if (s is Circle)
			{
				return DistanceTo((Circle)s);
			}
			if (s is Rect)
			{
				return DistanceTo((Rect)s);
			}
			if (s is Polygon)
			{
				return DistanceTo((Polygon)s);
			}

			throw new NotSupportedException("DistanceTo type not supported.");
		}

		public double DistanceSquaredTo(IShape s)
		{
			if (s is Vector)
			{
				return DistanceSquaredTo((Vector)s);
			}
			if (s is Segment)
			{
				return DistanceSquaredTo((Segment)s);
			}
			if (s is Ray)
			{
				return DistanceSquaredTo((Ray)s);
			}
			if (s is Line)
			{
				return DistanceSquaredTo((Line)s);
			}
			if (s is Circle)
			{
				return DistanceSquaredTo((Circle)s);
			}
			if (s is Rect)
			{
				return DistanceSquaredTo((Rect)s);
			}
			if (s is Polygon)
			{
				return DistanceSquaredTo((Polygon)s);
			}

			throw new NotSupportedException("DistanceSquaredTo type not supported.");
		}

		public double DistanceTo(Vector point)
		{
			// The distance is measured from the point to its projection on the ray, or to Point1
			// when the point lies behind the start.
			return point.DistanceTo(FindClosestPoint(point));
		}

		public double DistanceSquaredTo(Vector point)
		{
			return point.DistanceSquaredTo(FindClosestPoint(point));
		}

		public double DistanceTo(Segment seg)
		{
			return seg.DistanceTo(this);
		}

		public double DistanceSquaredTo(Segment seg)
		{
			return seg.DistanceSquaredTo(this);
		}

		public double DistanceTo(Ray ray)
		{
			// Crossing rays are at distance 0. Otherwise the nearest pair always includes one of
			// the two start points, so the result is the smaller distance from each start point to
			// the other ray. This also gives 0 for collinear rays that overlap, which the
			// intersection test rejects as parallel.
			if (IntersectsWith(ray))
			{
				return 0;
			}

			return Math.Min(Point1.DistanceTo(ray), ray.Point1.DistanceTo(this));
		}

		public double DistanceSquaredTo(Ray ray)
		{
			if (IntersectsWith(ray))
			{
				return 0;
			}

			return Math.Min(Point1.DistanceSquaredTo(ray), ray.Point1.DistanceSquaredTo(this));
		}

		public double DistanceTo(Line line)
		{
			return line.DistanceTo(this);
		}

		public double DistanceSquaredTo(Line line)
		{
			return line.DistanceSquaredTo(this);
		}

		public double DistanceTo(Circle circle)
		{
			return circle.DistanceTo(this);
		}

		public double DistanceSquaredTo(Circle circle)
		{
			return circle.DistanceSquaredTo(this);
		}

		public double DistanceTo(Rect rect)
		{
			return rect.DistanceTo(this);
		}

		public double DistanceSquaredTo(Rect rect)
		{
			return rect.DistanceSquaredTo(this);
		}

		public double DistanceTo(Polygon poly)
		{
			return poly.DistanceTo(this);
		}

		public double DistanceSquaredTo(Polygon poly)
		{
			return poly.DistanceSquaredTo(this);
		}

		#endregion

		#region Position Tests

		public bool IsLeftOf(double x)
		{
			// The start point must be left of x and the ray must not head rightward, so the whole
			// ray stays left. A vertical ray qualifies.
			return Point1.IsLeftOf(x) && Point2.X <= Point1.X;
		}

		public bool IsRightOf(double x)
		{
			return Point1.IsRightOf(x) && Point2.X >= Point1.X;
		}

		public bool IsAbove(double y)
		{
			return Point1.IsAbove(y) && Point2.Y <= Point1.Y;
		}

		public bool IsBelow(double y)
		{
			return Point1.IsBelow(y) && Point2.Y >= Point1.Y;
		}

		#endregion

		public Vector FindClosestPoint(Vector point)
		{
			var p1 = Point1;
			var p2 = Point2;
			var p3 = point;

			var p1x = p1.X; var p2x = p2.X; var p3x = p3.X;
			var p1y = p1.Y; var p2y = p2.Y; var p3y = p3.Y;

			var dp1p3 = (p3x - p1x) * (p2x - p1x) + (p3y - p1y) * (p2y - p1y);
			var l1m = (p2 - p1).MagnitudeSquared;

			// u is the projection of the point onto the direction, measured in lengths of
			// Point2-Point1. With P1=(0,0) and P2=(2,0), the point (3,4) gives 6/4=1.5 and the
			// result (3,0).
			var u = dp1p3 / l1m;

			// Clamped only at the start because the ray has no end. The point (-1,1) gives u=-0.5
			// and maps to Point1.
			if (u <= 0)
			{
				return p1;
			}

			return p1 + u * (p2 - p1);
		}

		public Ray Normalize()
		{
			var v = Point2 - Point1;
			// Moves Point2 to unit distance from Point1 along the same direction, so the result
			// stays Equal to the original ray.
			var p2 = Point1 + v.Normalize();

			return new Ray(Point1, p2);
		}

		#endregion

		#region Operators

		public static bool operator ==(Ray r1, Ray r2)
		{
			// Both operators defer to Equals, so they compare start point and direction rather
			// than both stored points.
			return r1.Equals(r2);
		}

		public static bool operator !=(Ray r1, Ray r2)
		{
			return !r1.Equals(r2);
		}

		#endregion
	}
}
