using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace Halfling.Graphics
{
    /// <summary>
    /// Render state properties plus the colour, size and source areas to draw them with.
    /// </summary>
    [DeserializeAs(typeof(Sprite))]
    public interface ISprite : IRenderStateProperties
    {
        IntColor Color { get; }

        /// <summary>
        /// The size the sprite is drawn at, in world units.
        /// </summary>
        Vector Size { get; }

        /// <summary>
        /// The area of the first texture to draw, in texture pixels.
        /// </summary>
        Rect Source { get; }

        /// <summary>
        /// The area of the second texture to draw, in texture pixels.
        /// </summary>
        Rect Source2 { get; }
    }
}
