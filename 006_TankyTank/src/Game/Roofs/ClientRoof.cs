using TankyTank.Game.Maps;

namespace TankyTank.Game.Roofs
{
    /// <summary>
    /// Roof type used on the client side, which draws itself faded as far as its group is.
    /// </summary>
    class ClientRoof : Roof
    {
        private ClientGame game;


        public ClientRoof(ClientGame game, MapRoof mr)
            : base(game, mr)
        {
            this.game = game;
        }

        /// <summary>
        /// This cast holds only as long as client roofs are always grouped into a ClientRoofGroup.
        /// </summary>
        public new ClientRoofGroup Group { get { return (ClientRoofGroup)base.Group; } }

        /// <summary>
        /// Draws the roof at the group's current fade.
        /// </summary>
        public void AddSprites()
        {
            AddSprites(Group.InterpolatedFade);
        }

        /// <summary>
        /// Draws the roof at the given fade: 1 draws it opaque, 0 at the rules' FadedAlpha, and
        /// values between blend the two.
        /// </summary>
        public void AddSprites(double fade)
        {
            byte alpha = (byte)(Rules.FadedAlpha + (255 - Rules.FadedAlpha) * fade);
            RoofRenderer.AddSprites(game.SpriteRenderer, Rules, Rect, alpha);
        }
    }
}
