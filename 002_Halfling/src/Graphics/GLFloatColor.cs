namespace Halfling.Graphics
{
    /// <summary>
    /// A colour as four floats from 0 to 1 (red, green, blue, alpha), the form glTexEnvfv takes.
    /// </summary>
    internal struct GLFloatColor
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public GLFloatColor(IntColor color)
        {
            R = color.R / 255f;
            G = color.G / 255f;
            B = color.B / 255f;
            A = color.A / 255f;
        }
    }
}
