/*
 * Holds an axis-aligned rectangle as a value type with X, Y, Width and Height as doubles. Edges,
 * corners and side segments are all derived from those four fields. Queries against points,
 * segments, rays, lines and other rectangles are computed here, the linear ones by clipping a
 * ShapeMath.Linear against the rectangle. Circles and polygons are handed to their own methods.
 * Conversions to and from IntRect let pixel rectangles mix in, with edges rounded on the way to
 * IntRect.
 */
using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// An axis-aligned rectangle, edges included. Y grows downward, so Top is the smaller Y.
	/// Setting an edge moves only that edge; setting Location or Center moves the whole rectangle.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Rect : IBounded2DShape, IEquatable<Rect>, IComparable, IComparable<Rect>
	{
		#region Fields

		/// <summary>
		/// Never assigned, so it keeps the default: all four fields are 0.
		/// </summary>
		public static readonly Rect Zero;

		[Serial]
		[PortableHash]
		public double X;

		[Serial]
		[PortableHash]
		public double Y;

		[Serial]
		[PortableHash]
		public double Width;

		[Serial]
		[PortableHash]
		public double Height;

		#endregion

		#region Properties

		public double Left
		{
			get { return X; }
			// Width is changed using the old X before X moves, which keeps Right fixed. Example:
			// X=2, Width=5 (Right 7), then Left=0 gives Width 7 and X 0, so Right is still 7.
			set { Width += X - value; X = value; }
		}

		public double Top
		{
			get { return Y; }
			set { Height += Y - value; Y = value; }
		}

		public double Right
		{
			get { return X + Width; }
			// Only Width changes. A value below X leaves a negative width.
			set { Width = value - X; }
		}

		public double Bottom
		{
			get { return Y + Height; }
			set { Height = value - Y; }
		}

		public Vector Location
		{
			get { return new Vector(X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public Vector Size
		{
			get { return new Vector(Width, Height); }
			set { Width = value.X; Height = value.Y; }
		}

		public Vector Center
		{
			get { return new Vector(X + Width / 2, Y + Height / 2); }
			// Moves the rectangle so its centre lands on the value, keeping its size.
			set { X = value.X - Width / 2; Y = value.Y - Height / 2; }
		}

		public Vector TopLeft { get { return new Vector(Left, Top); } }

		public Vector TopRight { get { return new Vector(Right, Top); } }

		public Vector BottomLeft { get { return new Vector(Left, Bottom); } }

		public Vector BottomRight { get { return new Vector(Right, Bottom); } }

		public Segment TopSegment { get { return new Segment(TopLeft, TopRight); } }

		public Segment RightSegment { get { return new Segment(TopRight, BottomRight); } }

		/// <summary>
		/// The four sides chain corner to corner, clockwise on screen: top left to right, right
		/// side down, bottom right to left, left side up.
		/// </summary>
		public Segment BottomSegment { get { return new Segment(BottomRight, BottomLeft); } }

		public Segment LeftSegment { get { return new Segment(BottomLeft, TopLeft); } }

		public double Area { get { return Width * Height; } }

		/// <summary>
		/// Zero or negative extents are not positive. Regularize flips negative ones.
		/// </summary>
		public bool IsPositive { get { return Width > 0 && Height > 0; } }

		/// <summary>
		/// Already axis-aligned, so it bounds itself.
		/// </summary>
		public Rect BoundingRect { get { return this; } }

		#endregion

		#region Constructors

		public Rect(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public Rect(Vector location, Vector size)
			: this(location.X, location.Y, size.X, size.Y)
		{
		}

		#endregion

		#region Public Methods

		public static Rect FromEdges(double left, double top, double right, double bottom)
		{
			return new Rect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// The smallest rectangle holding all the points; Zero when none are given.
		/// </summary>
		public static Rect BoundPoints(params Vector[] points)
		{
			// With no points, the default all-zero rectangle is returned.
			if (points.Length == 0)
			{
				return Zero;
			}
			// The bounds start from the first point, so no infinities are needed. Example: (3,1)
			// and (0,4) give edges 0, 1, 3, 4, which is Rect(0,1,3,3).
			double l = points[0].X, t = points[0].Y, r = l, b = t;
			foreach (var p in points)
			{
				l = Math.Min(l, p.X);
				t = Math.Min(t, p.Y);
				r = Math.Max(r, p.X);
				b = Math.Max(b, p.Y);
			}
			return FromEdges(l, t, r, b);
		}

		/// <summary>
		/// This rectangle grown by dx on the left and right and by dy on the top and bottom.
		/// </summary>
		public Rect Inflate(double dx, double dy)
		{
			// A negative dx or dy shrinks the rectangle instead, and it can push the width or
			// height below zero.
			return new Rect(X - dx, Y - dy, Width + 2 * dx, Height + 2 * dy);
		}

		/// <summary>
		/// The same area with a negative width or height flipped to positive.
		/// </summary>
		public Rect Regularize()
		{
			// Example: Rect(5,0,-3,2) has Left 5 and Right 2, so the result is FromEdges(2,0,5,2)
			// = Rect(2,0,3,2).
			return FromEdges(Math.Min(Left, Right), Math.Min(Top, Bottom), Math.Max(Left, Right), Math.Max(Top, Bottom));
		}

		public Rect Union(Rect rect)
		{
			// The bounding box of both rectangles, which also covers any gap between them.
			return FromEdges(Math.Min(Left, rect.Left), Math.Min(Top, rect.Top), Math.Max(Right, rect.Right), Math.Max(Bottom, rect.Bottom));
		}

		/// <summary>
		/// The corners clockwise on screen from the top-left.
		/// </summary>
		public Polygon ToPolygon()
		{
			return new Polygon(TopLeft, TopRight, BottomRight, BottomLeft);
		}

		public override bool Equals(object obj)
		{
			return obj is Rect && Equals((Rect)obj);
		}

		public bool Equals(Rect rect)
		{
			return X == rect.X && Y == rect.Y && Width == rect.Width && Height == rect.Height;
		}

		int IComparable.CompareTo(object obj)
		{
			// Anything that is not a boxed Rect makes the cast throw.
			return CompareTo((Rect)obj);
		}

		/// <summary>
		/// Orders by location, then by size.
		/// </summary>
		public int CompareTo(Rect rect)
		{
			var c = Location.CompareTo(rect.Location);
			// Size decides only when the locations compare equal.
			return c != 0 ? c : Size.CompareTo(rect.Size);
		}

		public override int GetHashCode()
		{
			// The multiplier keeps a rectangle whose location equals its size from hashing to 0,
			// as a plain XOR would.
			return Location.GetHashCode() ^ (Size.GetHashCode() * 31);
		}

		public override string ToString()
		{
			return "{" + X + ", " + Y + ", " + Width + ", " + Height + "}";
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
				return Contains(seg.Point1) && Contains(seg.Point2);
			}
			if (s is Circle)
			{
				var c = (Circle)s;
				// For an axis-aligned rectangle, a disc fits exactly when its bounding square
				// fits.
				return Contains(c.BoundingRect);
			}
			if (s is Rect)
			{
				return Contains((Rect)s);
			}
			if (s is Polygon)
			{
				// Since this rectangle is axis-aligned, a polygon fits exactly when its bounding
				// box does.
				return Contains(((Polygon)s).BoundingRect);
			}

			// Rays and lines are endless.
			return false;
		}

		public bool Contains(Vector point)
		{
			// Edges are included, unlike IntRect's half-open test. Rect(0,0,10,10) contains
			// (10,10).
			return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
		}

		public bool Contains(Rect rect)
		{
			return rect.Left >= Left && rect.Right <= Right && rect.Top >= Top && rect.Bottom <= Bottom;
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
				double t0, t1;
				// Only ShapeMath.Clip's yes-or-no result is used here. The parameter range it
				// reports is ignored.
				return ShapeMath.Clip(l, this, out t0, out t1);
			}
			if (s is Rect)
			{
				return IntersectsWith((Rect)s);
			}
			if (s is Circle || s is Polygon)
			{
				return s.IntersectsWith(this);
			}

			return false;
		}

		/// <summary>
		/// True when they overlap or share an edge or corner.
		/// </summary>
		public bool IntersectsWith(Rect rect)
		{
			// The comparisons use <=, so touching counts. Rect(0,0,5,5) and Rect(5,0,5,5)
			// intersect along x = 5.
			return rect.Left <= Right && Left <= rect.Right && rect.Top <= Bottom && Top <= rect.Bottom;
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
			if (s is Rect)
			{
				var intr = FindIntersection((Rect)s);
				return intr == null ? null : (IShape)intr.Value;
			}

			// Circles and polygons are not handled here and throw.
			throw new NotSupportedException("Intersection type not supported.");
		}

		/// <summary>
		/// The overlap, or null when apart; rectangles that only touch give a zero-size overlap.
		/// </summary>
		public Rect? FindIntersection(Rect rect)
		{
			if (!IntersectsWith(rect))
			{
				return null;
			}
			// Rectangles that only touch give zero width or height here.
			return FromEdges(Math.Max(Left, rect.Left), Math.Max(Top, rect.Top), Math.Min(Right, rect.Right), Math.Min(Bottom, rect.Bottom));
		}

		/// <summary>
		/// The part of the segment inside this rectangle, or null.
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
				double t0, t1;
				if (ShapeMath.Clip(l, this, out t0, out t1))
				{
					// If any part of the linear shape lies inside, the distance is 0.
					return 0;
				}
				var best = double.PositiveInfinity;
				// Otherwise the nearest point of the rectangle lies on its boundary, so the
				// smallest distance to the four sides is the answer.
				foreach (var edge in new[] { TopSegment, RightSegment, BottomSegment, LeftSegment })
				{
					best = Math.Min(best, ShapeMath.DistanceSquared(ShapeMath.Of(edge), l));
				}
				return best;
			}
			if (s is Rect)
			{
				var r = (Rect)s;
				// Each axis gap is clamped at 0 where the rectangles overlap on that axis.
				// Example: Rect(0,0,2,2) and Rect(5,6,1,1) give dx = 3 and dy = 4, so the result
				// is 25 (distance 5).
				var dx = Math.Max(0, Math.Max(r.Left - Right, Left - r.Right));
				var dy = Math.Max(0, Math.Max(r.Top - Bottom, Top - r.Bottom));
				return dx * dx + dy * dy;
			}
			if (s is Circle || s is Polygon)
			{
				return s.DistanceSquaredTo(this);
			}

			throw new NotSupportedException("DistanceSquaredTo type not supported.");
		}

		public double DistanceSquaredTo(Vector point)
		{
			// Example: Rect(0,0,4,4) and the point (7,-3) give dx = 3 and dy = 3, so the result is
			// 18. A point inside gives 0.
			var dx = Math.Max(0, Math.Max(Left - point.X, point.X - Right));
			var dy = Math.Max(0, Math.Max(Top - point.Y, point.Y - Bottom));
			return dx * dx + dy * dy;
		}

		#endregion

		#region Position Tests

		public bool IsLeftOf(double x)
		{
			// The test is strict, since edges are included. A rectangle whose right edge lies on x
			// is not left of it.
			return Right < x;
		}

		public bool IsRightOf(double x)
		{
			return Left > x;
		}

		public bool IsAbove(double y)
		{
			return Bottom < y;
		}

		public bool IsBelow(double y)
		{
			return Top > y;
		}

		#endregion

		#endregion

		#region Private Methods

		private Segment? Clip(ShapeMath.Linear l)
		{
			double t0, t1;
			// Arguments are evaluated left to right, so Clip fills t0 and t1 before they are read
			// for ClipToSegment.
			return ShapeMath.ClipToSegment(l, ShapeMath.Clip(l, this, out t0, out t1), t0, t1);
		}

		#endregion

		#region Operators

		public static bool operator ==(Rect r1, Rect r2)
		{
			return r1.Equals(r2);
		}

		public static bool operator !=(Rect r1, Rect r2)
		{
			return !r1.Equals(r2);
		}

		public static implicit operator Rect(IntRect r)
		{
			// Every int converts to double exactly, so this conversion can be implicit.
			return new Rect(r.X, r.Y, r.Width, r.Height);
		}

		/// <summary>
		/// Rounds each edge to the nearest integer, so rectangles that share an edge still do.
		/// </summary>
		public static explicit operator IntRect(Rect r)
		{
			// Math.Round's default rounds halves to even, so 2.5 becomes 2. Example: edges 0.4, 0,
			// 2.6, 1 become IntRect(0,0,3,1).
			return IntRect.FromEdges((int)Math.Round(r.Left), (int)Math.Round(r.Top), (int)Math.Round(r.Right), (int)Math.Round(r.Bottom));
		}

		#endregion
	}
}
