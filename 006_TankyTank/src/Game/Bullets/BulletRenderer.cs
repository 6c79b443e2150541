/*
 * Draws one bullet by turning each sprite layer in its rules into a quad for the sprite renderer,
 * with size and offset scaled by the powerup factor and the layer's animation sampled at the given
 * time.
 */
using Halfling.Graphics;
using Halfling.Geometry.Dim2;

using Halfling.Random;
using Halfling.Timing;


namespace TankyTank.Game.Bullets
{
    static class BulletRenderer
    {
        public static void AddSprites(App app, SpriteRenderer sr, BulletRules rules, Vector loc, Direction dir, IntColor color, double powerupFactor, Time time)
        {
            for (int i = 0; i < rules.Graphics.BulletSprites.Length; i++)
            {
                BulletSpriteRules spriteRules = rules.Graphics.BulletSprites[i];

                // Layers flagged HighDetail are drawn only when the app's high-detail setting is
                // on; other layers are always drawn.
                if (app.Settings.HighDetail || !spriteRules.HighDetail)
                {
                    Sprite spp = spriteRules.Animation.GetSprite(time);

                    Rect rect = new Rect();
                    rect.Size = spp.Size * powerupFactor;
                    Vector v = rules.Graphics.BulletSprites[i].Offset * powerupFactor;
                    // Only the layer offset turns with the bullet's direction; the shadow offset
                    // is added afterwards without rotation or scaling.
                    rect.Center = loc + v.Rotate((double) dir) + spriteRules.ShadowOffset;

                    Quad quad = new Quad(rect, spriteRules.DepthLevel.ToRenderable(), 0, 0, (double) dir, new Vector(0.5, 0.5),
                        spriteRules.Colorize ? color * spp.Color : spp.Color, spp.Source, spp.Source2);

                    sr.Add(quad, spp, spriteRules.DepthLevel);
                }
            }
        }
    }
}
