using System.Drawing;
using Halfling.Geometry.Dim2;
using Matrix = Halfling.Geometry.Dim3.Matrix;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// The area of the render target, in pixels, that a scene is drawn into. The camera's view
    /// fills the whole area.
    /// </summary>
    public class Viewport
    {
        public IntRect Area { get; private set; }

        public Viewport(IntRect area)
        {
            Area = area;
        }

        /// <summary>
        /// The projection that maps the camera's -1..1 square onto the area of a render target of
        /// the given size (pixel rows run downwards, as in the display's own projection).
        /// </summary>
        public Matrix GetProjection(Size targetSize)
        {
            double w = targetSize.Width, h = targetSize.Height;
            double centerX = (Area.Left + Area.Right) / w - 1;
            double centerY = 1 - (Area.Top + Area.Bottom) / h;
            return Matrix.Translation(new Geometry.Dim3.Vector(centerX, centerY, 0)) *
                Matrix.Scaling(Area.Width / w, Area.Height / h, 1);
        }
    }
}
