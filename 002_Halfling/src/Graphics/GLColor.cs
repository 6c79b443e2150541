namespace Halfling.Graphics
{
    /// <summary>
    /// A colour laid out as OpenGL reads unsigned-byte colour arrays: red, green, blue, alpha.
    /// </summary>
    internal struct GLColor
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public static explicit operator GLColor(IntColor color)
        {
            return new GLColor { R = color.R, G = color.G, B = color.B, A = color.A };
        }

        public static implicit operator IntColor(GLColor color)
        {
            return new IntColor(color.A, color.R, color.G, color.B);
        }
    }
}
