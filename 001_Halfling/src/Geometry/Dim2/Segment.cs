/*
 * Represents a closed segment as a value type holding its two ends, and answers containment,
 * intersection, distance and side tests. Point and segment work goes through ShapeMath on the
 * ShapeMath.Linear form built by ShapeMath.Of. Rays are sent to Ray's own methods, and lines,
 * circles, rectangles and polygons receive this segment in their own methods. Equality, ordering
 * and hashing all take the ends in order, so a segment and its reverse differ.
 */
using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// The straight piece between Point1 and Point2, both ends included. Equal segments have equal
	/// points in the same order.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Segment : IBounded2DShape, IEquatable<Segment>, IComparable, IComparable<Segment>
	{
		#region Fields

		/// <summary>
		/// Never assigned, so both ends are the default point.
		/// </summary>
		public static readonly Segment Zero;

		[Serial]
		[PortableHash]
		public Vector Point1;

		[Serial]
		[PortableHash]
		public Vector Point2;

		#endregion

		#region Properties

		public double Length { get { return Point1.DistanceTo(Point2); } }

		/// <summary>
		/// Avoids the square root when only comparisons are needed.
		/// </summary>
		public double LengthSquared { get { return Point1.DistanceSquaredTo(Point2); } }

		/// <summary>
		/// A zero-length segment gives a line whose two points coincide.
		/// </summary>
		public Line Line { get { return new Line(Point1, Point2); } }

		/// <summary>
		/// The box spanned by the two ends, in whichever order they are stored.
		/// </summary>
		public Rect BoundingRect { get { return Rect.BoundPoints(Point1, Point2); } }

		#endregion

		#region Constructors

		public Segment(Vector point1, Vector point2)
		{
			Point1 = point1;
			Point2 = point2;
		}

		#endregion

		#region Public Methods

		public override bool Equals(object obj)
		{
			return obj is Segment && Equals((Segment)obj);
		}

		public bool Equals(Segment seg)
		{
			return Point1 == seg.Point1 && Point2 == seg.Point2;
		}

		int IComparable.CompareTo(object obj)
		{
			// Anything that is not a boxed Segment makes the cast throw.
			return CompareTo((Segment)obj);
		}

		public int CompareTo(Segment seg)
		{
			var c = Point1.CompareTo(seg.Point1);
			// Point2 decides only when the first ends compare equal.
			return c != 0 ? c : Point2.CompareTo(seg.Point2);
		}

		public override int GetHashCode()
		{
			// The multiplier keeps a zero-length segment from hashing to 0, and usually separates
			// a segment from its reverse.
			return Point1.GetHashCode() ^ (Point2.GetHashCode() * 31);
		}

		public override string ToString()
		{
			return Point1 + "-" + Point2;
		}

		#region Intersections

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
				// Contained segments are tested by their ends.
				return Contains((Segment)s);
			}

			// Rays, lines and shapes with area never fit in a segment.
			return false;
		}

		public bool Contains(Vector point)
		{
			return ShapeMath.Contains(ShapeMath.Of(this), point);
		}

		public bool Contains(Segment seg)
		{
			// A segment is straight, so if both ends of the other lie on this one, every point
			// between them does too.
			return Contains(seg.Point1) && Contains(seg.Point2);
		}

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
				// Ray's own rule, which leaves out touching at the ends.
				return ((Ray)s).IntersectsWith(this);
			}
			if (s is Line || s is Circle || s is Rect || s is Polygon)
			{
				// Those types take a Segment in their own IntersectsWith.
				return s.IntersectsWith(this);
			}

			return false;
		}

		public bool IntersectsWith(Segment seg)
		{
			Vector p;
			return ShapeMath.Intersect(ShapeMath.Of(this), ShapeMath.Of(seg), out p);
		}

		public IShape FindIntersection(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			if (s is Vector)
			{
				return Contains((Vector)s) ? s : null;
			}
			if (s is Segment)
			{
				var intr = FindIntersection((Segment)s);
				return intr == null ? null : (IShape)intr.Value;
			}
			if (s is Ray)
			{
				// Ray's answer for a segment, boxed as an IShape when present.
				var intr = ((Ray)s).FindIntersection(this);
				return intr == null ? null : (IShape)intr.Value;
			}
			// Polygons are not in this list and reach the throw below.
			if (s is Line || s is Circle || s is Rect)
			{
				// Those types take a Segment in their own FindIntersection.
				return s.FindIntersection(this);
			}

			throw new NotSupportedException("Intersection type not supported.");
		}

		/// <summary>
		/// The crossing point, or for overlapping collinear segments the first shared point from
		/// Point1; null when they do not meet. Touching at an end counts.
		/// </summary>
		public Vector? FindIntersection(Segment seg)
		{
			Vector p;
			if (ShapeMath.Intersect(ShapeMath.Of(this), ShapeMath.Of(seg), out p))
			{
				return p;
			}
			return null;
		}

		/// <summary>
		/// The part of this segment inside the disc, or null.
		/// </summary>
		public Segment? FindIntersection(Circle circle)
		{
			// The disc does the clipping.
			return circle.FindIntersection(this);
		}

		#endregion

		#region Distances

		public double DistanceTo(IShape s)
		{
			return Math.Sqrt(DistanceSquaredTo(s));
		}

		public double DistanceSquaredTo(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			if (s is Vector)
			{
				return DistanceSquaredTo((Vector)s);
			}
			ShapeMath.Linear l;
			if (ShapeMath.TryLinear(s, out l))
			{
				// Segments, rays and lines are measured by one linear-to-linear distance.
				return ShapeMath.DistanceSquared(ShapeMath.Of(this), l);
			}
			if (s is Circle || s is Rect || s is Polygon)
			{
				// Those types take a Segment in their own DistanceSquaredTo.
				return s.DistanceSquaredTo(this);
			}

			throw new NotSupportedException("DistanceSquaredTo type not supported.");
		}

		public double DistanceTo(Vector point)
		{
			return Math.Sqrt(DistanceSquaredTo(point));
		}

		public double DistanceSquaredTo(Vector point)
		{
			// The distance from the point to the nearest spot on the closed segment, computed
			// through its linear form.
			return ShapeMath.DistanceSquared(ShapeMath.Of(this), point);
		}

		#endregion

		#region Position Tests

		public bool IsLeftOf(double x)
		{
			// Every point of a segment lies between its ends, so both ends being strictly left is
			// enough.
			return Point1.IsLeftOf(x) && Point2.IsLeftOf(x);
		}

		public bool IsRightOf(double x)
		{
			return Point1.IsRightOf(x) && Point2.IsRightOf(x);
		}

		public bool IsAbove(double y)
		{
			// Y grows downward, so both ends having a smaller Y than y puts the segment above it.
			return Point1.IsAbove(y) && Point2.IsAbove(y);
		}

		public bool IsBelow(double y)
		{
			return Point1.IsBelow(y) && Point2.IsBelow(y);
		}

		#endregion

		#endregion

		#region Operators

		public static bool operator ==(Segment s1, Segment s2)
		{
			return s1.Equals(s2);
		}

		public static bool operator !=(Segment s1, Segment s2)
		{
			return !s1.Equals(s2);
		}

		#endregion
	}
}
