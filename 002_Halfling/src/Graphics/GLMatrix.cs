using Matrix = Halfling.Geometry.Dim3.Matrix;

namespace Halfling.Graphics
{
    /// <summary>
    /// A 4x4 matrix as the 16 floats glLoadMatrixf takes, column after column.
    /// </summary>
    internal struct GLMatrix
    {
        // Mrc is row r, column c; the fields run down each column in turn.
        private float _m11, _m21, _m31, _m41;
        private float _m12, _m22, _m32, _m42;
        private float _m13, _m23, _m33, _m43;
        private float _m14, _m24, _m34, _m44;

        public GLMatrix(Matrix m)
            : this()
        {
            SetTo(m);
        }

        public void SetTo(Matrix m)
        {
            _m11 = (float)m.M11; _m21 = (float)m.M21; _m31 = (float)m.M31; _m41 = (float)m.M41;
            _m12 = (float)m.M12; _m22 = (float)m.M22; _m32 = (float)m.M32; _m42 = (float)m.M42;
            _m13 = (float)m.M13; _m23 = (float)m.M23; _m33 = (float)m.M33; _m43 = (float)m.M43;
            _m14 = (float)m.M14; _m24 = (float)m.M24; _m34 = (float)m.M34; _m44 = (float)m.M44;
        }
    }
}
