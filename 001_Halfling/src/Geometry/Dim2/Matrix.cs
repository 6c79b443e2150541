using System;
using System.Linq;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// An immutable affine transform of the plane acting on column vectors:
	/// Transform(v) = (M11·x + M12·y + M13, M21·x + M22·y + M23). In A * B the transform B applies
	/// first.
	/// </summary>
	public class Matrix
	{
		#region Fields

		private readonly double _m11, _m12, _m13, _m21, _m22, _m23;

		#endregion

		#region Constructors

		public Matrix(double m11, double m12, double m13, double m21, double m22, double m23)
		{
			_m11 = m11;
			_m12 = m12;
			_m13 = m13;
			_m21 = m21;
			_m22 = m22;
			_m23 = m23;
		}

		#endregion

		#region Static Constructors

		public static Matrix Scaling(Vector scale)
		{
			return new Matrix(scale.X, 0, 0, 0, scale.Y, 0);
		}

		/// <summary>
		/// Scales, then rotates by rotation radians (from +X toward +Y), then translates.
		/// </summary>
		public static Matrix Transformation(Vector scale, float rotation, Vector translation)
		{
			var c = Math.Cos(rotation);
			var s = Math.Sin(rotation);
			return new Matrix(c * scale.X, -s * scale.Y, translation.X, s * scale.X, c * scale.Y, translation.Y);
		}

		#endregion

		#region Public Methods

		public Vector Transform(Vector v)
		{
			return new Vector(_m11 * v.X + _m12 * v.Y + _m13, _m21 * v.X + _m22 * v.Y + _m23);
		}

		/// <summary>
		/// Maps a shape through this transform. Points, segments and polygons keep their type; a
		/// rectangle becomes a polygon, since it may no longer be axis-aligned; a circle keeps
		/// its type, with its radius scaled by the mean scale factor.
		/// </summary>
		public IBounded2DShape Transform(IBounded2DShape shape)
		{
			if (shape == null)
			{
				throw new ArgumentNullException("shape");
			}

			if (shape is Vector)
			{
				return Transform((Vector)shape);
			}
			if (shape is Segment)
			{
				var seg = (Segment)shape;
				return new Segment(Transform(seg.Point1), Transform(seg.Point2));
			}
			if (shape is Rect)
			{
				return Transform(((Rect)shape).ToPolygon());
			}
			if (shape is Polygon)
			{
				return new Polygon(((Polygon)shape).Points.Select(p => Transform(p)).ToArray());
			}
			if (shape is Circle)
			{
				var c = (Circle)shape;
				return new Circle(Transform(c.Center), c.Radius * Math.Sqrt(Math.Abs(_m11 * _m22 - _m12 * _m21)));
			}

			throw new NotSupportedException("Transform of this shape type not supported.");
		}

		/// <summary>
		/// The inverse of Transform(Vector).
		/// </summary>
		public Vector Untransform(Vector v)
		{
			return Invert().Transform(v);
		}

		/// <summary>
		/// Throws InvalidOperationException when the transform squashes the plane flat.
		/// </summary>
		public Matrix Invert()
		{
			var det = _m11 * _m22 - _m12 * _m21;
			if (det == 0)
			{
				throw new InvalidOperationException("The matrix cannot be inverted.");
			}
			var i11 = _m22 / det;
			var i12 = -_m12 / det;
			var i21 = -_m21 / det;
			var i22 = _m11 / det;
			return new Matrix(i11, i12, -(i11 * _m13 + i12 * _m23), i21, i22, -(i21 * _m13 + i22 * _m23));
		}

		/// <summary>
		/// The same transform acting on the XY plane of 3-D space, leaving Z alone.
		/// </summary>
		public Dim3.Matrix To3D()
		{
			return new Dim3.Matrix(new double[,] {
				{ _m11, _m12, 0, _m13 },
				{ _m21, _m22, 0, _m23 },
				{ 0, 0, 1, 0 },
				{ 0, 0, 0, 1 } });
		}

		#endregion

		#region Operators

		public static Matrix operator *(Matrix a, Matrix b)
		{
			if (a == null)
			{
				throw new ArgumentNullException("a");
			}
			if (b == null)
			{
				throw new ArgumentNullException("b");
			}

			return new Matrix(
				a._m11 * b._m11 + a._m12 * b._m21, a._m11 * b._m12 + a._m12 * b._m22, a._m11 * b._m13 + a._m12 * b._m23 + a._m13,
				a._m21 * b._m11 + a._m22 * b._m21, a._m21 * b._m12 + a._m22 * b._m22, a._m21 * b._m13 + a._m22 * b._m23 + a._m23);
		}

		#endregion
	}
}
