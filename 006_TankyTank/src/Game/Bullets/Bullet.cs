using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry.Dim2;
using TankyTank.Game.Tanks;
using TankyTank.Game.Doodads;
using System.Drawing;

namespace TankyTank.Game.Bullets
{
    /// <summary>
    /// A bullet in the game.
    /// </summary>
    class Bullet : IBullet
    {
        /// <summary>
        /// The game in which this bullet exists.
        /// </summary>
        Game game;

        /// <summary>
        /// Gets the properties of this bullet.
        /// </summary>
        public BulletType Type { get; private set; }
        /// <summary>
        /// Looked up in the game rules on every access, so a change to the rules reaches bullets
        /// already in flight; Type must index a valid tank type and turret.
        /// </summary>
        public BulletRules Rules
        {
            get { return game.Rules.Tanks[Type.TankType].Turrets[Type.Turret].Bullet; }
        }
        
        /// <summary>
        /// Gets the unique ID of this bullet.
        /// </summary>
        public BulletID UniqueID { get; private set; }
        /// <summary>
        /// Gets the networking ID of the player that fired this bullet.
        /// </summary>
        public int Owner { get; private set; }
        /// <summary>
        /// Gets the location of this bullet.
        /// </summary>
        public Vector Location { get { return localLocation; } }
        /// <summary>
        /// Gets the distance which this bullet has travelled.
        /// </summary>
        public double DistanceTravelled { get; private set; }
        /// <summary>
        /// Gets the direction this bullet is heading.
        /// </summary>
        public Direction Direction { get { return localDirection; } }
        /// <summary>
        /// Gets the color of the tank that fired this bullet.
        /// </summary>
        public Color Color { get; private set; }
        /// <summary>
        /// Gets the networking ID of the player/AI that fired this bullet.
        /// </summary>
        public int Player { get; private set; }
        /// <summary>
        /// Gets the team that owns this bullet.
        /// </summary>
        public int Team { get; private set; }
        /// <summary>
        /// Gets the powerup factor of this bullet.
        /// </summary>
        public double PowerupFactor { get; private set; }

        /// <summary>
        /// The location of this bullet from the owner's perspective (OWNER-SIDE ONLY).
        /// </summary>
        Vector ownerLocation;
        /// <summary>
        /// The location of this bullet from the client's perspective (LOCAL-SIDE ONLY).
        /// </summary>
        Vector localLocation;
        /// <summary>
        /// The direction from the owner's perspective (OWNER-SIDE ONLY).
        /// </summary>
        Direction ownerDirection;
        /// <summary>
        /// The direction from the client's perspective.
        /// </summary>
        Direction localDirection;
        /// <summary>
        /// The input to this bullet.
        /// </summary>
        BulletInput input;
        /// <summary>
        /// True if the input of this bullet has been modified.
        /// </summary>
        bool isInputDirty;

        /// <summary>
        /// The actual range of this bullet during a particular game (depending on the range variation).
        /// </summary>
        readonly double actualRange;
        /// <summary>
        /// A list of tanks that this bullet has already impacted.
        /// </summary>
        List<int> impactedTanks = new List<int>();
        /// <summary>
        /// A list of bullets that this bullet has already impacted.
        /// </summary>
        List<BulletID> impactedBullets = new List<BulletID>();
        /// <summary>
        /// The frame number that this bullet was spawned on.
        /// </summary>
        readonly int spawnFrame;
        /// <summary>
        /// Time offset value to implement sidewinding.
        /// </summary>
        readonly int sidewindingOffset;

        /// <summary>
        /// True if this bullet doesn't exist anymore.
        /// </summary>
        bool dead;

