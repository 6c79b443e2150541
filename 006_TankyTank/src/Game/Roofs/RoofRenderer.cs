/*
 * Builds the quads of a roof drawn over a rectangle: four sloped edges rise from the outer
 * corners, one depth level below rules.DepthLevel, to the corners of an inner center rectangle,
 * and a flat center quad covers that inner rectangle. GetQuads does all the geometry and
 * colouring, and AddSprites calls it and submits each quad with its side's sprite. A negative
 * MaxEdgeSize collapses the center to a ridge line and leaves out the center quad. A MaxEdgeSize
 * of zero puts the center at base height, so the whole roof is flat.
 */
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Graphics;

namespace TankyTank.Game.Roofs
{
    static class RoofRenderer
    {
        public static void GetQuads(RoofRules rules, Rect rect, byte alpha,
            out Quad quadWest, out Quad quadEast, out Quad quadNorth, out Quad quadSouth, out Quad quadCenter)
        {
            
            // The depth level is cast to int, decremented and cast back, so the base sits one
            // level below the roof's own level.
            float renderableBaseAlt = ((DepthLevel)((int)rules.DepthLevel - 1)).ToRenderable();
            float renderableCenterAlt = rules.MaxEdgeSize == 0 ? renderableBaseAlt : rules.DepthLevel.ToRenderable();

            // White with the requested alpha; it is multiplied into every vertex colour so that
            // one alpha fades the whole roof.
            IntColor color = new IntColor(alpha, 255, 255, 255);

            Vec3 topLeft = new Vec3((float)rect.TopLeft.X, (float)rect.TopLeft.Y, renderableBaseAlt);
            Vec3 bottomLeft = new Vec3((float)rect.BottomLeft.X, (float)rect.BottomLeft.Y, renderableBaseAlt);
            Vec3 topRight = new Vec3((float)rect.TopRight.X, (float)rect.TopRight.Y, renderableBaseAlt);
            Vec3 bottomRight = new Vec3((float)rect.BottomRight.X, (float)rect.BottomRight.Y, renderableBaseAlt);

            
            // With a negative MaxEdgeSize, the center shrinks to a ridge along the longer axis,
            // inset by half the shorter side. For a 10x4 rect at the origin: X=2, Width=6, Y=2,
            // Height=0, giving a ridge from (2,2) to (8,2). A square collapses to its middle
            // point.
            Rect centerRect = default(Rect);
            if (rules.MaxEdgeSize < 0)
            {
                if (rect.Width > rect.Height)
                {
                    centerRect.X = rect.X + rect.Height / 2;
                    centerRect.Width = rect.Width - rect.Height;
                    centerRect.Y = rect.Y + rect.Height / 2;
                    centerRect.Height = 0;
                }
                else
                {
                    centerRect.X = rect.X + rect.Width / 2;
                    centerRect.Width = 0;
                    centerRect.Y = rect.Y + rect.Width / 2;
                    centerRect.Height = rect.Height - rect.Width;
                }
            }
            else
            {
                // Otherwise each axis is inset by MaxEdgeSize, or collapses to its midline when
                // the side is shorter than twice that value. With a width of 10 and MaxEdgeSize 3:
                // X=x+3, Width=4. With a width of 5: X=x+2.5, Width=0.
                if (rect.Width < rules.MaxEdgeSize * 2)
                {
                    centerRect.X = rect.X + rect.Width / 2;
                    centerRect.Width = 0;
                }
                else
                {
                    centerRect.X = rect.X + rules.MaxEdgeSize;
                    centerRect.Width = rect.Width - rules.MaxEdgeSize * 2;
                }

                if (rect.Height < rules.MaxEdgeSize * 2)
                {
                    centerRect.Y = rect.Y + rect.Height / 2;
                    centerRect.Height = 0;
                }
                else
                {
                    centerRect.Y = rect.Y + rules.MaxEdgeSize;
                    centerRect.Height = rect.Height - rules.MaxEdgeSize * 2;
                }
            }
            Vec3 centerTopLeft = new Vec3((float)centerRect.TopLeft.X, (float)centerRect.TopLeft.Y, renderableCenterAlt);
            Vec3 centerBottomLeft = new Vec3((float)centerRect.BottomLeft.X, (float)centerRect.BottomLeft.Y, renderableCenterAlt);
            Vec3 centerTopRight = new Vec3((float)centerRect.TopRight.X, (float)centerRect.TopRight.Y, renderableCenterAlt);
            Vec3 centerBottomRight = new Vec3((float)centerRect.BottomRight.X, (float)centerRect.BottomRight.Y, renderableCenterAlt);


            

            // Low vertices sit on the outer corners and use LowColorFactor, while high vertices
            // sit on the center corners and use HighColorFactor. Both are multiplied by the side
            // sprite's colour and the alpha colour.
            Vert westLow = new Vert(topLeft, rules.LowColorFactor * rules.WestSprite.Color * color, topLeft);
            Vert westHigh = new Vert(centerTopLeft, rules.HighColorFactor * rules.WestSprite.Color * color, centerTopLeft);
            Vert westLow2 = new Vert(bottomLeft, rules.LowColorFactor * rules.WestSprite.Color * color, bottomLeft);
            Vert westHigh2 = new Vert(centerBottomLeft, rules.HighColorFactor * rules.WestSprite.Color * color, centerBottomLeft);
            quadWest = new Quad(westLow, westHigh, westLow2, westHigh2);


            Vert eastLow = new Vert(bottomRight, rules.LowColorFactor * rules.EastSprite.Color * color, bottomRight);
            Vert eastHigh = new Vert(centerBottomRight, rules.HighColorFactor * rules.EastSprite.Color * color, centerBottomRight);
            Vert eastLow2 = new Vert(topRight, rules.LowColorFactor * rules.EastSprite.Color * color, topRight);
            Vert eastHigh2 = new Vert(centerTopRight, rules.HighColorFactor * rules.EastSprite.Color * color, centerTopRight);
            // The east and south quads list their vertices in a different order from west and
            // north; Quad takes them by position, so any edit must keep each side's order.
            quadEast = new Quad(eastHigh2, eastLow2, eastHigh, eastLow);


            Vert northLow = new Vert(topLeft, rules.LowColorFactor * rules.NorthSprite.Color * color, topLeft);
            Vert northLow2 = new Vert(topRight, rules.LowColorFactor * rules.NorthSprite.Color * color, topRight);
            Vert northHigh = new Vert(centerTopLeft, rules.HighColorFactor * rules.NorthSprite.Color * color, centerTopLeft);
            Vert northHigh2 = new Vert(centerTopRight, rules.HighColorFactor * rules.NorthSprite.Color * color, centerTopRight);
            quadNorth = new Quad(northLow, northLow2, northHigh, northHigh2);


            Vert southLow = new Vert(bottomLeft, rules.LowColorFactor * rules.SouthSprite.Color * color, bottomLeft);
            Vert southLow2 = new Vert(bottomRight, rules.LowColorFactor * rules.SouthSprite.Color * color, bottomRight);
            Vert southHigh = new Vert(centerBottomLeft, rules.HighColorFactor * rules.SouthSprite.Color * color, centerBottomLeft);
            Vert southHigh2 = new Vert(centerBottomRight, rules.HighColorFactor * rules.SouthSprite.Color * color, centerBottomRight);
            quadSouth = new Quad(southHigh, southHigh2, southLow, southLow2);


            // The center quad exists only for a non-negative MaxEdgeSize. Its corners are shifted
            // 0.001 in Z so that it does not coincide exactly with the edges' high vertices.
            if (rules.MaxEdgeSize >= 0)
            {
                IntColor centerColor = rules.HighColorFactor * rules.CenterSprite.Color * color;
                centerTopLeft.Z -= 0.001f;
                centerTopRight.Z -= 0.001f;
                centerBottomLeft.Z -= 0.001f;
                centerBottomRight.Z -= 0.001f;
                Vert centralHighTopLeft = new Vert(centerTopLeft, centerColor, centerTopLeft);
                Vert centralHighTopRight = new Vert(centerTopRight, centerColor, centerTopRight);
                Vert centralHighBottomLeft = new Vert(centerBottomLeft, centerColor, centerBottomLeft);
                Vert centralHighBottomRight = new Vert(centerBottomRight, centerColor, centerBottomRight);
                quadCenter = new Quad(centralHighTopLeft, centralHighTopRight, centralHighBottomLeft, centralHighBottomRight);
            }
            else
            {
                // This placeholder is never drawn, because AddSprites checks the same condition
                // before it adds the center quad.
                quadCenter = default(Quad);
            }
        }

        /// <summary>
        /// Every quad is added at rules.DepthLevel with its own side's sprite; the center quad is
        /// added under the same MaxEdgeSize test that GetQuads uses.
        /// </summary>
        public static void AddSprites(SpriteRenderer sr, RoofRules rules, Rect rect, byte alpha)
        {
            Quad quadWest, quadEast, quadNorth, quadSouth, quadCenter;
            RoofRenderer.GetQuads(rules, rect, alpha,
                out quadWest, out quadEast, out quadNorth, out quadSouth, out quadCenter);


            sr.Add(quadWest, rules.WestSprite, rules.DepthLevel);
            sr.Add(quadEast, rules.EastSprite, rules.DepthLevel);
            sr.Add(quadNorth, rules.NorthSprite, rules.DepthLevel);
            sr.Add(quadSouth, rules.SouthSprite, rules.DepthLevel);
            if (rules.MaxEdgeSize >= 0)
            {
                sr.Add(quadCenter, rules.CenterSprite, rules.DepthLevel);
            }
        }
    }
}
