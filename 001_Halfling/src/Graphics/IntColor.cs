using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling.Graphics
{
    /// <summary>
    /// A colour of four byte channels: alpha, red, green and blue.
    /// </summary>
    /// <remarks>
    /// The data form is the group form of <see cref="System.Drawing.Color"/>: A, R, G and B, where
    /// a missing A means opaque.
    /// </remarks>
    [AutoSerializable, AutoPortableHashable]
    public struct IntColor : IEquatable<IntColor>, IComparable, IComparable<IntColor>
    {
        [Serial, Alias("A"), Optional((byte)255), PortableHash]
        private readonly byte _a;

        [Serial, Alias("R"), PortableHash]
        private readonly byte _r;

        [Serial, Alias("G"), PortableHash]
        private readonly byte _g;

        [Serial, Alias("B"), PortableHash]
        private readonly byte _b;

        /// <summary>
        /// Makes an opaque colour. Channel values outside 0 to 255 are clamped.
        /// </summary>
        public IntColor(int r, int g, int b)
            : this(255, r, g, b)
        {
        }

        /// <summary>
        /// Makes a colour with alpha first, as <see cref="System.Drawing.Color.FromArgb(int, int, int, int)"/>
        /// does. Channel values outside 0 to 255 are clamped.
        /// </summary>
        public IntColor(int a, int r, int g, int b)
        {
            _a = Clamp(a);
            _r = Clamp(r);
            _g = Clamp(g);
            _b = Clamp(b);
        }

        /// <summary>
        /// Makes a grey blend factor: every channel, alpha included, is <paramref name="factor"/>
        /// (0 to 1) times 255, so 0.5 gives 127 in each channel.
        /// </summary>
        public IntColor(float factor)
            : this(ToByte(factor), ToByte(factor), ToByte(factor), ToByte(factor))
        {
        }

        /// <summary>
        /// Takes the red, green and blue of <paramref name="color"/> with the alpha
        /// <paramref name="a"/>, given in 0 to 255 like the channels themselves.
        /// </summary>
        public IntColor(float a, IntColor color)
            : this((int)Math.Max(0f, Math.Min(255f, a)), color.R, color.G, color.B)
        {
        }

        public byte A { get { return _a; } }
        public byte R { get { return _r; } }
        public byte G { get { return _g; } }
        public byte B { get { return _b; } }

        /// <summary>
        /// The channels packed as 0xAARRGGBB.
        /// </summary>
        public int ToArgb()
        {
            return (_a << 24) | (_r << 16) | (_g << 8) | _b;
        }

        public static IntColor FromArgb(int argb)
        {
            return new IntColor((argb >> 24) & 0xFF, (argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF);
        }

        public override bool Equals(object obj)
        {
            return obj is IntColor && Equals((IntColor)obj);
        }

        public bool Equals(IntColor color)
        {
            return ToArgb() == color.ToArgb();
        }

        public override int GetHashCode()
        {
            return ToArgb();
        }

        /// <summary>
        /// Orders by the packed value read as unsigned, so alpha weighs most, then red, green
        /// and blue.
        /// </summary>
        public int CompareTo(IntColor color)
        {
            return ((uint)ToArgb()).CompareTo((uint)color.ToArgb());
        }

        int IComparable.CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            return CompareTo((IntColor)obj);
        }

        public override string ToString()
        {
            return "(A " + _a + ", R " + _r + ", G " + _g + ", B " + _b + ")";
        }

        public static bool operator ==(IntColor c1, IntColor c2)
        {
            return c1.Equals(c2);
        }

        public static bool operator !=(IntColor c1, IntColor c2)
        {
            return !c1.Equals(c2);
        }

        /// <summary>
        /// Modulates channel by channel, as the display does with vertex and texture colours:
        /// each result is c1 * c2 / 255, so white leaves the other colour unchanged.
        /// </summary>
        public static IntColor operator *(IntColor c1, IntColor c2)
        {
            return new IntColor(c1._a * c2._a / 255, c1._r * c2._r / 255, c1._g * c2._g / 255, c1._b * c2._b / 255);
        }

        public static implicit operator IntColor(System.Drawing.Color color)
        {
            return new IntColor(color.A, color.R, color.G, color.B);
        }

        public static explicit operator System.Drawing.Color(IntColor color)
        {
            return System.Drawing.Color.FromArgb(color._a, color._r, color._g, color._b);
        }

        private static byte Clamp(int value)
        {
            return (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
        }

        private static int ToByte(float factor)
        {
            return (int)(Math.Max(0f, Math.Min(1f, factor)) * 255f);
        }
    }
}
