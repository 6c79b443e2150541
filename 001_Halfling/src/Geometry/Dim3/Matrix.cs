using System;

namespace Halfling.Geometry.Dim3
{
	/// <summary>
	/// An immutable 4×4 transform acting on column vectors: Transform(v) is M·v, so in A * B the
	/// transform B applies first. Element Mrc is row r, column c (both from 1); M14, M24 and M34
	/// hold the translation.
	/// </summary>
	public class Matrix
	{
		#region Fields

		public static readonly Matrix Identity = new Matrix(new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } });

		private readonly double[,] _m;

		#endregion

		#region Properties

		/// <summary>
		/// The element at the row and column, both counted from 0.
		/// </summary>
		public double this[int row, int column] { get { return _m[row, column]; } }

		public double M11 { get { return _m[0, 0]; } }
		public double M12 { get { return _m[0, 1]; } }
		public double M13 { get { return _m[0, 2]; } }
		public double M14 { get { return _m[0, 3]; } }
		public double M21 { get { return _m[1, 0]; } }
		public double M22 { get { return _m[1, 1]; } }
		public double M23 { get { return _m[1, 2]; } }
		public double M24 { get { return _m[1, 3]; } }
		public double M31 { get { return _m[2, 0]; } }
		public double M32 { get { return _m[2, 1]; } }
		public double M33 { get { return _m[2, 2]; } }
		public double M34 { get { return _m[2, 3]; } }
		public double M41 { get { return _m[3, 0]; } }
		public double M42 { get { return _m[3, 1]; } }
		public double M43 { get { return _m[3, 2]; } }
		public double M44 { get { return _m[3, 3]; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Takes the 4×4 elements as [row, column]; the array is copied.
		/// </summary>
		public Matrix(double[,] elements)
		{
			if (elements == null)
			{
				throw new ArgumentNullException("elements");
			}
			if (elements.GetLength(0) != 4 || elements.GetLength(1) != 4)
			{
				throw new ArgumentException("A 4x4 array is required.", "elements");
			}
			_m = (double[,])elements.Clone();
		}

		#endregion

		#region Static Constructors

		/// <summary>
		/// Maps screen space (0 to width rightward, 0 to height downward, 0 to depth) onto the
		/// device cube: X to [-1, 1], Y to [1, -1] and Z to [0, 1].
		/// </summary>
		public static Matrix ProjectionOrthogonal(double width, double height, double depth)
		{
			return new Matrix(new double[,] {
				{ 2 / width, 0, 0, -1 },
				{ 0, -2 / height, 0, 1 },
				{ 0, 0, 1 / depth, 0 },
				{ 0, 0, 0, 1 } });
		}

		public static Matrix Scaling(double x, double y, double z)
		{
			return new Matrix(new double[,] { { x, 0, 0, 0 }, { 0, y, 0, 0 }, { 0, 0, z, 0 }, { 0, 0, 0, 1 } });
		}

		public static Matrix Translation(Vector v)
		{
			return new Matrix(new double[,] { { 1, 0, 0, v.X }, { 0, 1, 0, v.Y }, { 0, 0, 1, v.Z }, { 0, 0, 0, 1 } });
		}

		public static Matrix Translation(Dim2.Vector v)
		{
			return Translation((Vector)v);
		}

		/// <summary>
		/// Turns the XY plane about the Z axis, from +X toward +Y, as Dim2.Vector.Rotate does.
		/// </summary>
		public static Matrix RotationXY(double angle)
		{
			var c = Math.Cos(angle);
			var s = Math.Sin(angle);
			return new Matrix(new double[,] { { c, -s, 0, 0 }, { s, c, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } });
		}

		#endregion

		#region Public Methods

		public Vector Transform(Vector v)
		{
			var w = _m[3, 0] * v.X + _m[3, 1] * v.Y + _m[3, 2] * v.Z + _m[3, 3];
			return new Vector(
				(_m[0, 0] * v.X + _m[0, 1] * v.Y + _m[0, 2] * v.Z + _m[0, 3]) / w,
				(_m[1, 0] * v.X + _m[1, 1] * v.Y + _m[1, 2] * v.Z + _m[1, 3]) / w,
				(_m[2, 0] * v.X + _m[2, 1] * v.Y + _m[2, 2] * v.Z + _m[2, 3]) / w);
		}

		/// <summary>
		/// The inverse of Transform; a singular matrix throws InvalidOperationException.
		/// </summary>
		public Vector Untransform(Vector v)
		{
			return Invert().Transform(v);
		}

		/// <summary>
		/// Gauss-Jordan elimination with partial pivoting.
		/// </summary>
		public Matrix Invert()
		{
			var a = (double[,])_m.Clone();
			var inv = (double[,])Identity._m.Clone();
			for (int col = 0; col < 4; col++)
			{
				var pivot = col;
				for (int r = col + 1; r < 4; r++)
				{
					if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
					{
						pivot = r;
					}
				}
				if (a[pivot, col] == 0)
				{
					throw new InvalidOperationException("The matrix cannot be inverted.");
				}
				for (int c = 0; c < 4; c++)
				{
					var t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t;
					t = inv[col, c]; inv[col, c] = inv[pivot, c]; inv[pivot, c] = t;
				}
				var p = a[col, col];
				for (int c = 0; c < 4; c++)
				{
					a[col, c] /= p;
					inv[col, c] /= p;
				}
				for (int r = 0; r < 4; r++)
				{
					if (r != col && a[r, col] != 0)
					{
						var f = a[r, col];
						for (int c = 0; c < 4; c++)
						{
							a[r, c] -= f * a[col, c];
							inv[r, c] -= f * inv[col, c];
						}
					}
				}
			}
			return new Matrix(inv);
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

			var m = new double[4, 4];
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
				{
					double sum = 0;
					for (int k = 0; k < 4; k++)
					{
						sum += a._m[r, k] * b._m[k, c];
					}
					m[r, c] = sum;
				}
			}
			return new Matrix(m);
		}

		#endregion
	}
}
