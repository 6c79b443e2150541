using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.TreeData;
using Matrix = Halfling.Geometry.Dim3.Matrix;

namespace Halfling.Graphics.Text
{
    /// <summary>
    /// A font drawn once into a texture, one cell per character, so text can be drawn as textured
    /// quads.
    /// </summary>
    /// <remarks>
    /// The characters are those of Latin-1 that print: U+0020 to U+007E and U+00A0 to U+00FF.
    /// Glyphs are white with the coverage in the alpha channel, so the quad colour gives the text
    /// colour. Positions and sizes are in texture pixels.
    /// </remarks>
    public class FontRenderer : IDisposable
    {
        /// <summary>
        /// The width of the atlas bitmap; cells wrap onto a new row past it.
        /// </summary>
        private const int AtlasWidth = 512;

        /// <summary>
        /// Empty pixels between cells, so filtered sampling does not pick up a neighbour.
        /// </summary>
        private const int CellSpacing = 2;

        private readonly int[] _widths = new int[256];
        private readonly Rect[] _sources = new Rect[256];
        private bool _disposed;

        /// <summary>
        /// Gets or sets the font used where none is given. The application sets it when it makes
        /// its default font.
        /// </summary>
        public static FontRenderer Default { get; set; }

        /// <summary>
        /// Gets the texture holding the glyphs.
        /// </summary>
        public Texture Texture { get; private set; }

        /// <summary>
        /// Gets the height of a line, in pixels.
        /// </summary>
        public int FontHeight { get; private set; }

        /// <summary>
        /// Gets how far right the top of an italic glyph leans past its bottom, in pixels.
        /// </summary>
        public double ItalicsXBend
        {
            get { return FontHeight / 4.0; }
        }

        /// <summary>
        /// Draws every supported character of <paramref name="font"/> into a texture made by
        /// <paramref name="dis"/>. The font is only read; the caller still owns it.
        /// </summary>
        /// <param name="antialias">Whether glyph edges are smoothed into partial alpha.</param>
        public FontRenderer(Display dis, Font font, bool antialias)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");
            if (font == null)
                throw new ArgumentNullException("font");
            // Each glyph is drawn with half a line of room above and below it, since some ink
            // (accents, '_') falls outside the font's line height.
            int pad = font.Height / 2;
            int pitch = font.Height + 2 * pad + CellSpacing;
            int[] drawX = new int[256], drawY = new int[256];

            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                TextRenderingHint hint = antialias ? TextRenderingHint.AntiAliasGridFit : TextRenderingHint.SingleBitPerPixelGridFit;

                // Measure the advance of each character and lay the cells out in rows.
                int x = 0, y = pad;
                using (Bitmap measureBmp = new Bitmap(1, 1))
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(measureBmp))
                {
                    g.TextRenderingHint = hint;
                    for (int c = 0; c < 256; c++)
                    {
                        if (!IsCharSupported((char)c))
                            continue;
                        int width = (int)Math.Ceiling(g.MeasureString(((char)c).ToString(), font, AtlasWidth, format).Width);
                        if (x + width > AtlasWidth)
                        {
                            x = 0;
                            y += pitch;
                        }
                        _widths[c] = width;
                        drawX[c] = x;
                        drawY[c] = y;
                        x += width + CellSpacing;
                    }
                }

                using (Bitmap bmp = new Bitmap(AtlasWidth, y + font.Height + pad, PixelFormat.Format32bppArgb))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                    {
                        g.TextRenderingHint = hint;
                        g.Clear(Color.Transparent);
                        for (int c = 0; c < 256; c++)
                        {
                            if (IsCharSupported((char)c))
                                g.DrawString(((char)c).ToString(), font, Brushes.White, drawX[c], drawY[c], format);
                        }
                    }
                    int[] pixels = WhitenGlyphs(bmp);

