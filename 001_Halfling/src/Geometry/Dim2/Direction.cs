using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A heading in the plane, kept in radians within [LowerBound, UpperBound), so headings a whole
	/// turn apart are the same Direction. Unlike <see cref="Angle"/>, it wraps.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct Direction : IEquatable<Direction>, IComparable, IComparable<Direction>
	{
		#region Fields

		public const double LowerBound = 0;

		public const double UpperBound = 2 * Math.PI;

		public static readonly Direction Zero;

		private double _radians;

		#endregion

		#region Properties

		/// <summary>
		/// Setting wraps the value into [LowerBound, UpperBound).
		/// </summary>
		[Serial]
		[PortableHash]
		public double Radians
		{
			get { return _radians; }
			set { _radians = Wrap(value); }
		}

		#endregion

		#region Constructors

		public Direction(double radians)
		{
			_radians = Wrap(radians);
		}

		#endregion

		#region Public Methods

		public static Direction FromDegrees(double degrees)
		{
			return new Direction(degrees * (Math.PI / 180));
		}

		/// <summary>
		/// The rotation that turns this heading into target the short way, in (-π, π]; positive
		/// means increasing radians.
		/// </summary>
		public double SignedAngularDistanceTo(Direction target)
		{
			var d = target._radians - _radians;
			if (d > Math.PI)
			{
				d -= UpperBound;
			}
			else if (d <= -Math.PI)
			{
				d += UpperBound;
			}
			return d;
		}

		/// <summary>
		/// The smaller angle between the two headings, in [0, π].
		/// </summary>
		public double AngularDistanceTo(Direction target)
		{
			return Math.Abs(SignedAngularDistanceTo(target));
		}

		/// <summary>
		/// 1 when target is reached sooner by increasing radians, -1 when by decreasing them, 0
		/// when equal. Opposite headings give 1.
		/// </summary>
		public int AngularSignTo(Direction target)
		{
			return Math.Sign(SignedAngularDistanceTo(target));
		}

		/// <summary>
		/// Turns the short way toward target by at most maxStep radians, landing on target when it
		/// is that close.
		/// </summary>
		public Direction RotateToward(Direction target, double maxStep)
		{
			var d = SignedAngularDistanceTo(target);
			if (Math.Abs(d) <= maxStep)
			{
				return target;
			}
			return new Direction(_radians + Math.Sign(d) * maxStep);
		}

		public override bool Equals(object obj)
		{
			return obj is Direction && Equals((Direction)obj);
		}

		public bool Equals(Direction d)
		{
			return _radians == d._radians;
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo((Direction)obj);
		}

		public int CompareTo(Direction d)
		{
			return _radians.CompareTo(d._radians);
		}

		public override int GetHashCode()
		{
			return _radians.GetHashCode();
		}

		public override string ToString()
		{
			return _radians.ToString();
		}

		#endregion

		#region Private Methods

		private static double Wrap(double radians)
		{
			if (radians >= LowerBound && radians < UpperBound)
			{
				return radians;
			}
			var r = radians % UpperBound;
			if (r < 0)
			{
				r += UpperBound;
			}
			// A tiny negative remainder plus a whole turn can round up to UpperBound itself.
			return r >= UpperBound ? LowerBound : r;
		}

		#endregion

		#region Operators

		public static Direction operator -(Direction d)
		{
			return new Direction(-d._radians);
		}

		public static Direction operator +(Direction d1, Direction d2)
		{
			return new Direction(d1._radians + d2._radians);
		}

		public static Direction operator +(Direction d, double radians)
		{
			return new Direction(d._radians + radians);
		}

		public static Direction operator +(double radians, Direction d)
		{
			return new Direction(radians + d._radians);
		}

		public static Direction operator -(Direction d1, Direction d2)
		{
			return new Direction(d1._radians - d2._radians);
		}

		public static Direction operator -(Direction d, double radians)
		{
			return new Direction(d._radians - radians);
		}

		public static Direction operator -(double radians, Direction d)
		{
			return new Direction(radians - d._radians);
		}

		public static bool operator ==(Direction d1, Direction d2)
		{
			return d1.Equals(d2);
		}

		public static bool operator !=(Direction d1, Direction d2)
		{
			return !d1.Equals(d2);
		}

		public static implicit operator double(Direction d)
		{
			return d._radians;
		}

		public static implicit operator Direction(double radians)
		{
			return new Direction(radians);
		}

		#endregion
	}
}
