using System;
using System.Linq;
using System.Drawing;
using Halfling;
using Halfling.Game.Maps;
using Halfling.Game.Maps.Terrain;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;

namespace TankyTank.Game.Maps
{
    /// <summary>
    /// Extends an unambiguous tile type with shadow specific info
    /// </summary>
    internal class UnambiguousShadowType : UnambiguousType<GeneralShadowType>
    {
        /// <summary>
        /// Common shadow texture
        /// </summary>
        private static Texture shadowTexture;

        /// <summary>
        /// Location for shadow to be drawn
        /// </summary>
        private static Point curLoc = new Point(1, 1);

        /// <summary>
        /// The size of the shadow texture
        /// </summary>
        private static readonly Size shadowTextureSize = new Size(2048, 2048);

        /// <summary>
        /// Line of next shadow
        /// </summary>
        private static int nextLine;

        /// <summary>
        /// Whether info has been made
        /// </summary>
        private bool madeShadowInfo;

        /// <summary>
        /// Source of shadow on the shadow texture
        /// </summary>
        private Rect shadowSource;

        /// <summary>
        /// Creates a shadow tile type
        /// </summary>
        /// <param name="parentType">Parent type of this type</param>
        /// <param name="sitCode">Code giving exactly which parent type this tile is based on</param>
        /// <param name="rot">Rotation to apply to this type</param>
        public UnambiguousShadowType(AmbiguousType<GeneralShadowType> parentType, string sitCode, TypeRotation rot)
            : base(parentType, sitCode, rot)
        {
        }

        /// <summary>
        /// Generates draw info for a given position
        /// </summary>
        /// <param name="tilePos">Position to which to draw the tile</param>
        /// <returns>Draw info</returns>
        public override TileDrawInfo? MakeDrawInfo(Rect tilePos)
        {
            // A zero length means no shadow at all, so nothing is drawn and nothing is packed into
            // the shared texture.
            if (GeneralType.ShadowLength == 0)
                return null;
            TileDrawInfo? info = base.MakeDrawInfo(tilePos);
            if (info.HasValue)
            {
                TileDrawInfo temp = info.Value;
                // The shadow is built into the shared texture only once per tile type; later calls
                // reuse the stored source rectangle.
                if (!madeShadowInfo)
                {
                    // The base tile's texture corners give the source rectangle that is copied
                    // into the shadow texture.
                    Rect source = Rect.BoundPoints((Vector)temp.Quad.V1.Tex,
                                                   (Vector)temp.Quad.V4.Tex);                    
                    makeShadowInfo(temp.Texture, source);
                }
				// Translucent black tints the white shadow pixels, so the shadow darkens whatever
				// lies beneath it.
				IntColor shadowColor = new IntColor(100, 0, 0, 0);
				temp.Texture = shadowTexture;
                temp.TextureMode = TextureMode.Filtered;
                fillQuadSource(ref temp.Quad, shadowSource, Rotation);
				temp.Quad.V1.Pos += Halfling.Geometry.Dim3.Vector.Zero;
                // The corners are pushed out by the shadow length so the quad covers the tile plus
                // its cast shadow. A 32 pixel tile with length 4 becomes a 36 by 36 quad.
                temp.Quad.V2.Pos += new Halfling.Geometry.Dim3.Vector(GeneralType.ShadowLength, 0, 0);
				temp.Quad.V3.Pos += new Halfling.Geometry.Dim3.Vector(0, GeneralType.ShadowLength, 0);
                temp.Quad.V4.Pos += new Halfling.Geometry.Dim3.Vector(GeneralType.ShadowLength, GeneralType.ShadowLength, 0);
                temp.Quad.V1.Col = shadowColor;
                temp.Quad.V2.Col = shadowColor;
                temp.Quad.V3.Col = shadowColor;
                temp.Quad.V4.Col = shadowColor;                
                
                info = temp;
            }
            return info;
        }

        /// <summary>
        /// Shadow texture to use
        /// </summary>
        public override Texture Texture
        {
            get { return shadowTexture; }
        }

        /// <summary>
        /// Blending mode for the texture
        /// </summary>
        public override TextureMode TextureMode
        {
            get { return TextureMode.Filtered; }
        }

        /// <summary>
        /// Creates the shadow texture for drawing
        /// </summary>
        /// <param name="dis">Display device for creation</param>
        public static void CreateShadowTexture(Display dis)
        {
            // This has to run before any shadow is made, because makeShadowInfo and the pixel
            // writes all use this texture.
            shadowTexture = dis.CreateTexture(shadowTextureSize);
        }

