using System.Drawing;

namespace Halfling.Graphics
{
    /// <summary>
    /// A surface that can be drawn to in place of the screen, made by
    /// <see cref="Display.CreateRenderTarget"/>.
    /// </summary>
    public abstract class RenderTarget
    {
        /// <summary>
        /// The size of the surface in pixels.
        /// </summary>
        public abstract Size ActualSize { get; }
    }
}
