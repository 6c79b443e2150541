using System;
using Halfling.Serialization;

namespace Halfling.Graphics
{
    /// <summary>
    /// A screen resolution and colour depth.
    /// </summary>
    [AutoSerializable]
    public struct DisplayMode : IEquatable<DisplayMode>, IComparable, IComparable<DisplayMode>
    {
        [Serial]
        public int Width;

        [Serial]
        public int Height;

        /// <summary>
        /// Bits per pixel.
        /// </summary>
        [Serial]
        public int ColorDepth;

        public DisplayMode(int width, int height, int colorDepth)
        {
            Width = width;
            Height = height;
            ColorDepth = colorDepth;
        }

        public override bool Equals(object obj)
        {
            return obj is DisplayMode && Equals((DisplayMode)obj);
        }

        public bool Equals(DisplayMode mode)
        {
            return Width == mode.Width && Height == mode.Height && ColorDepth == mode.ColorDepth;
        }

        public override int GetHashCode()
        {
            return Width ^ (Height << 12) ^ (ColorDepth << 24);
        }

        /// <summary>
        /// Orders by width, then height, then colour depth, so a sorted list runs from the
        /// smallest mode up and keeps the depths of one size together.
        /// </summary>
        public int CompareTo(DisplayMode mode)
        {
            if (Width != mode.Width)
                return Width.CompareTo(mode.Width);
            if (Height != mode.Height)
                return Height.CompareTo(mode.Height);
            return ColorDepth.CompareTo(mode.ColorDepth);
        }

        int IComparable.CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            return CompareTo((DisplayMode)obj);
        }

        public override string ToString()
        {
            return Width + "x" + Height + "x" + ColorDepth;
        }

        public static bool operator ==(DisplayMode mode1, DisplayMode mode2)
        {
            return mode1.Equals(mode2);
        }

        public static bool operator !=(DisplayMode mode1, DisplayMode mode2)
        {
            return !mode1.Equals(mode2);
        }
    }
}