                    // The cells keep the font's line height, grown to take in any ink outside it;
                    // all start at the same offset from where their glyphs were drawn, so the
                    // baselines stay level.
                    int inkTop = 0, inkBottom = font.Height - 1;
                    for (int c = 0; c < 256; c++)
                    {
                        if (!IsCharSupported((char)c))
                            continue;
                        for (int dy = -pad; dy < font.Height + pad; dy++)
                        {
                            int row = (drawY[c] + dy) * bmp.Width;
                            for (int dx = 0; dx < _widths[c]; dx++)
                            {
                                if (pixels[row + drawX[c] + dx] != 0)
                                {
                                    inkTop = Math.Min(inkTop, dy);
                                    inkBottom = Math.Max(inkBottom, dy);
                                    break;
                                }
                            }
                        }
                    }
                    FontHeight = inkBottom - inkTop + 1;
                    for (int c = 0; c < 256; c++)
                    {
                        if (IsCharSupported((char)c))
                            _sources[c] = new Rect(drawX[c], drawY[c] + inkTop, _widths[c], FontHeight);
                    }
                    Texture = dis.CreateTexture(bmp, new IntColor(), false);
                }
            }
        }

        /// <summary>
        /// Gets whether the font texture holds a glyph for <paramref name="c"/>. Other characters
        /// take no space and draw nothing.
        /// </summary>
        public bool IsCharSupported(char c)
        {
            return (c >= ' ' && c <= '~') || (c >= '\u00A0' && c <= '\u00FF');
        }

        /// <summary>
        /// Gets the advance of <paramref name="c"/> in pixels; 0 for unsupported characters.
        /// </summary>
        public int GetCharWidth(char c)
        {
            return IsCharSupported(c) ? _widths[c] : 0;
        }

        /// <summary>
        /// Gets the cell of <paramref name="c"/> in the texture; an empty rectangle for unsupported
        /// characters.
        /// </summary>
        public Rect GetSourceRect(char c)
        {
            return IsCharSupported(c) ? _sources[c] : Rect.Zero;
        }

        /// <summary>
        /// Draws <paramref name="text"/> with its top left at <paramref name="pos"/>; each '\n'
        /// starts a new line. The display state is restored afterwards.
        /// </summary>
        /// <param name="dis">The display to draw on.</param>
        /// <param name="text">The text.</param>
        /// <param name="pos">The top left of the first line.</param>
        /// <param name="xScale">The horizontal scale of the glyphs.</param>
        /// <param name="yScale">The vertical scale of the glyphs.</param>
        /// <param name="depth">The depth to draw at.</param>
        /// <param name="color">The text colour.</param>
        /// <param name="backgroundColor">The colour of the box behind each character; alpha 0
        /// draws no box.</param>
        /// <param name="italics">Whether the glyphs lean right.</param>
        /// <param name="underlined">Whether each character is underlined.</param>
        /// <param name="useOrthogonalTransforms">Whether to draw in screen pixels: identity world
        /// and view transforms with the display's default orthogonal projection.</param>
        /// <returns>The area the text covers, from <paramref name="pos"/>.</returns>
        public Rect DrawText(Display dis, string text, Vector pos, double xScale, double yScale, float depth,
            IntColor color, IntColor backgroundColor, bool italics, bool underlined, bool useOrthogonalTransforms)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");
            if (text == null)
                throw new ArgumentNullException("text");
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            double lineHeight = FontHeight * yScale;
            double bend = italics ? ItalicsXBend * xScale : 0;
            List<KeyValuePair<char, Rect>> cells = new List<KeyValuePair<char, Rect>>(text.Length);
            double x = pos.X, y = pos.Y, widest = 0;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    x = pos.X;
                    y += lineHeight;
                    continue;
                }
                double width = GetCharWidth(c) * xScale;
                cells.Add(new KeyValuePair<char, Rect>(c, new Rect(x, y, width, lineHeight)));
                x += width;
                widest = Math.Max(widest, x - pos.X + bend);
            }

            using (dis.PushState())
            {
                if (useOrthogonalTransforms)
                {
                    dis.State.WorldTransform = Matrix.Identity;
                    dis.State.ViewTransform = Matrix.Identity;
                    dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
                }
                if (backgroundColor.A > 0)
                {
                    dis.State.SetTo(null);
                    foreach (KeyValuePair<char, Rect> cell in cells)
                    {
                        Quad back = new Quad(cell.Value, depth, bend, 0, 0, Vector.Zero, backgroundColor, GetSourceRect(cell.Key));
                        dis.Draw(ref back);
                    }
                }
                dis.State.SetTo(Texture);
                foreach (KeyValuePair<char, Rect> cell in cells)
                {
                    Quad glyph = new Quad(cell.Value, depth, bend, 0, 0, Vector.Zero, color, GetSourceRect(cell.Key));
                    dis.Draw(ref glyph);
                    if (underlined)
                    {
                        Quad under = new Quad(cell.Value, depth, bend, 0, 0, Vector.Zero, color, GetSourceRect('_'));
                        dis.Draw(ref under);
                    }
                }
            }
            return new Rect(pos.X, pos.Y, widest, y + lineHeight - pos.Y);
        }

        /// <summary>
        /// Releases the font texture.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (Texture != null)
                Texture.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the deserializer for font entries in tree data, which builds fonts on
        /// <paramref name="dis"/>. An entry is a group naming the font family and its size in
        /// points, e.g. <c>DefaultFont = { Family = "DejaVu Sans"; Size = 10; }</c>.
        /// </summary>
        /// <param name="antialias">Whether the fonts it builds are antialiased.</param>
        public static ITreeDeserializer CreateDeserializer(Display dis, bool antialias)
        {
            if (dis == null)
                throw new ArgumentNullException("dis");
            return new Deserializer(dis, antialias);
        }

        /// <summary>
        /// Sets every inked pixel white and keeps its alpha, so glyph edges take the quad colour
        /// rather than whatever the rasterizer left in them. Returns the pixels, row after row.
        /// </summary>
        private static int[] WhitenGlyphs(Bitmap bmp)
        {
            Rectangle all = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData data = bmp.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int[] pixels = new int[bmp.Width * bmp.Height];
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * bmp.Width, bmp.Width);
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = (pixels[i] & unchecked((int)0xFF000000)) == 0 ? 0 : pixels[i] | 0x00FFFFFF;
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(pixels, y * bmp.Width, data.Scan0 + y * data.Stride, bmp.Width);
                return pixels;
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        private class Deserializer : ITreeDeserializer
        {
            private readonly Display _dis;
            private readonly bool _antialias;

            public Deserializer(Display dis, bool antialias)
            {
                _dis = dis;
                _antialias = antialias;
            }

            public bool CanDeserialize(Serializer s, Type type)
            {
                return type == typeof(FontRenderer);
            }

            public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
            {
                if (s == null)
                    throw new ArgumentNullException("s");
                if (node == null)
                    throw new ArgumentNullException("node");
                if (!(node is Group))
                    throw new DeserializeException("Unable to read a font from non-Group node at path \"" + node.FullPath + "\".");
                string family = s.TreeDeserialize<string>(node, "Family");
                float size = s.TreeDeserialize<float>(node, "Size");
                using (Font font = new Font(family, size))
                    return new FontRenderer(_dis, font, _antialias);
            }
        }
    }
}
