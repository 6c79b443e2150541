using System;
using Halfling.Application.Bases;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Interpolation;
using Halfling.Timing;
using TankyTank.Game.Tanks;

namespace TankyTank.Game.Bullets
{
    /// <summary>
    /// Client-generated version of a bullet.
    /// </summary>
    class ClientBullet : Bullet
    {
    //##################################################################################################################
    //  PROTECTED VARIABLES
    //##################################################################################################################
        /// <summary>
        /// The Game to which this ClientBullet belongs.
        /// </summary>
        ClientGame game;

        /// <summary>
        /// The interpolated location.
        /// </summary>
        TerpVector2D interpolatedLoc;

        /// <summary>
        /// The interpolated direction.
        /// </summary>
        TerpDirection interpolatedDir;

        /// <summary>
        /// The minimun range necessary for the bullet to be drawn.
        /// </summary>
        double minDrawRangeSquared;

        /// <summary>
        /// The creation time of this ClientBullet.
        /// </summary>
        Time creationTime;


    //##################################################################################################################
    //  PUBLIC METHODS
    //##################################################################################################################
		/// <summary>
		/// Constructor.
		/// </summary>
        public ClientBullet(ClientGame game, BulletInit init)
            : base(game, init)
        {
            this.game = game;
            // Both interpolators start at the spawn values so the first frame draws the bullet
            // where it was created, not at a default origin.
            this.interpolatedLoc = new TerpVector2D(init.LocalLocation);
            this.interpolatedDir = new TerpDirection(init.LocalDirection);
            // Zero means the bullet is always drawn until an impact sets a real cut-off distance.
            this.minDrawRangeSquared = 0;
            this.creationTime = game.App.Clock.Time;
        }

        /// <summary>
        /// Updates logical aspects of the ClientBullet
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Interpolation runs from the current time to the next logical update, so drawn
            // positions trail the logical state by at most one update.
            this.interpolatedLoc.SetValue(
				this.game.App.Clock.Time,
                this.Location,
				this.game.App.Controller.NextUpdateTime
            );

            this.interpolatedDir.SetValue(
				this.game.App.Clock.Time,
                this.Direction,
				this.game.App.Controller.NextUpdateTime
            );
        }


        /// <summary>
        /// Sets this bullet to impact the specified tank at the specified location.
        /// </summary>
        public override bool SetTankImpact(Vector impactLoc, Vector tankLoc, ImpactZone impact, int damage)
        {
            Direction rel;
            if (this.Rules.BulletRelativeEffectOrientation)
                rel = this.Direction;
            else
                rel = tankLoc.DirectionTo(impactLoc);

            this.game.Effects.CreateBulletImpact(
                this.Type,
                impactLoc,
                rel,
                impact,
                damage,
                this.PowerupFactor
            );

            bool add = base.SetTankImpact(impactLoc, tankLoc, impact, damage);
            if (add)
            {
                // Stores the squared distance from the bullet's current location to the impact
                // point; drawing stops once the interpolated position has come within that range
                // of the end value. For example, a bullet 3 units past the impact gives 9.
                this.minDrawRangeSquared = (this.Location - impactLoc).MagnitudeSquared;
            }
            return add;
        }

        /// <summary>
        /// Sets this bullet to impact with another bullet at the specified location.
        /// </summary>
        public override bool SetBulletImpact(Vector impactLoc, bool source)
        {
            // Bullet collisions always use the rear effect and the full powered-up damage for
            // effect scaling.
            this.game.Effects.CreateBulletImpact(
                this.Type,
                impactLoc,
                this.Direction,
                ImpactZone.Rear,
                (int)(this.Rules.Damage * this.PowerupFactor),
                this.PowerupFactor
            );
            bool ret = base.SetBulletImpact(impactLoc, source);
            // Unlike the tank case, the draw cut-off is set whatever the base method returns.
            this.minDrawRangeSquared = (this.Location - impactLoc).MagnitudeSquared;
            return ret;
        }

        /// <summary>
        /// Sets this bullet to impact terrain at the specified location.
        /// </summary>
        public override void SetTerrainImpact(Vector impactLoc, Vector terrainLoc)
        {
            Direction rel;
            if (this.Rules.BulletRelativeEffectOrientation)
                rel = this.Direction;
            else
                rel = terrainLoc.DirectionTo(impactLoc);

            this.game.Effects.CreateBulletImpact(
                this.Type,
                impactLoc,
                rel,
                ImpactZone.Front,
                (int)(this.Rules.Damage * this.PowerupFactor),
                this.PowerupFactor
            );
            base.SetTerrainImpact(impactLoc, terrainLoc);
            this.minDrawRangeSquared = (this.Location - impactLoc).MagnitudeSquared;
        }


        /// <summary>
        /// Adds the bullet to the spriteManager for drawing.
        /// </summary>
        public void AddSprites()
        {
            Vector loc = this.interpolatedLoc.Interpolate(this.game.App.Clock.Time);
            Direction dir = this.interpolatedDir.Interpolate(this.game.App.Clock.Time);

            // Compares squared distances to the end of the interpolation so the bullet vanishes
            // once it reaches the impact point rather than drawing past it.
            if (this.interpolatedLoc.EndValue.DistanceSquaredTo(loc) >= this.minDrawRangeSquared)
			{
				BulletRenderer.AddSprites(
					this.game.App,
					this.game.SpriteRenderer,
					this.Rules,
					loc,
					dir,
					this.Color,
					this.PowerupFactor,
					this.game.App.Clock.Time - this.creationTime
				);
            }
        }


    //##################################################################################################################
    //  PUBLIC PROPERTIES
    //##################################################################################################################
        /// <summary>
        /// Gets the interpolated location.
        /// </summary>
        public Vector InterpolatedLocation
        {
            get { return this.interpolatedLoc.Interpolate(this.game.App.Clock.Time); }
        }
    }
}
