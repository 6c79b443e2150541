using Halfling.Geometry.Dim2;

namespace Halfling.Graphics
{
    /// <summary>
    /// A renderable that knows the area it covers.
    /// </summary>
    public interface IBoundedRenderable : IRenderable
    {
        Rect BoundingRect { get; }
    }
}
