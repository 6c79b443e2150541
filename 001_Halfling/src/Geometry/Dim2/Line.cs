/*
 * Models the endless line through two stored points as a value type and answers containment,
 * intersection, distance and side tests against other shapes. Points and linear shapes are handled
 * here by turning both this line and the other shape into ShapeMath.Linear forms. Circles,
 * rectangles and polygons are handed to their own methods with this line as the argument, so those
 * types must answer for a Line without calling back here. The side tests can only be true for a
 * line that is exactly vertical or horizontal.
 */
using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// The endless straight line through Point1 and Point2. Equality compares the two points, so
	/// the same line given by other points is not equal; CoincidesWith compares the lines.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Line : I2DShape, IEquatable<Line>
	{
		#region Fields

		[Serial]
		[PortableHash]
		public Vector Point1;

		[Serial]
		[PortableHash]
		public Vector Point2;

		#endregion

		#region Properties

		public bool IsVertical { get { return Point1.X == Point2.X; } }

		public bool IsHorizontal { get { return Point1.Y == Point2.Y; } }

		#endregion

		#region Constructors

		public Line(Vector point1, Vector point2)
		{
			Point1 = point1;
			Point2 = point2;
		}

		#endregion

		#region Public Methods

		public override bool Equals(object obj)
		{
			return obj is Line && Equals((Line)obj);
		}

		public bool Equals(Line line)
		{
			return Point1 == line.Point1 && Point2 == line.Point2;
		}

		public override int GetHashCode()
		{
			return Point1.GetHashCode() ^ (Point2.GetHashCode() * 31);
		}

		public bool IsParallelTo(Line line)
		{
			var d1 = Point2 - Point1;
			var d2 = line.Point2 - line.Point1;
			// Two directions are parallel when their cross product is near zero. The tolerance
			// grows with the squared lengths, so long direction vectors are not judged by a fixed
			// cutoff. Example: d1 = (1,0) and d2 = (0,1) give a cross product of 1 against a
			// tolerance of Epsilon·2, so they are not parallel.
			return Math.Abs(Vector.CrossProduct(d1, d2)) <= ShapeMath.Epsilon * Math.Max(1, d1.MagnitudeSquared + d2.MagnitudeSquared);
		}

		/// <summary>
		/// True when both are the same set of points.
		/// </summary>
		public bool CoincidesWith(Line line)
		{
			// Parallel lines that share even one point are the same line, so testing one point of
			// the other line is enough.
			return IsParallelTo(line) && Contains(line.Point1);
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
				var seg = (Segment)s;
				// A segment lies on a straight line exactly when both of its ends do.
				return Contains(seg.Point1) && Contains(seg.Point2);
			}
			if (s is Ray)
			{
				var ray = (Ray)s;
				// A ray is held when both of its stored points are on this line, since the line
				// then runs along the ray's whole direction.
				return Contains(ray.Point1) && Contains(ray.Point2);
			}
			if (s is Line)
			{
				return CoincidesWith((Line)s);
			}

			return false;
		}

		public bool Contains(Vector point)
		{
			return ShapeMath.OnLine(ShapeMath.Of(this), point);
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
			ShapeMath.Linear l;
			// Segments, rays and lines share one linear intersection test. The point it finds is
			// thrown away here.
			if (ShapeMath.TryLinear(s, out l))
			{
				Vector p;
				return ShapeMath.Intersect(ShapeMath.Of(this), l, out p);
			}
			if (s is Circle || s is Rect || s is Polygon)
			{
				return s.IntersectsWith(this);
			}

			return false;
		}

		public bool IntersectsWith(Ray ray)
		{
			return IntersectsWith((IShape)ray);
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
			ShapeMath.Linear l;
			if (ShapeMath.TryLinear(s, out l))
			{
				Vector p;
				// The found point is boxed as an IShape, and null means the two do not meet.
				return ShapeMath.Intersect(ShapeMath.Of(this), l, out p) ? (IShape)p : null;
			}
			if (s is Circle || s is Rect)
			{
				// Polygons are not in this list, so a polygon reaches the NotSupportedException
				// below.
				return s.FindIntersection(this);
			}

			throw new NotSupportedException("Intersection type not supported.");
		}

		/// <summary>
		/// The point where the ray meets this line (its origin included), or null. A ray lying
		/// along the line gives its origin.
		/// </summary>
		public Vector? FindIntersection(Ray ray)
		{
			// A null IShape casts to a null Vector?. Otherwise the result is the boxed point from
			// the linear test.
			return (Vector?)FindIntersection((IShape)ray);
		}

		public Vector? FindIntersection(Segment seg)
		{
			return (Vector?)FindIntersection((IShape)seg);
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
				return ShapeMath.DistanceSquared(ShapeMath.Of(this), (Vector)s);
			}
			ShapeMath.Linear l;
			if (ShapeMath.TryLinear(s, out l))
			{
				// Segments, rays and lines are measured by one linear-to-linear distance.
				return ShapeMath.DistanceSquared(ShapeMath.Of(this), l);
			}
			if (s is Circle || s is Rect || s is Polygon)
			{
				return s.DistanceSquaredTo(this);
			}

			throw new NotSupportedException("DistanceSquaredTo type not supported.");
		}

		#endregion

		#region Position Tests

		/// <summary>
		/// Only a vertical line can lie wholly to one side.
		/// </summary>
		public bool IsLeftOf(double x)
		{
			// A line that is not vertical crosses every vertical x, so it is never wholly on one
			// side.
			return IsVertical && Point1.X < x;
		}

		public bool IsRightOf(double x)
		{
			return IsVertical && Point1.X > x;
		}

		public bool IsAbove(double y)
		{
			// Y grows downward, so a horizontal line is above y when its Y is smaller.
			return IsHorizontal && Point1.Y < y;
		}

		public bool IsBelow(double y)
		{
			return IsHorizontal && Point1.Y > y;
		}

		#endregion

		#endregion

		#region Operators

		public static bool operator ==(Line l1, Line l2)
		{
			return l1.Equals(l2);
		}

		public static bool operator !=(Line l1, Line l2)
		{
			return !l1.Equals(l2);
		}

		#endregion
	}
}