        /// <summary>
        /// Constructs a new bullet.
        /// </summary>
        /// <param name="game">The game in which the bullet exists.</param>
        /// <param name="init">The initialization data of the bullet.</param>
        public Bullet(Game game, BulletInit init)
        {
            this.game = game;
            this.Type = init.Type;
            this.UniqueID = init.BulletID;
            this.Owner = init.Owner;
            this.Color = init.Color;
            this.Player = init.Player;
            this.Team = init.Team;
            this.ownerLocation = init.OwnerLocation;
            this.localLocation = init.LocalLocation;
            this.ownerDirection = init.OwnerDirection;
            this.localDirection = init.LocalDirection;
            this.DistanceTravelled = init.DistanceTravelled;
            this.input = init.Input;
            this.actualRange = init.ActualRange;
            // The offset lets a bullet rebuilt from init data on another machine keep the age it
            // had on the sender, so sidewinding stays in phase.
            this.spawnFrame = game.Frame - init.SpawnFrameOffset;
            this.sidewindingOffset = init.SidewindingOffset;
            this.PowerupFactor = init.PowerupFactor;
        }

        /// <summary>
        /// Updates this bullet's internal information according to networking/seek rules.
        /// </summary>
        public virtual void UpdateInput()
        {
            // Only the owning machine decides steering; other players receive the result through
            // position updates.
            if (Owner == game.Owner) // If this is our bullet
            {
                // Default decision is to fly straight forward; it is replaced only when a turn is
                // needed.
                BulletInput input = new BulletInput(true, false, false, false);

                Vector? seekLoc = null;

                // Check if it should follow another bullet
                if (Rules.Follower)
                {
                    Circle seekRange = new Circle(Location, Rules.FollowSeekRange);
                    IEnumerable<Bullet> intersects = game.Bullets.FindIntersectsWith(seekRange, UniqueID);

                    Bullet targetBullet = null;
                    double targetDist = Double.MaxValue;

                    foreach (Bullet bullet in intersects)
                    {
                        if (bullet.Rules.Leader)
                        {
                            Direction relDir = Location.DirectionTo(bullet.Location);
                            
                            // The cone is a full width, so half of it is compared against the
                            // angle off the current heading.
                            if (Direction.AngularDistanceTo(relDir) <= Rules.FollowSeekCone / 2)
                            {
                                // Squared distance is enough for picking the nearest and avoids a
                                // square root.
                                double dist = Location.DistanceSquaredTo(bullet.Location);
                                if (dist < targetDist)
                                {
                                    targetBullet = bullet;
                                    targetDist = dist;
                                }
                            }
                        }
                    }

                    if (targetBullet != null)
                        seekLoc = targetBullet.Location;
                }

                // Check if it should seek a buddy or enemy
                if (seekLoc == null)
                {
                    switch (Rules.SeekMode)
                    {
                        case BulletSeekMode.None:
                            break;
                        
                        case BulletSeekMode.Guided:
                            // The firing tank may have been destroyed; without it a guided bullet
                            // just flies straight.
                            if (game.Tanks.Exists(UniqueID.Tank))
                            {
                                seekLoc = game.Tanks[UniqueID.Tank].AimLoc;
                            }
                            break;

                        case BulletSeekMode.HeatSeeking:
                            Circle heatSeekRange = new Circle(Location, Rules.HeatSeekRange);
                            // The firing tank is excluded so a heat seeker never targets its own
                            // shooter.
                            IEnumerable<Tank> heatTanks = game.Tanks.FindIntersectsWith(heatSeekRange, UniqueID.Tank);

                            Tank heatTargetTank = null;
                            double heatTargetDist = Double.MaxValue;

                            foreach (Tank heatTank in heatTanks)
                            {
                                Direction relDir = Location.DirectionTo(heatTank.Location);

                                if (Direction.AngularDistanceTo(relDir) <= Rules.HeatSeekCone / 2)
                                {
                                    // Team 0 counts as having no team, so such tanks are always
                                    // treated as enemies, never as friends.
                                    if (heatTank.Team == 0 || heatTank.Team != Team || Rules.HeatSeekFriendlies)
                                    {
                                        // A tank passes only if it is a teammate, or if the rules
                                        // allow chasing enemies at all.
                                        if (heatTank.Team != 0 && heatTank.Team == Team || Rules.HeatSeekEnemies)
                                        {
                                            if (heatTank.Invisibility != TankInvisibility.Full || Rules.HeatSeekInvisible)
                                            {
                                                double dist = Location.DistanceSquaredTo(heatTank.Location);
                                                if (dist < heatTargetDist)
                                                {
                                                    heatTargetTank = heatTank;
                                                    heatTargetDist = dist;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (heatTargetTank != null)
                                seekLoc = heatTargetTank.Location;
                            break;

                        default:
                            throw new NotImplementedException("Unkown bullet seek mode '" + Rules.SeekMode + "'.");
                    }
                }

                // Determine if and how we should turn toward the target
                if (seekLoc != null)
                {
                    Direction dirToTarget = Location.DirectionTo((Vector)seekLoc);

                    // Inside the satisfied cone no turn is made, which keeps the bullet from
                    // wobbling left and right across the target.
                    if (Direction.AngularDistanceTo(dirToTarget) > Rules.SeekConeSatisfied / 2)
                    {
                        if (Direction.AngularSignTo(dirToTarget) < 0)
                        {
                            // A negative angular sign means the target lies to the right, so the
                            // right rotate flag is set.
                            input = new BulletInput(true, false, false, true);
                        }
                        else if (Direction.AngularSignTo(dirToTarget) > 0)
                        {
                            input = new BulletInput(true, false, true, false);
                        }
                    }
                }

                // Update the bullet input with the decision
                SetNewInput(input);
            }
        }

		/// <summary>
		/// Updates this bullet's state.
		/// </summary>
        public virtual void Update() 
        {
            if (!dead)
            {
                // The owner's old location is kept so collision checks use the authoritative path
                // for this frame.
                Vector lastLocation = ownerLocation;

                #region Apply Input

                // Both views turn by the same amount so the local copy stays in step with the
                // owner's between corrections.
                if (input.RotateLeft)
                {
                    ownerDirection += Rules.RotVelocity;
                    localDirection += Rules.RotVelocity;
                }
                if (input.RotateRight)
                {
                    ownerDirection -= Rules.RotVelocity;
                    localDirection -= Rules.RotVelocity;
                }

                #endregion

                #region Sidewinding

                if (Rules.SidewinderRotVelocity != 0)
                {
                    // Sine of the bullet's age: a full swing takes SidewinderInterval
                    // milliseconds. For example, at 60 updates per second and an interval of 500,
                    // the period is 30 frames.
                    double sidewindRot = Math.Sin(((game.Frame - spawnFrame + sidewindingOffset) * Math.PI * 2 / game.Rules.General.UpdatesPerSecond) / (Rules.SidewinderInterval / 1000)) * Rules.SidewinderRotVelocity;
                    ownerDirection += sidewindRot;
                    localDirection += sidewindRot;
                }

                #endregion

                #region Movement

                // Forward takes priority; backward is ignored when both flags are set. Range
                // counts distance either way.
                if (input.MoveForeward)
                {
                    ownerLocation += Vector.FromAngle(ownerDirection) * Rules.Velocity;
                    localLocation += Vector.FromAngle(Direction) * Rules.Velocity;
                    DistanceTravelled += Rules.Velocity;
                }
                else if (input.MoveBackward)
                {
                    ownerLocation -= Vector.FromAngle(ownerDirection) * Rules.Velocity;
                    localLocation -= Vector.FromAngle(Direction) * Rules.Velocity;
                    DistanceTravelled += Rules.Velocity;
                }

                #endregion

                #region Predictive Error Correcting

                // Local location and direction drift back toward the owner's values by a fixed
                // fraction each frame, smoothing network corrections instead of snapping.
                double distApart = Location.DistanceTo(ownerLocation);
                double dirDif = Direction.AngularDistanceTo(ownerDirection);
                // Example: 10 units apart with a fraction of 0.2 moves the local location 2 units;
                // below the close-enough distance nothing moves.
                if (distApart > game.Rules.Network.Bullets.CloseEnoughDistance)
                {
                    localLocation = Location.TranslateToward(ownerLocation, distApart * game.Rules.Network.Bullets.PositionInterpolateFraction);
                }
                if (dirDif > game.Rules.Network.Bullets.CloseEnoughAngle)
                {
                    localDirection = Direction.RotateToward(ownerDirection, dirDif * game.Rules.Network.Bullets.PositionInterpolateFraction);
                }

                #endregion

                #region Collisions

                // Collisions follow the owner's path; tanks and bullets are checked only on the
                // owner's machine, so each hit is reported once.
                checkCollisions(lastLocation, ownerLocation, Owner == game.Owner && !dead);

                #endregion

                #region Range

                // Skipped if a collision already killed the bullet this frame.
                if (!dead && DistanceTravelled > actualRange)
                {
                    if (Rules.Crashing)
                    {
                        // Pulls the crash point back by the overshoot so a crashing bullet lands
                        // exactly at its range.
                        Vector crashLoc = Location - Vector.FromAngle(Direction) * (DistanceTravelled - actualRange);
                        ownerLocation -= Vector.FromAngle(ownerDirection) * (DistanceTravelled - actualRange);
                        SetTerrainImpact(crashLoc, crashLoc);
                    }
                    else
                    {
                        dead = true;
                    }
                }

                #endregion

                #region Position Update Change Sending

                // If the bullet belongs to us and its position has been modified, remember to send an update.
                if (Owner == game.Owner && isInputDirty && !dead)
                {
                    BulletPosUpdate bpup = new BulletPosUpdate(UniqueID, ownerLocation, Location, ownerDirection, Direction, DistanceTravelled, input);
                    game.SendBulletPositionUpdate(bpup);
                    isInputDirty = false;
                }

                #endregion
            }
            else
            {
                // Removal happens one update after death, so the dead bullet is still present for
                // the rest of that frame.
                game.Bullets.Remove(UniqueID);
            }
        }

        /// <summary>
        /// A received position update.
        /// </summary>
        public void HandlePosUpdate(BulletPosUpdate up)
        {
            // Replaces both the owner and local views wholesale; smoothing resumes from these
            // values next frame.
            ownerLocation = up.OwnerLocation;
            localLocation = up.LocalLocation;
            ownerDirection = up.OwnerDirection;
            localDirection = up.LocalDirection;
            DistanceTravelled = up.DistanceTravelled;
            // Goes through SetNewInput, so a received change marks the input dirty too; only the
            // owner ever sends updates.
            SetNewInput(up.Input);
        }

        /// <summary>
        /// Sets the input of this bullet: this will set the dirty flag.
        /// </summary>
        public void SetNewInput(BulletInput input)
        {
            // Unchanged input is not stored and does not mark the bullet dirty.
            if (this.input.DiffsWith(input))
            {
                isInputDirty = true;
                this.input = input;
            }
        }

		/// <summary>
		/// Callback virtual function that allows for customization of how the bullet behaves after an impact with a tank.
		/// </summary>
		/// <returns>True if the bullet should die; otherwise False.</returns>
		public virtual bool SetTankImpact(Vector impactLoc, Vector tankLoc, ImpactZone impact, int damage)
        {
            // Penetrating bullets survive tank hits; the impacted tank list keeps them from
            // hitting the same tank twice.
            if (!Rules.Penetrating)
            {
                dead = true;
            }
            return dead;
		}

		/// <summary>
		/// Callback virtual function that allows for customization of how the bullet behaves after an impact with a bullet.
		/// </summary>
		/// <param name="impactLoc">The point of impact.</param>
		/// <param name="source">True if this bullet was the source of the collision; otherwise false</param>
		/// <returns>True if the bullet should die; otherwise False.</returns>
		public virtual bool SetBulletImpact(Vector impactLoc, bool source)
        {
            // The bullet that was struck always dies; a penetrating bullet survives only when it
            // did the striking.
            if (!Rules.Penetrating || !source)
            {
                dead = true;
            }
            return dead;
		}

        /// <summary>
        /// Callback virtual function that allows for customization of how the bullet behaves after an impact with a tall terrain tile or doodad.
        /// </summary>
        public virtual void SetTerrainImpact(Vector impactLoc, Vector terrainLoc)
        {
            dead = true;
        }

		/// <summary>
		/// Produces an initialization package for this bullet.
		/// </summary>
		public BulletInit GetInitData()
		{
			// Both location slots carry the owner location, so a receiver starts with no local
			// offset; the frame offset passes on the bullet's current age.
			return new BulletInit(UniqueID, Type, Owner, Color, Player, Team, ownerLocation, ownerLocation, ownerDirection, Direction, DistanceTravelled, input, actualRange, game.Frame - spawnFrame, sidewindingOffset, PowerupFactor);
		}

        /// <summary>
        /// Checks for collisions with nearby tanks and terrain and asks collided objects to resolve the collisions.
        /// </summary>
        private bool checkCollisions(Vector oldLoc, Vector newLoc, bool checkTanksAndBullets)
        {
            Segment movementSeg = new Segment(oldLoc, newLoc);

            // Check for tall terrain first
            object impacted = null;
            Point impactedTile = new Point();
            Vector impactPoint = Vector.Zero;
            double impactDist = Double.MaxValue;

            // Tall tiles are always checked, even for high bullets and on non-owner machines.
            foreach (Point tile in game.Map.FindTall(movementSeg))
            {
                Rect tileRect = game.Map.GetTileRect(tile.X, tile.Y);

                // A bullet starting inside a tall tile hits at its start point with distance zero,
                // which no later candidate can beat.
                if (tileRect.Contains(oldLoc))
                {
                    impacted = tile;
                    impactedTile = tile;
                    impactPoint = oldLoc;
                    impactDist = 0;
                }
                else
                {
                    foreach (Segment tileSeg in new Segment[] { tileRect.TopSegment, tileRect.LeftSegment, tileRect.RightSegment, tileRect.BottomSegment })
                    {
                        Vector? impactOp = ((Segment)movementSeg).FindIntersection(tileSeg);
                        if (impactOp != null)
                        {
                            // All candidates compare by squared distance from the start, so the
                            // nearest obstacle of any kind wins.
                            double dist = oldLoc.DistanceSquaredTo((Vector)impactOp);
                            if (dist < impactDist)
                            {
                                impacted = tile;
                                impactedTile = tile;
                                impactPoint = (Vector)impactOp;
                                impactDist = dist;
                            }
                        }
                    }
                }
            }

            // Check for tanks and bullets and doodads
            Tank impactedTank = null;
            if (checkTanksAndBullets && !Rules.High)
            {
                // Check for self collisions..
                IEnumerable<Tank> tanks;
                // Early in flight the firing tank is excluded so the bullet does not hit its own
                // shooter at the muzzle.
                if (DistanceTravelled < Rules.SelfCollisionDistance)
                {
                    tanks = game.Tanks.FindIntersectsWith(movementSeg, UniqueID.Tank);
                }
                else
                {
                    tanks = game.Tanks.FindIntersectsWith(movementSeg);
                }

                // Find nearest collision..
                foreach (Tank tank in tanks)
                {
                    Segment? tankSeg = tank.Position.FindIntersection(movementSeg);
                    if (tankSeg != null)
                    {
                        // The entry point is the end of the overlap closest to the bullet's start.
                        Vector impactOp = oldLoc.FindClosest(new Vector[] { ((Segment)tankSeg).Point1, ((Segment)tankSeg).Point2 });
                        double dist = oldLoc.DistanceSquaredTo(impactOp);
                        if (dist < impactDist)
                        {
                            impacted = tank;
                            impactedTank = tank;
                            impactPoint = impactOp;
                            impactDist = dist;
                        }
                    }
                }
            }

            // Check for doodad collisions...
            Doodad impactedDoodad = null;
            if (!Rules.High)
            {
                foreach (Doodad d in game.Doodads.FindIntersectsWith(movementSeg))
                {
                    if (d.Rules.Tall)
                    {
                        Segment doodadSeg = ((Segment)d.Position.FindIntersection(movementSeg)); // At this point, we're SURE that it intersects.
                        Vector impactOp = oldLoc.FindClosest(new Vector[] { doodadSeg.Point1, doodadSeg.Point2 });
                        double dist = oldLoc.DistanceSquaredTo(impactOp);
                        if (dist < impactDist)
                        {
                            impacted = d;
                            impactedDoodad = d;
                            impactPoint = impactOp;
                            impactDist = dist;
                        }
                    }
                }
            }

            // Check for bullets..
            Bullet impactedBullet = null;
            // Only intercepting bullets check other bullets, and only those marked interceptable
            // can be hit.
            if (checkTanksAndBullets && Rules.Intercepting)
            {
                // Find nearest collision..
                foreach (Bullet bullet in game.Bullets.FindIntersectsWith(movementSeg, UniqueID))
                {
                    if (bullet.Rules.Interceptable)
                    {
                        var circ = new Circle(bullet.Location, bullet.Rules.Radius);
                        var bulletSeg = circ.FindIntersection(movementSeg);
                        if (bulletSeg != null)
                        {
                            Vector impactOp = oldLoc.FindClosest(new Vector[] { ((Segment)bulletSeg).Point1, ((Segment)bulletSeg).Point2 });
                            double dist = oldLoc.DistanceSquaredTo(impactOp);
                            if (dist < impactDist)
                            {
                                impacted = bullet;
                                impactedBullet = bullet;
                                impactPoint = impactOp;
                                impactDist = dist;
                            }
                        }
                    }
                }
            }

            // Resolve the collision
            if (impacted == null)
            {
                return false;
            }
            if (impacted is Point) // Collided with a tall tile.
            {
                SetTerrainImpact(impactPoint, game.Map.GetTileRect(impactedTile.X, impactedTile.Y).Center);
                return true;
            }
            if (impacted is Tank) // Collided with a tank.
            {
                // A tank already hit is not damaged again; returning false lets a penetrating
                // bullet keep flying.
                if (!impactedTanks.Contains(impactedTank.UniqueID))
                {
                    impactedTanks.Add(impactedTank.UniqueID);
                    // Damage depends on which side of the tank was struck, relative to its facing.
                    int damage = game.CalcTankDamage(impactedTank, Rules, impactedTank.GetRelativeDirection(impactedTank.Location.DirectionTo(impactPoint)), PowerupFactor, impactedTank.ArmorFactor);
                    SetTankImpact(impactPoint, impactedTank.Location, impactedTank.GetAbsoluteImpactZone(impactedTank.Location.DirectionTo(impactPoint)), damage);
                    handleTankImpact(impactedTank.UniqueID, impactedTank.GetRelativeDirection(impactedTank.Location.DirectionTo(impactPoint)));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (impacted is Doodad) // Collided with a doodad.
            {
                SetTerrainImpact(impactPoint, impactedDoodad.Location);
                return true;
            }
            if (impacted is Bullet) // Collided with a bullet.
            {
                if (!impactedBullets.Contains(impactedBullet.UniqueID))
                {
                    impactedBullets.Add(impactedBullet.UniqueID);
                    // Both bullets are resolved here; the victim is passed false as source, so it
                    // always dies.
                    SetBulletImpact(impactedBullet.Location, true);
                    impactedBullet.SetBulletImpact(impactedBullet.Location, false);
                    handleBulletImpact(impactedBullet.UniqueID);
                }
                // Returns false even after a hit, since a penetrating interceptor may keep moving.
                return false;
            }
            else
            {
                throw new InvalidOperationException("Collided with unknown object.");
            }
        }

        /// <summary>
        /// Notifies the other players of the hit; subclasses may override to change the message.
        /// </summary>
        protected virtual void handleTankImpact(int victimID, Direction relativeVictimLoc)
        {
            game.SendTankImpactUpdate(new TankImpactUpdate(Type, UniqueID, victimID, Owner, Team, relativeVictimLoc, PowerupFactor));
        }

        protected virtual void handleBulletImpact(BulletID victimID)
        {
            game.SendBulletImpactUpdate(new BulletImpactUpdate(Type, UniqueID, victimID, Owner, Team, PowerupFactor));
        }
    }
}
