using Halfling.Geometry;
using TankyTank.Game.Tanks;

namespace TankyTank.Game.Bullets
{
	/// <summary>
	/// A collection of ServerBullet objects.
	/// 
	/// Manages the lifetimes of ServerBullet objects.
	/// </summary>
	class ServerBulletManager : BulletManager
	{
    //##################################################################################################################
    //  PROTECTED VARIABLES
    //##################################################################################################################
		/// <summary>
		/// The Game of which this BulletManager is a part.
		/// </summary>
		ServerGame game;


    //##################################################################################################################
    //  PUBLIC METHODS
    //##################################################################################################################
		/// <summary>
		/// Constructor.
		/// </summary>
		public ServerBulletManager(ServerGame game)
			: base(game)
		{
			this.game = game;
		}


    //##################################################################################################################
    //  PUBLIC PROPERTIES
    //##################################################################################################################
		/// <summary>
		/// Gets the specified bullet.
		/// </summary>
		public new ServerBullet this[BulletID id]
		{
			// A direct cast, so a bullet of another type throws InvalidCastException here.
			get { return (ServerBullet)base[id]; }
		}


    //##################################################################################################################
    //  PRIVATE METHODS
    //##################################################################################################################
		/// <summary>
		/// Overrides the base class to create a ServerBullet.
		/// </summary>
		protected override Bullet makeBullet(BulletInit init)
		{
			return new ServerBullet(this.game, init);
		}
	}
}