        /// <summary>
        /// Shadow texture
        /// </summary>
        public static Texture ShadowTexture
        {
            get { return shadowTexture; }
        }

        /// <summary>
        /// Makes all of the info for drawing of the shadow
        /// </summary>
        /// <param name="tex">Texture from which to pull base shape of tile</param>
        /// <param name="source">Source of tile</param>
        private void makeShadowInfo(Texture tex, Rect source)
        {
            int shadowLen = AmbiguousType.GeneralType.ShadowLength;
            // The shadow needs room for the tile plus its length on both axes, so a 32 by 32 tile
            // with length 4 takes 36 by 36 pixels.
            Vector sourceSize = source.Size + new Vector(shadowLen, shadowLen);
            shadowSource = new Rect(curLoc.X, curLoc.Y, sourceSize.X, sourceSize.Y);
            generateShadow(tex, source, shadowLen);

            // The next row has to start below the tallest shadow placed on the current row, with
            // one pixel kept as a gap.
            if (curLoc.Y + sourceSize.Y + 1 > nextLine)
                nextLine = (int)(curLoc.Y + sourceSize.Y) + 1;
            // Shadows are packed from left to right with a one pixel gap, and the row wraps once
            // the next shadow of this size would cross the texture width.
            curLoc.X += (int)sourceSize.X + 1;
            if (curLoc.X + sourceSize.X + 1 > shadowTextureSize.Width)
            {
                curLoc.X = 1;
                curLoc.Y = nextLine;
            }
            madeShadowInfo = true;
        }

