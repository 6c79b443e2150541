using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace TankyTank.Game.Bullets
{
    /// <summary>
    /// Server-generated version of a bullet.
    /// </summary>
    class ServerBullet : Bullet
    {
    //##################################################################################################################
    //  PROTECTED VARIABLES
    //##################################################################################################################
        /// <summary>
        /// The Game which this ServerBullet belongs.
        /// </summary>
        ServerGame game;


    //##################################################################################################################
    //  PUBLIC METHODS
    //##################################################################################################################
		/// <summary>
		/// Constructor.
		/// </summary>
        public ServerBullet(ServerGame game, BulletInit init)
            : base(game, init)
        {
            this.game = game;
        }


        /// <summary>
        /// Sets this bullet to impact terrain at the specified location.
        /// </summary>
        public override void SetTerrainImpact(Vector impactLoc, Vector terrainLoc)
        {
            // The base handling runs first, then splash damage is applied on the host only.
            base.SetTerrainImpact(impactLoc, terrainLoc);

            // When the bullet is not self-lethal, the firing tank's ID is passed to be left out of
            // the splash.
            this.game.ApplyAreaDamage(
                this.Rules,
                impactLoc,
                this.PowerupFactor,
                this.Rules.SelfLethal ? null : new int?(this.UniqueID.Tank),
                null,
                this.UniqueID.Tank,
                this.Player,
                this.Team);
        }


    //##################################################################################################################
    //  PRIVATE METHODS
    //##################################################################################################################
		/// <summary>
		/// Called when this bullet impacts the specified tank.
		/// </summary>
        protected override void handleTankImpact(int victimID, Direction relativeVictimLoc)
        {
            base.handleTankImpact(victimID, relativeVictimLoc);
            // Base handling first, then the game applies hit damage on the host.
            this.game.HandleTankImpact(this, victimID, this.Player, this.Team, relativeVictimLoc, this.PowerupFactor);
        }

		/// <summary>
		/// Called when this bullet hits another bullet.
		/// </summary>
        protected override void handleBulletImpact(BulletID victimID)
        {
            base.handleBulletImpact(victimID);
            this.game.HandleBulletImpact(this, victimID, this.Player, this.Team, this.PowerupFactor);
		}
	}
}
