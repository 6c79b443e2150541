/*
 * Models a closed disc by center and radius and answers containment, intersection, distance and
 * side-of-line queries against other shapes. The IShape methods dispatch on the argument's runtime
 * type. Points use squared distance to the center, shapes that ShapeMath.TryLinear accepts go
 * through its linear form, and rects and polygons use their own distance to the center. Equality
 * compares center and radius exactly.
 */
using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A filled disc, its rim included.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Circle : IBounded2DShape, IEquatable<Circle>
	{
		#region Fields

		[Serial]
		[PortableHash]
		public Vector Center;

		[Serial]
		[PortableHash]
		public double Radius;

		#endregion

		#region Properties

		public Rect BoundingRect
		{
			// The corner is the center minus the radius on each axis, and both sides are twice the
			// radius: center (5,5) with radius 2 gives (3, 3, 4, 4).
			get { return new Rect(Center.X - Radius, Center.Y - Radius, 2 * Radius, 2 * Radius); }
		}

		#endregion

		#region Constructors

		public Circle(Vector center, double radius)
		{
			Center = center;
			Radius = radius;
		}

		public Circle(double x, double y, double radius)
		{
			Center = new Vector(x, y);
			Radius = radius;
		}

		#endregion

		#region Public Methods

		public override bool Equals(object obj)
		{
			return obj is Circle && Equals((Circle)obj);
		}

		public bool Equals(Circle c)
		{
			// Exact floating-point comparison, so circles that differ only by rounding error are
			// unequal.
			return Center == c.Center && Radius == c.Radius;
		}

		public override int GetHashCode()
		{
			// Built from the same two fields Equals compares, so equal circles hash alike.
			return Center.GetHashCode() ^ Radius.GetHashCode();
		}

		public override string ToString()
		{
			return Center + " r" + Radius;
		}

		/// <summary>
		/// The point on the rim in the given direction from the center.
		/// </summary>
		public Vector FindPointAtDirection(Direction direction)
		{
			return Center + Vector.FromAngle(direction) * Radius;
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
				// A disc is convex, so holding both endpoints means holding the whole segment; the
				// rect corners and polygon points below rely on the same rule.
				return Contains(seg.Point1) && Contains(seg.Point2);
			}
			if (s is Circle)
			{
				var c = (Circle)s;
				// The other disc fits when the center distance plus its radius is at most ours:
				// radius 5 at the origin holds radius 2 centered at (3,0), since 3 + 2 = 5.
				return Center.DistanceTo(c.Center) + c.Radius <= Radius;
			}
			if (s is Rect)
			{
				var r = (Rect)s;
				return Contains(r.TopLeft) && Contains(r.TopRight) && Contains(r.BottomLeft) && Contains(r.BottomRight);
			}
			if (s is Polygon)
			{
				foreach (var p in ((Polygon)s).Points)
				{
					if (!Contains(p))
					{
						return false;
					}
				}
				return true;
			}

			// Rays and lines are endless.
			return false;
		}

		public bool Contains(Vector point)
		{
			// Squared distances avoid a square root, and <= counts points on the rim as inside.
			return Center.DistanceSquaredTo(point) <= Radius * Radius;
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
			if (ShapeMath.TryLinear(s, out l))
			{
				return ShapeMath.DistanceSquared(l, Center) <= Radius * Radius;
			}
			if (s is Circle)
			{
				var c = (Circle)s;
				// Discs meet when the center distance is at most the sum of the radii: with radii
				// 1 and 2 and centers 3 apart, 9 <= 9, so touching counts.
				var r = Radius + c.Radius;
				return Center.DistanceSquaredTo(c.Center) <= r * r;
			}
			if (s is Rect || s is Polygon)
			{
				return s.DistanceSquaredTo(Center) <= Radius * Radius;
			}

			// Shape types not handled above give false rather than throwing.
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
				var intr = Clip(l);
				return intr == null ? null : (IShape)intr.Value;
			}

			// Circles, rects and polygons reach this point and throw.
			throw new NotSupportedException("Intersection type not supported.");
		}

		/// <summary>
		/// The part of the segment inside the disc, or null.
		/// </summary>
		public Segment? FindIntersection(Segment seg)
		{
			return Clip(ShapeMath.Of(seg));
		}

		public Segment? FindIntersection(Ray ray)
		{
			return Clip(ShapeMath.Of(ray));
		}

		public Segment? FindIntersection(Line line)
		{
			return Clip(ShapeMath.Of(line));
		}

		#endregion

		#region Distances

		public double DistanceTo(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			double d;
			if (s is Circle)
			{
				var c = (Circle)s;
				// For a circle, its radius is subtracted here and ours below: centers 10 apart
				// with radii 2 and 3 give 10 - 2 - 3 = 5, while overlapping discs clamp to 0.
				d = Center.DistanceTo(c.Center) - c.Radius;
			}
			else
			{
				d = Math.Sqrt(CenterDistanceSquaredTo(s));
			}
			return Math.Max(0, d - Radius);
		}

		public double DistanceSquaredTo(IShape s)
		{
			// Squares the clamped distance, so any overlap gives 0.
			var d = DistanceTo(s);
			return d * d;
		}

		#endregion

		#region Position Tests

		public bool IsLeftOf(double x)
		{
			// Strict test: a disc whose rim touches x is not left of it.
			return Center.X + Radius < x;
		}

		public bool IsRightOf(double x)
		{
			return Center.X - Radius > x;
		}

		public bool IsAbove(double y)
		{
			// Above means lower Y values here: the bottom of the disc, Center.Y + Radius, must be
			// below y.
			return Center.Y + Radius < y;
		}

		public bool IsBelow(double y)
		{
			return Center.Y - Radius > y;
		}

		#endregion

		#endregion

		#region Private Methods

		private double CenterDistanceSquaredTo(IShape s)
		{
			if (s is Vector)
			{
				return Center.DistanceSquaredTo((Vector)s);
			}
			ShapeMath.Linear l;
			if (ShapeMath.TryLinear(s, out l))
			{
				return ShapeMath.DistanceSquared(l, Center);
			}
			if (s is Rect || s is Polygon)
			{
				return s.DistanceSquaredTo(Center);
			}

			// Unlike IntersectsWith, shape types not handled here throw; DistanceTo handles
			// circles before it calls this.
			throw new NotSupportedException("DistanceTo type not supported.");
		}

		private Segment? Clip(ShapeMath.Linear l)
		{
			double t0, t1;
			// ShapeMath.Clip fills t0 and t1, and ClipToSegment takes them together with Clip's
			// result to give a segment or null.
			return ShapeMath.ClipToSegment(l, ShapeMath.Clip(l, this, out t0, out t1), t0, t1);
		}

		#endregion

		#region Operators

		public static bool operator ==(Circle c1, Circle c2)
		{
			return c1.Equals(c2);
		}

		public static bool operator !=(Circle c1, Circle c2)
		{
			return !c1.Equals(c2);
		}

		#endregion
	}
}
