using System;
using System.Drawing;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A point or displacement in the plane. Y grows downward, and angles grow from +X toward +Y.
	/// As a shape it is a single point.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Vector : IBounded2DShape, IEquatable<Vector>, IComparable, IComparable<Vector>
	{
		#region Fields

		public static readonly Vector Zero;

		[Serial]
		[PortableHash]
		public double X;

		[Serial]
		[PortableHash]
		public double Y;

		#endregion

		#region Properties

		public double Magnitude { get { return Math.Sqrt(X * X + Y * Y); } }

		public double MagnitudeSquared { get { return X * X + Y * Y; } }

		public Rect BoundingRect { get { return new Rect(X, Y, 0, 0); } }

		#endregion

		#region Constructors

		public Vector(double x, double y)
		{
			X = x;
			Y = y;
		}

		#endregion

		#region Public Methods

		public override bool Equals(object obj)
		{
			return obj is Vector && Equals((Vector)obj);
		}

		public bool Equals(Vector v)
		{
			return X == v.X && Y == v.Y;
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo((Vector)obj);
		}

		/// <summary>
		/// Orders by X, then by Y.
		/// </summary>
		public int CompareTo(Vector v)
		{
			var c = X.CompareTo(v.X);
			return c != 0 ? c : Y.CompareTo(v.Y);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 397);
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ")";
		}

		/// <summary>
		/// The unit vector with the same heading; the zero vector stays zero.
		/// </summary>
		public Vector Normalize()
		{
			var m = Magnitude;
			return m == 0 ? Zero : new Vector(X / m, Y / m);
		}

		/// <summary>
		/// This vector turned a quarter turn toward +Y: (x, y) gives (-y, x).
		/// </summary>
		public Vector Perp()
		{
			return new Vector(-Y, X);
		}

		public Direction DirectionTo(Vector target)
		{
			return new Direction(Math.Atan2(target.Y - Y, target.X - X));
		}

		public Vector Rotate(double angle)
		{
			var c = Math.Cos(angle);
			var s = Math.Sin(angle);
			return new Vector(X * c - Y * s, X * s + Y * c);
		}

		public Vector RotateAround(Vector center, double angle)
		{
			return center + (this - center).Rotate(angle);
		}

		/// <summary>
		/// Moves toward target by distance, stopping at target rather than passing it.
		/// </summary>
		public Vector TranslateToward(Vector target, double distance)
		{
			var diff = target - this;
			var m = diff.Magnitude;
			if (m <= distance || m == 0)
			{
				return target;
			}
			return this + diff * (distance / m);
		}

		/// <summary>
		/// The nearest of the given points (the first one on a tie), or this vector when none are
		/// given.
		/// </summary>
		public Vector FindClosest(params Vector[] points)
		{
			var best = this;
			var bestDist = double.PositiveInfinity;
			foreach (var p in points)
			{
				var d = DistanceSquaredTo(p);
				if (d < bestDist)
				{
					best = p;
					bestDist = d;
				}
			}
			return best;
		}

		/// <summary>
		/// The signed length of this vector's projection onto v.
		/// </summary>
		public double ScalarProjectOnto(Vector v)
		{
			return (X * v.X + Y * v.Y) / v.Magnitude;
		}

		public static Vector FromAngle(double angle)
		{
			return new Vector(Math.Cos(angle), Math.Sin(angle));
		}

		public static Vector ComponentMultiply(Vector v1, Vector v2)
		{
			return new Vector(v1.X * v2.X, v1.Y * v2.Y);
		}

		public static double DotProduct(Vector v1, Vector v2)
		{
			return v1.X * v2.X + v1.Y * v2.Y;
		}

		/// <summary>
		/// The Z part of the 3-D cross product; positive when v2 lies toward +Y of v1.
		/// </summary>
		public static double CrossProduct(Vector v1, Vector v2)
		{
			return v1.X * v2.Y - v1.Y * v2.X;
		}

		#region Shape Tests

		public bool Contains(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			// A point contains only itself.
			return s is Vector && Equals((Vector)s);
		}

		public bool IntersectsWith(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			return s.Contains(this);
		}

		public IShape FindIntersection(IShape s)
		{
			return IntersectsWith(s) ? (IShape)this : null;
		}

		public double DistanceTo(Vector v)
		{
			return Math.Sqrt(DistanceSquaredTo(v));
		}

		public double DistanceSquaredTo(Vector v)
		{
			var dx = v.X - X;
			var dy = v.Y - Y;
			return dx * dx + dy * dy;
		}

		public double DistanceTo(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			return s is Vector ? DistanceTo((Vector)s) : s.DistanceTo(this);
		}

		public double DistanceSquaredTo(IShape s)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			return s is Vector ? DistanceSquaredTo((Vector)s) : s.DistanceSquaredTo(this);
		}

		public bool IsLeftOf(double x)
		{
			return X < x;
		}

		public bool IsRightOf(double x)
		{
			return X > x;
		}

		public bool IsAbove(double y)
		{
			return Y < y;
		}

		public bool IsBelow(double y)
		{
			return Y > y;
		}

		#endregion

		#endregion

		#region Operators

		public static Vector operator +(Vector v1, Vector v2)
		{
			return new Vector(v1.X + v2.X, v1.Y + v2.Y);
		}

		public static Vector operator -(Vector v1, Vector v2)
		{
			return new Vector(v1.X - v2.X, v1.Y - v2.Y);
		}

		public static Vector operator -(Vector v)
		{
			return new Vector(-v.X, -v.Y);
		}

		public static Vector operator *(Vector v, double d)
		{
			return new Vector(v.X * d, v.Y * d);
		}

		public static Vector operator *(double d, Vector v)
		{
			return new Vector(v.X * d, v.Y * d);
		}

		public static Vector operator /(Vector v, double d)
		{
			return new Vector(v.X / d, v.Y / d);
		}

		/// <summary>
		/// Divides d by each component: 1 / (2, 4) is (0.5, 0.25).
		/// </summary>
		public static Vector operator /(double d, Vector v)
		{
			return new Vector(d / v.X, d / v.Y);
		}

		public static bool operator ==(Vector v1, Vector v2)
		{
			return v1.Equals(v2);
		}

		public static bool operator !=(Vector v1, Vector v2)
		{
			return !v1.Equals(v2);
		}

		public static implicit operator Vector(Point p)
		{
			return new Vector(p.X, p.Y);
		}

		public static implicit operator Vector(Size s)
		{
			return new Vector(s.Width, s.Height);
		}

		/// <summary>
		/// Rounds each component to the nearest integer.
		/// </summary>
		public static explicit operator Point(Vector v)
		{
			return new Point((int)Math.Round(v.X), (int)Math.Round(v.Y));
		}

		public static explicit operator Size(Vector v)
		{
			return new Size((int)Math.Round(v.X), (int)Math.Round(v.Y));
		}

		public static implicit operator Dim3.Vector(Vector v)
		{
			return new Dim3.Vector(v.X, v.Y, 0);
		}

		/// <summary>
		/// Drops Z.
		/// </summary>
		public static explicit operator Vector(Dim3.Vector v)
		{
			return new Vector(v.X, v.Y);
		}

		#endregion
	}
}
