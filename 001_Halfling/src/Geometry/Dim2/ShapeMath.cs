using System;
using System.Collections.Generic;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// Shared arithmetic for the straight shapes (Segment, Ray, Line), each seen as the points
	/// P + t·D with t in [Min, Max].
	/// </summary>
	internal static class ShapeMath
	{
		/// <summary>
		/// Relative tolerance for "on the line" and "parallel" tests, so that points computed with
		/// rounding still count as lying on a line.
		/// </summary>
		public const double Epsilon = 1e-9;

		public struct Linear
		{
			public Vector P;
			public Vector D;
			public double Min;
			public double Max;

			public Linear(Vector p1, Vector p2, double min, double max)
			{
				P = p1;
				D = p2 - p1;
				Min = min;
				Max = max;
			}

			public Vector At(double t)
			{
				return P + t * D;
			}

			public bool HasMin { get { return !double.IsNegativeInfinity(Min); } }

			public bool HasMax { get { return !double.IsPositiveInfinity(Max); } }
		}

		public static Linear Of(Segment s)
		{
			return new Linear(s.Point1, s.Point2, 0, 1);
		}

		public static Linear Of(Ray r)
		{
			return new Linear(r.Point1, r.Point2, 0, double.PositiveInfinity);
		}

		public static Linear Of(Line l)
		{
			return new Linear(l.Point1, l.Point2, double.NegativeInfinity, double.PositiveInfinity);
		}

		/// <summary>
		/// Turns Segment, Ray and Line into a Linear; false for other shapes.
		/// </summary>
		public static bool TryLinear(IShape s, out Linear l)
		{
			if (s is Segment)
			{
				l = Of((Segment)s);
				return true;
			}
			if (s is Ray)
			{
				l = Of((Ray)s);
				return true;
			}
			if (s is Line)
			{
				l = Of((Line)s);
				return true;
			}
			l = default(Linear);
			return false;
		}

		public static double Clamp(double t, double min, double max)
		{
			return t < min ? min : (t > max ? max : t);
		}

		public static double ClosestT(Linear l, Vector p)
		{
			var m = l.D.MagnitudeSquared;
			if (m == 0)
			{
				// A degenerate shape is the single point P.
				return 0;
			}
			return Clamp(Vector.DotProduct(p - l.P, l.D) / m, l.Min, l.Max);
		}

		public static double DistanceSquared(Linear l, Vector p)
		{
			return p.DistanceSquaredTo(l.At(ClosestT(l, p)));
		}

		/// <summary>
		/// True when p lies on the infinite line through l, within the tolerance.
		/// </summary>
		public static bool OnLine(Linear l, Vector p)
		{
			var cross = Vector.CrossProduct(l.D, p - l.P);
			return Math.Abs(cross) <= Epsilon * Math.Max(1, l.D.MagnitudeSquared + (p - l.P).MagnitudeSquared);
		}

		public static bool Contains(Linear l, Vector p)
		{
			if (l.D.MagnitudeSquared == 0)
			{
				return p == l.P;
			}
			if (!OnLine(l, p))
			{
				return false;
			}
			var t = Vector.DotProduct(p - l.P, l.D) / l.D.MagnitudeSquared;
			return t >= l.Min - Epsilon && t <= l.Max + Epsilon;
		}

		/// <summary>
		/// Finds a common point of a and b. Crossing shapes give the crossing; overlapping
		/// collinear shapes give the first point of the overlap along a.
		/// </summary>
		public static bool Intersect(Linear a, Linear b, out Vector point)
		{
			point = Vector.Zero;
			var d = Vector.CrossProduct(a.D, b.D);
			var scale = Math.Max(1, a.D.MagnitudeSquared + b.D.MagnitudeSquared);

			if (Math.Abs(d) <= Epsilon * scale)
			{
				// Parallel: they meet only when collinear and their ranges overlap.
				if (a.D.MagnitudeSquared == 0)
				{
					point = a.P;
					return Contains(b, a.P);
				}
				if (!OnLine(a, b.P))
				{
					return false;
				}
				var m = a.D.MagnitudeSquared;
				var t0 = Vector.DotProduct(b.At(b.HasMin ? b.Min : b.Max) - a.P, a.D) / m;
				var t1 = Vector.DotProduct(b.At(b.HasMax ? b.Max : b.Min) - a.P, a.D) / m;
				double lo, hi;
				if (!b.HasMin || !b.HasMax)
				{
					// b is unbounded on one side; extend toward where it runs.
					var dir = Vector.DotProduct(b.D, a.D) * (b.HasMin ? 1 : -1);
					var start = b.HasMin ? t0 : t1;
					if (!b.HasMin && !b.HasMax)
					{
						lo = double.NegativeInfinity;
						hi = double.PositiveInfinity;
					}
					else if (dir > 0)
					{
						lo = start;
						hi = double.PositiveInfinity;
					}
					else
					{
						lo = double.NegativeInfinity;
						hi = start;
					}
				}
				else
				{
					lo = Math.Min(t0, t1);
					hi = Math.Max(t0, t1);
				}
				lo = Math.Max(lo, a.Min);
				hi = Math.Min(hi, a.Max);
				if (lo > hi + Epsilon)
				{
					return false;
				}
				point = a.At(double.IsInfinity(lo) ? (double.IsInfinity(hi) ? 0 : hi) : lo);
				return true;
			}

			var diff = b.P - a.P;
			var ta = Vector.CrossProduct(diff, b.D) / d;
			var tb = Vector.CrossProduct(diff, a.D) / d;
			if (ta < a.Min - Epsilon || ta > a.Max + Epsilon || tb < b.Min - Epsilon || tb > b.Max + Epsilon)
			{
				return false;
			}
			point = a.At(Clamp(ta, a.Min, a.Max));
			return true;
		}

		public static double DistanceSquared(Linear a, Linear b)
		{
			Vector p;
			if (Intersect(a, b, out p))
			{
				return 0;
			}

			// Apart, the nearest pair always includes a finite end of one of them.
			var best = double.PositiveInfinity;
			if (a.HasMin)
			{
				best = Math.Min(best, DistanceSquared(b, a.At(a.Min)));
			}
			if (a.HasMax)
			{
				best = Math.Min(best, DistanceSquared(b, a.At(a.Max)));
			}
			if (b.HasMin)
			{
				best = Math.Min(best, DistanceSquared(a, b.At(b.Min)));
			}
			if (b.HasMax)
			{
				best = Math.Min(best, DistanceSquared(a, b.At(b.Max)));
			}
			if (double.IsPositiveInfinity(best))
			{
				// Two parallel lines.
				best = DistanceSquared(b, a.P);
			}
			return best;
		}

		/// <summary>
		/// Clips l to the closed rectangle, giving the parameter range inside it.
		/// </summary>
		public static bool Clip(Linear l, Rect r, out double t0, out double t1)
		{
			t0 = l.Min;
			t1 = l.Max;
			return ClipAxis(-l.D.X, l.P.X - r.Left, ref t0, ref t1)
				&& ClipAxis(l.D.X, r.Right - l.P.X, ref t0, ref t1)
				&& ClipAxis(-l.D.Y, l.P.Y - r.Top, ref t0, ref t1)
				&& ClipAxis(l.D.Y, r.Bottom - l.P.Y, ref t0, ref t1);
		}

		private static bool ClipAxis(double p, double q, ref double t0, ref double t1)
		{
			// The inside of this edge is p·t <= q.
			if (p == 0)
			{
				return q >= 0;
			}
			var t = q / p;
			if (p < 0)
			{
				if (t > t1)
				{
					return false;
				}
				if (t > t0)
				{
					t0 = t;
				}
			}
			else
			{
				if (t < t0)
				{
					return false;
				}
				if (t < t1)
				{
					t1 = t;
				}
			}
			return true;
		}

		/// <summary>
		/// Clips l to the closed disc, giving the parameter range inside it.
		/// </summary>
		public static bool Clip(Linear l, Circle c, out double t0, out double t1)
		{
			t0 = t1 = 0;
			var a = l.D.MagnitudeSquared;
			var f = l.P - c.Center;
			if (a == 0)
			{
				return f.MagnitudeSquared <= c.Radius * c.Radius;
			}
			var b = Vector.DotProduct(f, l.D);
			var disc = b * b - a * (f.MagnitudeSquared - c.Radius * c.Radius);
			if (disc < 0)
			{
				return false;
			}
			var s = Math.Sqrt(disc);
			t0 = Math.Max((-b - s) / a, l.Min);
			t1 = Math.Min((-b + s) / a, l.Max);
			return t0 <= t1;
		}

		public static Segment? ClipToSegment(Linear l, bool hit, double t0, double t1)
		{
			if (!hit)
			{
				return null;
			}
			return new Segment(l.At(t0), l.At(t1));
		}

		/// <summary>
		/// Whether a closed polygon (any winding, edges included) holds p.
		/// </summary>
		public static bool PolygonContains(IList<Vector> pts, Vector p)
		{
			var inside = false;
			for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
			{
				var a = pts[j];
				var b = pts[i];
				if (Contains(new Linear(a, b, 0, 1), p))
				{
					return true;
				}
				if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
				{
					inside = !inside;
				}
			}
			return inside;
		}

		/// <summary>
		/// True when segments a and b cross at a point inside both, not merely touching.
		/// </summary>
		public static bool ProperlyCross(Segment a, Segment b)
		{
			var d1 = Vector.CrossProduct(a.Point2 - a.Point1, b.Point1 - a.Point1);
			var d2 = Vector.CrossProduct(a.Point2 - a.Point1, b.Point2 - a.Point1);
			var d3 = Vector.CrossProduct(b.Point2 - b.Point1, a.Point1 - b.Point1);
			var d4 = Vector.CrossProduct(b.Point2 - b.Point1, a.Point2 - b.Point1);
			return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
		}

		/// <summary>
		/// Whether the closed polygon holds every point of the segment.
		/// </summary>
		public static bool PolygonContains(IList<Vector> pts, Segment s)
		{
			if (!PolygonContains(pts, s.Point1) || !PolygonContains(pts, s.Point2))
			{
				return false;
			}
			for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
			{
				if (ProperlyCross(new Segment(pts[j], pts[i]), s))
				{
					return false;
				}
			}
			// Touching a reflex corner from inside leaves the midpoint as the last witness.
			return PolygonContains(pts, (s.Point1 + s.Point2) / 2);
		}
	}
}
