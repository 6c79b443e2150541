using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using TankyTank.Game.Tanks;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// A collection of ClientBullet objects.
	/// 
	/// Manages the lifetimes of ClientBullet objects.
	/// </summary>
	class ClientBulletManager : BulletManager
	{
    //##################################################################################################################
    //  PROTECTED VARIABLES
    //##################################################################################################################
        /// <summary>
        /// The Game of which this BulletManager is a part.
        /// </summary>
		ClientGame game;


    //##################################################################################################################
    //  PUBLIC METHODS
    //##################################################################################################################
		/// <summary>
		/// Constructor.
		/// </summary>
		public ClientBulletManager(ClientGame game)
			: base(game)
		{
			this.game = game;
		}

        /// <summary>
        /// Adds sprites for all of the bullets to be drawn.
        /// </summary>
        public void AddSprites()
        {
            // The screen is widened by the clip buffer on both axes so bullets partly outside the
            // edge still get drawn.
            Rect r = this.game.GameScreenRect;
            foreach (ClientBullet bullet in this.FindIntersectsWith(
                r.Inflate(this.game.Rules.General.DrawClipBuffer,
                          this.game.Rules.General.DrawClipBuffer)))
            {
                bullet.AddSprites();
            }
        }


    //##################################################################################################################
    //  PUBLIC PROPERTIES
    //##################################################################################################################
		/// <summary>
		/// Gets the specified bullet.
		/// </summary>
		public new ClientBullet this[BulletID id]
		{
			// Uses as, so a bullet of another type yields null here instead of throwing.
			get { return base[id] as ClientBullet; }
		}


    //##################################################################################################################
    //  PRIVATE METHODS
    //##################################################################################################################
		/// <summary>
		/// Overrides the base class to create a ClientBullet.
		/// </summary>
		protected override Bullet makeBullet(BulletInit init)
		{
			return new ClientBullet(this.game, init);
		}
	}
}
