/*
 * A three-component point or displacement with exact value equality, component-wise addition and
 * subtraction, negation and scaling by a number; Dim2.Vector converts to it implicitly with Z set
 * to 0, and Matrix transforms it.
 */
using System;

namespace Halfling.Geometry.Dim3
{
	/// <summary>
	/// A point or displacement in space.
	/// </summary>
	public struct Vector : IEquatable<Vector>
	{
		/// <summary>
		/// Left at its default, so all three components are 0.
		/// </summary>
		public static readonly Vector Zero;

		public double X;

		public double Y;

		public double Z;

		public Vector(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector && Equals((Vector)obj);
		}

		public bool Equals(Vector v)
		{
			// Exact comparison with no tolerance, so a vector holding NaN is unequal even to
			// itself.
			return X == v.X && Y == v.Y && Z == v.Z;
		}

		public override int GetHashCode()
		{
			// The multipliers make swapped components, such as (1, 2, 0) and (2, 1, 0), usually
			// hash differently.
			return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ", " + Z + ")";
		}

		public static Vector operator +(Vector v1, Vector v2)
		{
			return new Vector(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
		}

		public static Vector operator -(Vector v1, Vector v2)
		{
			return new Vector(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
		}

		public static Vector operator -(Vector v)
		{
			return new Vector(-v.X, -v.Y, -v.Z);
		}

		public static Vector operator *(Vector v, double d)
		{
			return new Vector(v.X * d, v.Y * d, v.Z * d);
		}

		public static Vector operator *(double d, Vector v)
		{
			return new Vector(v.X * d, v.Y * d, v.Z * d);
		}

		public static bool operator ==(Vector v1, Vector v2)
		{
			return v1.Equals(v2);
		}

		public static bool operator !=(Vector v1, Vector v2)
		{
			return !v1.Equals(v2);
		}
	}
}