        /// <summary>
        /// Generates the shadow for a given source rectangle
        /// </summary>
        /// <param name="tex">Texture to use as a base</param>
        /// <param name="source">Source rectangle on the base texture</param>
        /// <param name="shadowLength">Length of the shadow</param>
        private void generateShadow(Texture tex, Rect source, int shadowLength)
        {
            switch (Rotation)
            {
                case TypeRotation.Rotate0:
                    // A diagonal ray starts from every pixel along one vertical edge and one
                    // horizontal edge of the shadow area. The ray direction depends on the
                    // rotation.
                    for (int y = 0; y < shadowSource.Height; y++)
                    {
                        Point sourcePixel = new Point((int)source.Left, (int)(y + source.Top));
                        Point destPixel = new Point((int)shadowSource.Left, (int)(y + shadowSource.Top));
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }
                    // The horizontal edge starts at 1 because the corner pixel was already cast by
                    // the vertical loop.
                    for (int x = 1; x < shadowSource.Width; x++)
                    {
                        Point sourcePixel = new Point((int)(x + source.Left), (int)source.Top);
                        Point destPixel = new Point((int)(x + shadowSource.Left), (int)shadowSource.Top);
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }
                    break;
                case TypeRotation.Rotate90:
                    for (int y = 0; y < shadowSource.Height; y++)
                    {
                        Point sourcePixel = new Point((int)source.Left, (int)(y + source.Top));
                        Point destPixel = new Point((int)shadowSource.Left, (int)(y + shadowSource.Top + shadowLength));
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }
                    for (int x = 1; x < shadowSource.Width; x++)
                    {
                        Point sourcePixel = new Point((int)(x + source.Left), (int)source.Bottom - 1);
                        Point destPixel = new Point((int)(x + shadowSource.Left), (int)shadowSource.Bottom - 1);
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }                                    
                    break;
                case TypeRotation.Rotate180:
                    for (int y = 0; y < shadowSource.Height; y++)
                    {
                        Point sourcePixel = new Point((int)source.Right - 1, (int)(y + source.Top));
                        Point destPixel = new Point((int)shadowSource.Right - 1, (int)(y + shadowSource.Top + shadowLength));
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }
                    for (int x = 1; x < shadowSource.Width; x++)
                    {
                        Point sourcePixel = new Point((int)(x + source.Left), (int)source.Bottom - 1);
                        Point destPixel = new Point((int)(x + shadowSource.Left + shadowLength), (int)shadowSource.Bottom - 1);
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }
                    break;
                case TypeRotation.Rotate270:
                    for (int y = 0; y < shadowSource.Height; y++)
                    {
                        Point sourcePixel = new Point((int)source.Right - 1, (int)(y + source.Top));
                        Point destPixel = new Point((int)shadowSource.Right - 1, (int)(y + shadowSource.Top));
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }
                    for (int x = 1; x < shadowSource.Width; x++)
                    {
                        Point sourcePixel = new Point((int)(x + source.Left), (int)source.Top);
                        Point destPixel = new Point((int)(x + shadowSource.Left + shadowLength), (int)shadowSource.Top);
                        processPixel(tex, shadowTexture, sourcePixel, destPixel, source, shadowLength, Rotation);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Computes destination pixel information for a given source pixel
        /// </summary>
        /// <param name="sourceTex">Texture from which to pull</param>
        /// <param name="destTex">Texture from which to draw</param>
        /// <param name="sourcePixel">Source pixel on the source texture</param>
        /// <param name="destPixel">Destination pixel on the destination texture</param>
        /// <param name="sourceRect">Source rectangle</param>
        /// <param name="shadowLength">Length of the shadow</param>
        /// <param name="rot">Specifies which direction we're casting the shadow</param>
        private static void processPixel(Texture sourceTex, Texture destTex, Point sourcePixel, 
            Point destPixel, Rect sourceRect, int shadowLength, TypeRotation rot)
        {
            // Along each ray, every opaque source pixel is copied and resets the countdown; after
            // that the shadow runs white for up to shadowLength more pixels.
            int shadow = 0;
            bool inSource = false;
            do
            {
                if (sourceRect.Contains((Vector)sourcePixel))
                {
                    inSource = true;
                    if (sourceTex[sourcePixel.X, sourcePixel.Y].A > 0)
                        shadow = shadowLength + 1;
                }
                else
                    inSource = false;
                if (shadow == shadowLength + 1)
                {
                    destTex[destPixel.X, destPixel.Y] = sourceTex[sourcePixel.X, sourcePixel.Y];
                }
                else if (shadow > 0)
                {
                    destTex[destPixel.X, destPixel.Y] = new IntColor(255, 255, 255, 255);
                }
                getNextPixels(ref sourcePixel, ref destPixel, rot);
                shadow--;
            } while (shadow > 0 || inSource);
        }

        /// <summary>
        /// Retrieves the next pixels in a given rotation
        /// </summary>
        /// <param name="sourcePixel">Source pixel</param>
        /// <param name="destPixel">Destination pixel</param>
        /// <param name="rot">Rotation in which to move</param>
        private static void getNextPixels(ref Point sourcePixel, ref Point destPixel, TypeRotation rot)
        {
            // Each rotation steps diagonally in its own direction, and source and destination
            // always move together.
            switch (rot)
            {
                case TypeRotation.Rotate0:
                    sourcePixel.X++;
                    sourcePixel.Y++;
                    destPixel.X++;
                    destPixel.Y++;
                    break;
                case TypeRotation.Rotate90:
                    sourcePixel.X++;
                    sourcePixel.Y--;
                    destPixel.X++;
                    destPixel.Y--;
                    break;
                case TypeRotation.Rotate180:
                    sourcePixel.X--;
                    sourcePixel.Y--;
                    destPixel.X--;
                    destPixel.Y--;
                    break;
                case TypeRotation.Rotate270:
                    sourcePixel.X--;
                    sourcePixel.Y++;
                    destPixel.X--;
                    destPixel.Y++;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills the quad source values
        /// </summary>
        /// <param name="quad">Quad to fill</param>
        /// <param name="rect">Rectangle in texture</param>
        /// <param name="rot">Rotation applied</param>
        private static void fillQuadSource(ref Quad quad, Rect rect, TypeRotation rot)
        {
            // The texture corners are reassigned so that the shadow texture matches the tile's
            // rotation.
            switch (rot)
            {
                case TypeRotation.Rotate0:
                    quad.V1.Tex = rect.TopLeft;
                    quad.V2.Tex = rect.TopRight;
                    quad.V3.Tex = rect.BottomLeft;
                    quad.V4.Tex = rect.BottomRight;
                    break;
                case TypeRotation.Rotate90:
                    quad.V1.Tex = rect.BottomLeft;
                    quad.V2.Tex = rect.TopLeft;
                    quad.V3.Tex = rect.BottomRight;
                    quad.V4.Tex = rect.TopRight;
                    break;
                case TypeRotation.Rotate180:
                    quad.V1.Tex = rect.BottomRight;
                    quad.V2.Tex = rect.BottomLeft;
                    quad.V3.Tex = rect.TopRight;
                    quad.V4.Tex = rect.TopLeft;
                    break;
                case TypeRotation.Rotate270:
                    quad.V1.Tex = rect.TopRight;
                    quad.V2.Tex = rect.BottomRight;
                    quad.V3.Tex = rect.TopLeft;
                    quad.V4.Tex = rect.BottomLeft;
                    break;
                default:
                    break;
            }
        }
    }
}
