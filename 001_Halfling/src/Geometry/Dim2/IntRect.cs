using System;
using System.Drawing;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Geometry.Dim2
{
	/// <summary>
	/// A rectangle of whole pixels. Like System.Drawing.Rectangle it is half-open: it holds the
	/// pixels from Left up to but not including Right, and likewise Top to Bottom. Setting an edge
	/// moves only that edge.
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public struct IntRect : IEquatable<IntRect>
	{
		#region Fields

		public static readonly IntRect Zero;

		[Serial]
		[PortableHash]
		public int X;

		[Serial]
		[PortableHash]
		public int Y;

		[Serial]
		[PortableHash]
		public int Width;

		[Serial]
		[PortableHash]
		public int Height;

		#endregion

		#region Properties

		public int Left
		{
			get { return X; }
			set { Width += X - value; X = value; }
		}

		public int Top
		{
			get { return Y; }
			set { Height += Y - value; Y = value; }
		}

		public int Right
		{
			get { return X + Width; }
			set { Width = value - X; }
		}

		public int Bottom
		{
			get { return Y + Height; }
			set { Height = value - Y; }
		}

		public Point Location
		{
			get { return new Point(X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public Size Size
		{
			get { return new Size(Width, Height); }
			set { Width = value.Width; Height = value.Height; }
		}

		/// <summary>
		/// Rounds down on odd sizes. Setting it moves the rectangle.
		/// </summary>
		public Point Center
		{
			get { return new Point(X + Width / 2, Y + Height / 2); }
			set { X = value.X - Width / 2; Y = value.Y - Height / 2; }
		}

		public Point TopLeft { get { return new Point(Left, Top); } }

		public Point BottomRight { get { return new Point(Right, Bottom); } }

		public int Area { get { return Width * Height; } }

		#endregion

		#region Constructors

		public IntRect(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public IntRect(Point location, Size size)
			: this(location.X, location.Y, size.Width, size.Height)
		{
		}

		#endregion

		#region Public Methods

		public static IntRect FromEdges(int left, int top, int right, int bottom)
		{
			return new IntRect(left, top, right - left, bottom - top);
		}

		public bool Contains(Point p)
		{
			return p.X >= Left && p.X < Right && p.Y >= Top && p.Y < Bottom;
		}

		/// <summary>
		/// True when they share at least one pixel.
		/// </summary>
		public bool IntersectsWith(IntRect rect)
		{
			return rect.Left < Right && Left < rect.Right && rect.Top < Bottom && Top < rect.Bottom;
		}

		/// <summary>
		/// The shared pixels, or null when there are none.
		/// </summary>
		public IntRect? FindIntersection(IntRect rect)
		{
			if (!IntersectsWith(rect))
			{
				return null;
			}
			return FromEdges(Math.Max(Left, rect.Left), Math.Max(Top, rect.Top), Math.Min(Right, rect.Right), Math.Min(Bottom, rect.Bottom));
		}

		public IntRect Union(IntRect rect)
		{
			return FromEdges(Math.Min(Left, rect.Left), Math.Min(Top, rect.Top), Math.Max(Right, rect.Right), Math.Max(Bottom, rect.Bottom));
		}

		public override bool Equals(object obj)
		{
			return obj is IntRect && Equals((IntRect)obj);
		}

		public bool Equals(IntRect rect)
		{
			return X == rect.X && Y == rect.Y && Width == rect.Width && Height == rect.Height;
		}

		public override int GetHashCode()
		{
			return X ^ (Y << 8) ^ (Width << 16) ^ (Height << 24);
		}

		public override string ToString()
		{
			return "{" + X + ", " + Y + ", " + Width + ", " + Height + "}";
		}

		#endregion

		#region Operators

		public static bool operator ==(IntRect r1, IntRect r2)
		{
			return r1.Equals(r2);
		}

		public static bool operator !=(IntRect r1, IntRect r2)
		{
			return !r1.Equals(r2);
		}

		#endregion
	}
}
