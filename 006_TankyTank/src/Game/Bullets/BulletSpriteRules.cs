using Halfling.Auto;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Interpolation;

namespace TankyTank.Game.Bullets
{
    /// <summary>
    /// Describes all of the variable properties of a sprite used in the drawing of a BulletRule.
    /// </summary>
    [AutoSerializable]
    public class BulletSpriteRules
    {
        /// <summary>
        /// The offset of this sprite to the bullet.
        /// Offset is affected by bullet rotation.
        /// </summary>
        [Serial]
        public readonly Vector Offset;

        /// <summary>
        /// The offset of this sprite's shadow to the bullet.
        /// If this is unset (is the zero vector), no shadow is made.
        /// Offset is affected by bullet rotation.
        /// </summary>
        [Serial, Optional]
        public readonly Vector ShadowOffset;

        /// <summary>
        /// Whether or not to colorize with player color.
        /// </summary>
        [Serial]
        public readonly bool Colorize;

        /// <summary>
        /// The DepthLevel at which this sprite should be drawn.
        /// </summary>
        [Serial]
        public readonly DepthLevel DepthLevel;

        /// <summary>
        /// Indicates whether or not the sprite should be drawn only when detail is high.
        /// </summary>
        [Serial]
        public readonly bool HighDetail;

        /// <summary>
        /// The AnimatedSprite to use for display.
        /// </summary>
        [Serial]
        public readonly AnimatedSprite Animation;
    }
}
