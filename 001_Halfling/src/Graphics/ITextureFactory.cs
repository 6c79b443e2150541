using System.Drawing;

namespace Halfling.Graphics
{
    /// <summary>
    /// Creates textures from files, bitmaps or a bare size.
    /// </summary>
    public interface ITextureFactory
    {
        /// <summary>
        /// Loads a texture from an image file; pixels of <paramref name="colorKey"/> become
        /// transparent.
        /// </summary>
        Texture Create(string filename, IntColor colorKey, bool processAlpha);

        /// <summary>
        /// Allocates a texture of the given size with undefined contents.
        /// </summary>
        Texture Create(Size size);

        /// <summary>
        /// Creates a texture holding the pixels of <paramref name="bmp"/>.
        /// </summary>
        Texture Create(Bitmap bmp, IntColor colorKey, bool processAlpha);
    }
}
