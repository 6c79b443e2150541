/*
 * Holds a filled polygon as a private copy of its corners and answers containment, intersection,
 * distance and side tests. Point and segment containment go through ShapeMath.PolygonContains. The
 * other overlap and distance checks are built from Edges, which yields new segments on each
 * enumeration. Rectangles are first turned into polygons, and FindIntersection handles points
 * only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A filled polygon, edges included, from its corners in order (either winding). The last
	/// corner joins back to the first.
	/// </summary>
	public class Polygon : IBounded2DShape
	{
		#region Fields

		private readonly Vector[] _points;

		#endregion

		#region Properties

		/// <summary>
		/// A read-only wrapper over the private array, so callers cannot replace corners through
		/// it.
		/// </summary>
		public ReadOnlyCollection<Vector> Points { get { return Array.AsReadOnly(_points); } }

		/// <summary>
		/// Each corner to the next, ending with the last corner back to the first.
		/// </summary>
		public IEnumerable<Segment> Edges
		{
			get
			{
				for (int i = 0; i < _points.Length; i++)
				{
					// The modulo wraps the last corner back to index 0. Three corners give edges
					// 0→1, 1→2 and 2→0, and a single corner gives one zero-length edge.
					yield return new Segment(_points[i], _points[(i + 1) % _points.Length]);
				}
			}
		}

		/// <summary>
		/// Recomputed from the corners on every read.
		/// </summary>
		public Rect BoundingRect { get { return Rect.BoundPoints(_points); } }

		#endregion

		#region Constructors

		public Polygon(params Vector[] points)
		{
			if (points == null)
			{
				throw new ArgumentNullException("points");
			}
			if (points.Length == 0)
			{
				throw new ArgumentException("A polygon needs at least one point.", "points");
			}

			// The array is copied, so later changes to the caller's array do not reach this
			// polygon.
			_points = (Vector[])points.Clone();
		}

		#endregion

		#region Public Methods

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
				return ShapeMath.PolygonContains(_points, (Segment)s);
			}
			if (s is Circle)
			{
				var c = (Circle)s;
				// The centre must be inside and every edge at least a radius away. Example: for a
				// 10×10 square from the origin and a circle at (5,5) with radius 5, each edge
				// distance squared is 25 ≥ 25, so a circle touching the sides from inside counts
				// as contained.
				return Contains(c.Center) && Edges.All(e => e.DistanceSquaredTo(c.Center) >= c.Radius * c.Radius);
			}
			if (s is Rect)
			{
				// A rectangle counts as contained when each of its four sides is contained as a
				// segment.
				return ContainsEdges(((Rect)s).ToPolygon());
			}
			if (s is Polygon)
			{
				return ContainsEdges((Polygon)s);
			}

			// Rays and lines are endless.
			return false;
		}

		public bool Contains(Vector point)
		{
			return ShapeMath.PolygonContains(_points, point);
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
				// Either an edge is crossed, or the shape starts inside and stays there.
				if (l.HasMin && Contains(l.At(l.Min)))
				{
					return true;
				}
				Vector p;
				return Edges.Any(e => ShapeMath.Intersect(ShapeMath.Of(e), l, out p));
			}
			if (s is Circle)
			{
				var c = (Circle)s;
				// The circle meets the polygon if its centre is inside, or if some edge comes
				// within a radius of the centre.
				return Contains(c.Center) || Edges.Any(e => e.DistanceSquaredTo(c.Center) <= c.Radius * c.Radius);
			}
			if (s is Rect)
			{
				return IntersectsWith(((Rect)s).ToPolygon());
			}
			if (s is Polygon)
			{
				return IntersectsWith((Polygon)s);
			}

			return false;
		}

		public bool IntersectsWith(Polygon poly)
		{
			if (poly == null)
			{
				throw new ArgumentNullException("poly");
			}

			// Checking one corner of each polygon catches the case where one polygon lies wholly
			// inside the other, which no edge crossing would reveal. The edge pairs below catch
			// every other overlap.
			if (Contains(poly._points[0]) || poly.Contains(_points[0]))
			{
				return true;
			}
			foreach (var e in Edges)
			{
				foreach (var f in poly.Edges)
				{
					if (e.IntersectsWith(f))
					{
						return true;
					}
				}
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

			// Anything other than a point throws here.
			throw new NotSupportedException("Intersection type not supported.");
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

			// Overlapping shapes are at distance 0. Otherwise the nearest approach lies on some
			// edge, so the result is the smallest edge distance.
			if (IntersectsWith(s))
			{
				return 0;
			}
			var best = double.PositiveInfinity;
			foreach (var e in Edges)
			{
				best = Math.Min(best, e.DistanceSquaredTo(s));
			}
			return best;
		}

		#endregion

		#region Position Tests

		public bool IsLeftOf(double x)
		{
			// Every point of the polygon lies within the span of its corners, so checking the
			// corners is enough.
			return _points.All(p => p.IsLeftOf(x));
		}

		public bool IsRightOf(double x)
		{
			return _points.All(p => p.IsRightOf(x));
		}

		public bool IsAbove(double y)
		{
			return _points.All(p => p.IsAbove(y));
		}

		public bool IsBelow(double y)
		{
			return _points.All(p => p.IsBelow(y));
		}

		#endregion

		#endregion

		#region Private Methods

		private bool ContainsEdges(Polygon poly)
		{
			// Every edge of the other polygon must be inside this one, tested as a segment.
			return poly.Edges.All(e => ShapeMath.PolygonContains(_points, e));
		}

		#endregion
	}
}
