/*
 * Simulates one networked tank: each Update fires queued shots that are due, turns the current
 * input into motion with terrain, power-up and goo modifiers, and resolves collisions with the map
 * bounds, other tanks, fixed doodads and blocked tiles. It also sends position and aim updates
 * when this client owns the tank. Two copies of the motion state are kept: the owner fields follow
 * the authoritative input, while the local fields are what callers read and, for tanks owned
 * elsewhere, are simulated on their own and pulled toward the owner state each frame. SetNewInput
 * spends ammo and queues delayed shots, which handleQueuedBullets later turns into bullets and
 * recoil. Timed power-ups store an end frame and a factor, and their properties fall back to 1.0
 * once game.Frame reaches that end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Halfling.Game.Maps;
using Halfling.Game.Maps.Terrain;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Random;
using TankyTank.AI;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;

namespace TankyTank.Game.Tanks
{
    internal class Tank : ITank
    {
        private readonly Game                 game;
        /// <summary>
        /// Authoritative position, driven by the input stream and by position updates from the
        /// owning client; bullets take their owner-side spawn point from it.
        /// </summary>
        private          Vector               ownerLoc;
        private          Vector               ownerVelocity;
        private          Direction            ownerChassisRot;
        private          double               ownerRotVelocity;
        /// <summary>
        /// Displayed position returned by Location and Position; it equals the owner state for an
        /// owned tank and is smoothed toward it for a remote one.
        /// </summary>
        private          Vector               localLoc;
        private          Vector               localVelocity;
        private          Direction            localChassisRot;
        private          double               localRotVelocity;
        /// <summary>
        /// Set by SetNewAimLoc when the aim changes, and cleared only once a turret update has
        /// actually been sent in Update.
        /// </summary>
        private          bool                 isTurretDirty;
        private          TankInput            input;
        /// <summary>
        /// Set when SetNewInput accepts a changed input, so the next Update sends a position
        /// update; Update clears it every frame either way.
        /// </summary>
        private          bool                 isInputDirty;
        private          int                  nextBulletID;
        /// <summary>
        /// Per-turret logical frame of the last trigger, indexed like Rules.Turrets; read by
        /// CanFire, LastFireFrame and through it Invisibility.
        /// </summary>
        private          int[]                lastFireFrames;
        /// <summary>
        /// Shots waiting for their fire delay or burst interval; SetNewInput fills it, and
        /// handleQueuedBullets counts entries down and removes them.
        /// </summary>
        private          List<QueuedBullet>   queuedBullets = new List<QueuedBullet>();
        /// <summary>
        /// True only during an Update in which a queued bullet was spawned; it forces an immediate
        /// turret update.
        /// </summary>
        private          bool                 firedBullet;
        /// <summary>
        /// This and the other ...Until fields are absolute frames compared against game.Frame;
        /// Int32.MaxValue marks a power-up with no end.
        /// </summary>
        private          int                  invisibleUntil;
        private          double               speedyFactor;
        private          int                  speedyUntil;
        private          int                  powerfulUntil;
        private          double               powerfulFactor;
        /// <summary>
        /// Cached square root of powerfulFactor, used to scale bullet offset; it is recomputed
        /// every time powerfulFactor is assigned.
        /// </summary>
        private          double               sqrtPowerfulFactor;
        private          int                  armoredUntil;
        private          double               armorFactor;
        /// <summary>
        /// Slows acceleration by the factor (1 - gooLevel); Damage raises it up to MaxGooLevel and
        /// Update lowers it by a fixed rate each frame, never below zero.
        /// </summary>
        private          double               gooLevel;
        protected readonly CurranRand tankRand;
        /// <summary>
        /// Both owner and local state start from the same TankInit position, so a new tank shows no
        /// correction on its first frame.
        /// </summary>
        public Tank( Game game, TankInit init )
        {
            this.game       = game;
            Type            = init.Type;
            UniqueID        = init.TankID;
            Owner           = init.Owner;
            Color           = init.Color;
            Player          = init.Player;
            Team            = init.Team;
            Health          = init.Health;
            Ammo            = init.Ammo;
            ownerLoc        = init.Position.Location;
            ownerVelocity   = init.Position.Velocity;
            ownerChassisRot = init.Position.ChassisRot;
            ownerRotVelocity = init.Position.RotVelocity;
            localLoc         = init.Position.Location;
            localVelocity    = init.Position.Velocity;
            localChassisRot  = init.Position.ChassisRot;
            localRotVelocity = init.Position.RotVelocity;
            AimLoc           = init.Position.AimLoc;
            input            = init.Input;
            nextBulletID     = init.NextBulletID;
            SpawnFrame       = game.Frame;
            invisibleUntil   = init.InvisibleUntil;
            speedyFactor     = init.SpeedyFactor;
            speedyUntil      = init.SpeedyUntil;
            powerfulFactor     = init.PowerfulFactor;
            sqrtPowerfulFactor = Math.Sqrt( init.PowerfulFactor );
            powerfulUntil      = init.PowerfulUntil;
            armorFactor      = init.ArmorFactor;
            armoredUntil     = init.ArmoredUntil;
            gooLevel         = init.GooLevel;
            tankRand         = init.TankRand;
            lastFireFrames   = new int[Rules.Turrets.Length];
            for( int c = 0; c < lastFireFrames.Length; c++ )
            {
                // CanFire passes this value through Math.Abs, and Math.Abs(Int32.MinValue) throws
                // OverflowException, so the "never fired" sentinel sits one above the minimum.
                lastFireFrames[c] = Int32.MinValue + 1;
            }
        }
        /// <summary>
        /// Runs once per game frame; queued shots go first so their recoil velocity is part of this
        /// frame's movement.
        /// </summary>
        public virtual void Update()
        {
            handleQueuedBullets();
            // Control
            Vector ownerNewLoc = ownerLoc;
            Direction ownerNewChassisRot = ownerChassisRot;
            // Input is integrated on a copy of the location so that moveTo can compare the old and
            // new points and clip the step.
            decipherInput( ref ownerNewLoc, ref ownerVelocity, ref ownerNewChassisRot, ref ownerRotVelocity );
            Vector prevOwnerLoc = ownerLoc;
            // Tank-versus-tank collision is checked on the owner path only when this client owns
            // the tank; remote owner state is trusted as received.
            bool   madeTankCol    = moveTo( ref ownerLoc, ownerNewLoc, game.Owner == Owner );
            ownerChassisRot = ownerNewChassisRot;
            // Velocity is recomputed from the distance actually moved after collision clipping, so
            // blocked motion does not keep building speed.
            ownerVelocity = (ownerLoc - prevOwnerLoc);
            if( Owner == game.Owner && (isInputDirty || madeTankCol) )
            {
                // The message is built from the local fields, which for an owned tank still hold
                // last frame's copy of the owner state because that copy happens further down. A
                // tank collision also triggers a send, so peers learn of the push even when input
                // is unchanged.
                TankPosUpdate tankPosUpdate = new TankPosUpdate( UniqueID, new TankPos( localLoc, localVelocity, localChassisRot, localRotVelocity, AimLoc ), input );
                game.SendTankPositionUpdate( tankPosUpdate );
            }
            isInputDirty = false;
            // Fire counts are consumed once: they were acted on in SetNewInput and carried by the
            // update just sent, so later frames must not see them again.
            input.ClearFireCounts();
            if( Owner != game.Owner )
            {
                Vector localNewLoc = localLoc;
                Direction localNewChassisRot = localChassisRot;
                // A remote tank is predicted locally by running its last known input through the
                // same physics with collisions on; the result is then blended toward the owner
                // state below.
                decipherInput( ref localNewLoc, ref localVelocity, ref localNewChassisRot, ref localRotVelocity );
                Vector prevLocalLoc = localLoc;
                moveTo( ref localLoc, localNewLoc, true );
                this.localChassisRot = localNewChassisRot;
                localVelocity = (localLoc - prevLocalLoc);
                // Correct local position
                double dist = localLoc.DistanceTo( ownerLoc );
                double velDist = localVelocity.DistanceTo( ownerVelocity );
                double angularDist = localChassisRot.AngularDistanceTo( ownerChassisRot );
                double rotVelDist = Math.Abs(localRotVelocity - ownerRotVelocity);
                if( dist > game.Rules.Network.Tanks.CloseEnoughDistance )
                {
                    localLoc = localLoc.TranslateToward( ownerLoc, dist * game.Rules.Network.Tanks.PositionInterpolateFraction );
                }
                if( velDist > game.Rules.Network.Tanks.CloseEnoughVelocity )
                {
                    localVelocity = localVelocity.TranslateToward( ownerVelocity, velDist * game.Rules.Network.Tanks.VelocityInterpolateFraction );
                }
                if( angularDist > game.Rules.Network.Tanks.CloseEnoughAngle )
                {
                    // Chassis angle uses the position fraction, not the velocity fraction.
                    localChassisRot = localChassisRot.RotateToward( ownerChassisRot, angularDist * game.Rules.Network.Tanks.PositionInterpolateFraction );
                }
                if( rotVelDist > game.Rules.Network.Tanks.CloseEnoughVelocity )
                {
                    // Moves the local rotation rate toward the owner's by a fraction of the
                    // difference; with local 0.5, owner 0.1 and fraction 0.25 it becomes 0.5 - 0.4
                    // * 0.25 = 0.4.
                    localRotVelocity -= Math.Sign( localRotVelocity - ownerRotVelocity ) * rotVelDist * game.Rules.Network.Tanks.VelocityInterpolateFraction;
                }
                Point xy = game.Map.GetXYUnder( localLoc );
                // If smoothing has pushed the tank onto a blocked tile, the local state snaps
                // fully to the owner state instead of showing the tank inside terrain.
                if( !game.Map.IsMoveable( xy.X, xy.Y ) )
                {
                    localLoc        = ownerLoc;
                    localVelocity   = ownerVelocity;
                    localChassisRot = ownerChassisRot;
                    localRotVelocity = ownerRotVelocity;
                }
            }
            else
            {
                localLoc        = ownerLoc;
                localVelocity   = ownerVelocity;
                localChassisRot = ownerChassisRot;
                localRotVelocity = ownerRotVelocity;
            }
            // Turret changes
            if( Owner == game.Owner && isTurretDirty )
            {
                // Aim changes are batched to the game's turret update cadence, except on a frame
                // that spawned a bullet, when they are sent right away with an interval of 1.
                if( game.CanUpdateTurrets || firedBullet )
                {
                    int interpolateInterval = firedBullet ? 1 : game.Rules.Network.TurretUpdateInterval;
                    TankTurretUpdate update = new TankTurretUpdate( UniqueID, AimLoc, interpolateInterval );
                    game.SendTankTurretUpdate( update );
                    isTurretDirty = false;
                }
            }
            // Goo wears off linearly; for example, 0.3 goo at a restore rate of 0.01 clears in 30
            // frames.
            gooLevel -= game.Rules.General.GooLevelRestoreRate;
            if( gooLevel < 0.0 )
            {
                gooLevel = 0.0;
            }
        }

        /// <summary>
        /// Overwrites only the authoritative state; the local state catches up through the
        /// smoothing in Update, or by direct copy for an owned tank.
        /// </summary>
        public virtual void SetNewPosition( TankPos pos )
        {
            this.ownerLoc        = pos.Location;
            this.ownerVelocity   = pos.Velocity;
            this.ownerChassisRot = pos.ChassisRot;
            this.ownerRotVelocity = pos.RotVelocity;
            this.AimLoc          = pos.AimLoc;
        }
        /// <summary>
        /// An unchanged aim leaves the dirty flag alone, so repeated identical aims send nothing.
        /// </summary>
        public virtual void SetNewAimLoc( Vector AimLoc, int interpolateInterval )
        {
            if( this.AimLoc != AimLoc )
            {
                isTurretDirty = true;
                this.AimLoc = AimLoc;
            }
        }
        /// <summary>
        /// Inputs that do not differ are ignored completely, including their fire counts. Each
        /// counted trigger on a turret is checked against the turret arc, and then queues a burst
        /// of Burst shots that are spaced in time and paid for from Ammo up front.
        /// </summary>
        public void SetNewInput( TankInput input )
        {
            if( this.input.DiffsWith( input ) )
            {
                for( int c = 0; c < Rules.Turrets.Length; c++ )
                {
                    TurretRules turret = Rules.Turrets[c];
                    for( int d = 0; d < input.FireCounts[c]; d++ )
                    {
                        bool inArc;
                        if( turret.LimitToArc )
                        {
                            Vector center   = ownerLoc + turret.TurretOffset.Rotate( ownerChassisRot );
                            Direction dir        = center.DirectionTo( AimLoc );
                            // The aim direction is measured from the owner turret position and
                            // compared against the owner chassis rotation. Shots outside half the
                            // arc on either side of the turret direction are skipped without using
                            // ammo or recording a fire frame.
                            inArc           = dir.AngularDistanceTo( turret.Direction + ownerChassisRot ) <= turret.Arc / 2.0;
                        }
                        else
                        {
                            inArc           = true;
                        }
                        if( inArc )
                        {
                            bool firedSomething = false;
                            // Ammo is spent shot by shot within a burst. With Burst 3, turret.Ammo
                            // 2 and tank Ammo 5, shots 0 and 1 are paid (leaving 1 ammo) and shot
                            // 2 becomes a no-ammo entry that ends the burst. With FireDelay 4 and
                            // BurstInterval 2 the entries mature after 4, 6 and 8 frames.
                            for( int e = 0; e < turret.Burst; e++ )
                            {
                                if( turret.Ammo > Ammo )
                                {
                                    inArc = false;
                                    double timeLeft = turret.FireDelay + turret.BurstInterval * e;
                                    // A no-ammo entry still waits out the normal delay, so
                                    // onNoAmmo fires when the empty shot would have gone off.
                                    queuedBullets.Add( new QueuedBullet( (int)timeLeft, c, true ) );
                                    break;
                                }
                                else
                                {
                                    firedSomething = true;
                                    Ammo -= turret.Ammo;
                                    double timeLeft = turret.FireDelay + turret.BurstInterval * e;
                                    queuedBullets.Add( new QueuedBullet( (int)timeLeft, c, false ) );
                                }
                            }
                            // Recorded for every trigger that passed the arc check, even one that
                            // found no ammo, so the fire interval and partial invisibility still
                            // apply.
                            lastFireFrames[c] = game.Runner.LogicalFrames;
                            if( firedSomething )
                            {
                                // These hooks run once per trigger that spent ammo, not once per
                                // bullet; onBulletBurst covers each spawned bullet.
                                onBulletFired( c );
                                onAmmoChanged();
                            }
                        }
                    }
                }
                isInputDirty = true;
                // Called on the incoming input with the previous one before the swap, so this call
                // sees both the old and new fire counts.
                input.IncrementFireCounts( this.input );
                this.input = input;
            }
        }
        /// <summary>
        /// Reports the current movement flags and aim, so a caller can build a new input that keeps
        /// what is already held.
        /// </summary>
        public void GetDefaultInput( out bool forward, out bool reverse, out bool left, out bool right, out Vector AimLoc )
        {
            forward = input.MoveForeward;
            reverse = input.MoveBackward;
            left = input.RotateLeft;
            right = input.RotateRight;
            AimLoc = this.AimLoc;
        }
        public int GetLastFireFrame( int turret )
        {
            return lastFireFrames[turret];
        }
        /// <summary>
        /// Negative damage heals, with health capped at MaxHealth; health at or below zero kills
        /// the tank. The kick is added to both velocity copies so owner and local motion stay
        /// aligned, and this happens even after Kill has run.
        /// </summary>
        public virtual void Damage( int damage, double goo, int sourcePlayer, int sourceTeam, Vector kick )
        {
            Health -= damage;
            gooLevel += goo;
            if( gooLevel > game.Rules.General.MaxGooLevel )
            {
                gooLevel = game.Rules.General.MaxGooLevel;
            }
            if( Health <= 0 )
            {
                Kill( sourcePlayer, sourceTeam );
            }
            else if( Health > Rules.Combat.MaxHealth )
            {
                Health = Rules.Combat.MaxHealth;
            }
            localVelocity += kick;
            ownerVelocity += kick;
        }
        /// <summary>
        /// Each effect follows the same rule. A positive duration extends the end frame to the
        /// later of the current end and now plus duration, -1 makes it permanent, and any other
        /// value leaves that effect and its factor unchanged. A new factor replaces the old one
        /// rather than stacking; for example, speedyUntil 300 at frame 200 with duration 50 keeps
        /// 300 but takes the new factor.
        /// </summary>
        public virtual void ApplyPowerups( int invisibilityDuration, int speedyDuration, double speedyFactor, int powerfulDuration, double powerfulFactor, int armoredDuration, double armoredFactor )
        {
            if( invisibilityDuration > 0 )
            {
                invisibleUntil = Math.Max( invisibleUntil, game.Frame + invisibilityDuration );
            }
            else if(invisibilityDuration == -1 )
            {
                invisibleUntil = Int32.MaxValue;
            }
            if( speedyDuration > 0 )
            {
                speedyUntil         = Math.Max( speedyUntil, game.Frame + speedyDuration );
                this.speedyFactor = speedyFactor;
            }
            else if(speedyDuration == -1 )
            {
                speedyUntil         = Int32.MaxValue;
                this.speedyFactor = speedyFactor;
            }
            if( powerfulDuration > 0 )
            {
                powerfulUntil         = Math.Max( powerfulUntil, game.Frame + powerfulDuration );
                this.powerfulFactor = powerfulFactor;
                sqrtPowerfulFactor  = Math.Sqrt( this.powerfulFactor );
            }
            else if(powerfulDuration == -1 )
            {
                powerfulUntil         = Int32.MaxValue;
                this.powerfulFactor = powerfulFactor;
                sqrtPowerfulFactor  = Math.Sqrt( this.powerfulFactor );
            }
            if( armoredDuration > 0 )
            {
                armoredUntil     = Math.Max( armoredUntil, game.Frame + armoredDuration );
                this.armorFactor = armoredFactor;
            }
            else if(armoredDuration == -1 )
            {
                armoredUntil     = Int32.MaxValue;
                this.armorFactor = armoredFactor;
            }
        }
        /// <summary>
        /// Uses the same duration rules as ApplyPowerups, with the doodad's collection bonuses as
        /// input. Ammo is capped at MaxAmmo, and onAmmoChanged runs even when the bonus is zero.
        /// </summary>
        public virtual void Collect( int doodadID )
        {
            Doodad doodad = game.Doodads[doodadID];
            Ammo += doodad.Rules.CollectionBonuses.Ammo;
            Ammo = Math.Min( Ammo, Rules.Combat.MaxAmmo );
            onAmmoChanged();
            if( doodad.Rules.CollectionBonuses.InvisibilityDuration > 0 )
            {
                invisibleUntil = Math.Max( invisibleUntil, game.Frame + doodad.Rules.CollectionBonuses.InvisibilityDuration );
            }
            else if(doodad.Rules.CollectionBonuses.InvisibilityDuration == -1 )
            {
                invisibleUntil = Int32.MaxValue;
            }
            if( doodad.Rules.CollectionBonuses.SpeedDuration > 0 )
            {
                speedyUntil         = Math.Max( speedyUntil, game.Frame + doodad.Rules.CollectionBonuses.SpeedDuration );
                speedyFactor = doodad.Rules.CollectionBonuses.SpeedFactor;
            }
            else if(doodad.Rules.CollectionBonuses.SpeedDuration == -1 )
            {
                speedyUntil         = Int32.MaxValue;
                speedyFactor = doodad.Rules.CollectionBonuses.SpeedFactor;
            }
            if( doodad.Rules.CollectionBonuses.PowerDuration > 0 )
            {
                powerfulUntil         = Math.Max( powerfulUntil, game.Frame + doodad.Rules.CollectionBonuses.PowerDuration );
                powerfulFactor = doodad.Rules.CollectionBonuses.PowerFactor;
                sqrtPowerfulFactor  = Math.Sqrt( powerfulFactor );
            }
            else if(doodad.Rules.CollectionBonuses.PowerDuration == -1 )
            {
                powerfulUntil         = Int32.MaxValue;
                powerfulFactor = doodad.Rules.CollectionBonuses.PowerFactor;
                sqrtPowerfulFactor  = Math.Sqrt( powerfulFactor );
            }
            if( doodad.Rules.CollectionBonuses.ArmorDuration > 0 )
            {
                armoredUntil     = Math.Max( armoredUntil, game.Frame + doodad.Rules.CollectionBonuses.ArmorDuration );
                armorFactor = doodad.Rules.CollectionBonuses.ArmorFactor;
            }
            else if(doodad.Rules.CollectionBonuses.ArmorDuration == -1 )
            {
                armoredUntil     = Int32.MaxValue;
                armorFactor = doodad.Rules.CollectionBonuses.ArmorFactor;
            }
            // The game mode is told before the doodad is removed, so it can still read the doodad.
            game.Mode.OnDoodadCollected( this, doodad );
            if( doodad.Rules.RemoveOnCollect )
            {
                game.Doodads.Remove( doodadID );
            }
        }
        /// <summary>
        /// Removes the tank from the game's tank set before telling the mode. The flag passed to
        /// OnTankKilled is true when the source team and player are both 0, or when the source team
        /// is 0 and the game has teams (&amp;&amp; binds tighter than ||).
        /// </summary>
        public virtual void Kill( int sourcePlayer, int sourceTeam)
        {
            Health = 0;
            game.Tanks.Remove(UniqueID);
            game.Mode.OnPlayerKilled( Player, Team, sourcePlayer, sourceTeam, Location );
            game.Mode.OnTankKilled( this, sourceTeam == 0 && sourcePlayer == 0 || sourceTeam == 0 && game.Teams.Count > 0 );
        }
        /// <summary>
        /// Converts a world direction into one relative to the displayed chassis, where 0 is
        /// straight ahead.
        /// </summary>
        public Direction GetRelativeDirection( Direction absoluteDirection )
        {
            return absoluteDirection - localChassisRot;
        }
        public Direction GetAbsoluteDirection( Direction relativeDirection )
        {
            return relativeDirection + localChassisRot;
        }
        /// <summary>
        /// Front is an arc centred on 0 and rear an arc centred on pi, each of half-width Arc/2;
        /// anything else is Side. With FrontArc pi/2, hits within 45 degrees of the nose count as
        /// Front, and Front is tested first where the arcs overlap.
        /// </summary>
        public ImpactZone GetRelativeImpactZone( Direction relativeDirection )
        {
            if( new Direction( 0 ).AngularDistanceTo( relativeDirection ) < Rules.Combat.FrontArc / 2 )
            {
                return ImpactZone.Front;
            }
            if( new Direction( Math.PI ).AngularDistanceTo( relativeDirection ) < Rules.Combat.RearArc / 2 )
            {
                return ImpactZone.Rear;
            }
            return ImpactZone.Side;
        }
        public ImpactZone GetAbsoluteImpactZone( Direction absoluteDirection )
        {
            return GetRelativeImpactZone( GetRelativeDirection( absoluteDirection ) );
        }
        // Info
        public int Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Looked up from the game rules by Type on every access rather than cached.
        /// </summary>
        public TankRules Rules
        {
            get
            {
                return game.Rules.Tanks[Type];
            }
        }
        public int UniqueID
        {
            get;
            private set;
        }
        /// <summary>
        /// Client id that holds authority over this tank; Update compares it to game.Owner to
        /// choose between sending updates and smoothing.
        /// </summary>
        public int Owner
        {
            get;
            private set;
        }
        public Color Color
        {
            get;
            private set;
        }
        public int Player
        {
            get;
            private set;
        }
        public int Team
        {
            get;
            set;
        }
        public Vector Location
        {
            get
            {
                return localLoc;
            }
        }
        public Vector AimLoc
        {
            get;
            private set;
        }
        /// <summary>
        /// Uses the displayed (local) pose; the arc check in SetNewInput uses the owner pose
        /// instead.
        /// </summary>
        public Vector GetTurretLocation( int turret )
        {
            TurretRules rules = Rules.Turrets[turret];
            Vector turretLoc  = localLoc + rules.TurretOffset.Rotate( localChassisRot );
            return turretLoc;
        }
        /// <summary>
        /// Points the turret at AimLoc if that direction lies inside the turret arc; otherwise it
        /// clamps to the arc edge by rotating from the arc centre toward the aim by Arc/2.
        /// </summary>
        public Direction GetTurretRot( int turret )
        {
            TurretRules rules = Rules.Turrets[turret];
            Vector      turretLoc   = GetTurretLocation( turret );
            Direction   turretRot   = turretLoc.DirectionTo( AimLoc );
            if( turretRot.AngularDistanceTo( rules.Direction + localChassisRot ) <= rules.Arc / 2 )
            {
                return turretRot;
            }
            return (localChassisRot + rules.Direction).RotateToward( turretRot, rules.Arc / 2 );
        }
        public Vector Velocity
        {
            get
            {
                return localVelocity;
            }
        }
        public Circle Position
        {
            get
            {
                return new Circle( localLoc, Rules.Radius );
            }
        }
        public Direction ChassisRot
        {
            get
            {
                return localChassisRot;
            }
        }

        public Angle RotVelocity
        {
            get
            {
                return localRotVelocity;
            }
        }

        /// <summary>
        /// Ready once FireInterval logical frames have passed since the last trigger; with a last
        /// frame of 100 and an interval of 10, firing is allowed from frame 110.
        /// </summary>
        public bool CanFire( int turret )
        {
            return game.Runner.LogicalFrames >= Math.Abs(lastFireFrames[turret]) + Rules.Turrets[turret].FireInterval;
        }
        public int Health
        {
            get;
            private set;
        }
        public int Ammo
        {
            get;
            private set;
        }
        public int SpawnFrame
        {
            get;
            private set;
        }
        /// <summary>
        /// Full when invisible and no turret has triggered within PartialInvisibilityDuration
        /// frames, Partial when one has, and None once game.Frame reaches invisibleUntil.
        /// </summary>
        public TankInvisibility Invisibility
        {
            get
            {
                if( game.Frame < invisibleUntil )
                {
                    if( LastFireFrame < game.Frame - game.Rules.General.PartialInvisibilityDuration )
                    {
                        return TankInvisibility.Full;
                    }
                    else
                    {
                        return TankInvisibility.Partial;
                    }
                }
                else
                {
                    return TankInvisibility.None;
                }
            }
        }
        public int InvisibleUntil
        {
            get
            {
                return invisibleUntil;
            }
        }
        /// <summary>
        /// This and the other factor properties return 1.0 after expiry, while the stored factor
        /// remains until the next power-up replaces it.
        /// </summary>
        public double SpeedyFactor
        {
            get
            {
                if( game.Frame >= speedyUntil )
                {
                    return 1.0;
                }
                else
                {
                    return speedyFactor;
                }
            }
        }
        public int SpeedyUntil
        {
            get
            {
                return speedyUntil;
            }
        }
        public double PowerfulFactor
        {
            get
            {
                if( game.Frame >= powerfulUntil )
                {
                    return 1.0;
                }
                else
                {
                    return powerfulFactor;
                }
            }
        }
        public int PowerfulUntil
        {
            get
            {
                return powerfulUntil;
            }
        }
        public double SqrtPowerfulFactor
        {
            get
            {
                if( game.Frame >= powerfulUntil )
                {
                    return 1.0;
                }
                else
                {
                    return sqrtPowerfulFactor;
                }
            }
        }
        public double ArmorFactor
        {
            get
            {
                if( game.Frame >= armoredUntil )
                {
                    return 1.0;
                }
                else
                {
                    return armorFactor;
                }
            }
        }
        public int ArmoredUntil
        {
            get
            {
                return armoredUntil;
            }
        }

        public double GooLevel
        {
            get
            {
                return gooLevel;
            }
        }
        /// <summary>
        /// Latest trigger frame over all turrets; it is the sentinel value if none has fired.
        /// </summary>
        public int LastFireFrame
        {
            get
            {
                int bestLastFireFrame   = Int32.MinValue;
                foreach( int lastFireFrame in lastFireFrames )
                {
                    bestLastFireFrame = Math.Max( bestLastFireFrame, lastFireFrame );
                }
                return bestLastFireFrame;
            }
        }
        IBot ITank.AIBot
        {
            get
            {
                return getAIBot();
            }
        }

        /// <summary>
        /// Captures state so another peer can recreate the tank: owner location and rotation, with
        /// local velocity and rotation speed. Each power-up end is written as Math.Min of the end
        /// frame and the end frame minus game.Frame; for example, 500 at frame 200 gives 300.
        /// </summary>
        public TankInit GetInitData()
        {
            return new TankInit
                (UniqueID, Type, Owner, Color, Player, Team, new TankPos( getOwnerLoc(), Velocity, getOwnerChassisRot(), RotVelocity, AimLoc ), getInput(), Health, Ammo, nextBulletID, Math.Min( invisibleUntil, invisibleUntil - game.Frame ), speedyFactor, Math.Min( speedyUntil, speedyUntil - game.Frame ), powerfulFactor, Math.Min( powerfulUntil, powerfulUntil - game.Frame ), armorFactor, Math.Min( armoredUntil, armoredUntil - game.Frame ), gooLevel, tankRand.Clone() );
        }
        protected virtual IBot getAIBot()
        {
            return null;
        }
        /// <summary>
        /// Entries that are due spawn a bullet, or call onNoAmmo if unpaid, and the rest count down
        /// by one frame. Due entries are collected and removed after the loop because a List cannot
        /// change during foreach enumeration.
        /// </summary>
        protected void handleQueuedBullets()
        {
            firedBullet = false;
            List<QueuedBullet> removeBullets = new List<QueuedBullet>();
            foreach( QueuedBullet queuedBullet in queuedBullets )
            {
                if( queuedBullet.TimeLeft <= 0 )
                {
                    removeBullets.Add( queuedBullet );
                    if( queuedBullet.NoAmmo )
                    {
                        onNoAmmo( queuedBullet.Turret );
                    }
                    else
                    {
                        TurretRules rules             = Rules.Turrets[queuedBullet.Turret];
                        BulletRules bulletRules       = rules.Bullet;
                        Direction   turretRot         = GetTurretRot( queuedBullet.Turret );
                        // The random draw is mapped from [0,1] onto [-1,1] and halved, so a draw
                        // of 0.75 turns the bullet by Spread * 0.25 from the turret direction.
                        Direction   spreadDir         = turretRot + rules.Spread * (tankRand.Double() * 2 - 1) / 2;
                        Vector      bulletTurretOffset = rules.TurretOffset;
                        // The muzzle offset follows the unspread turret direction and is
                        // lengthened by the square root of the power factor; the turret mount
                        // follows each chassis pose separately, giving both an owner and a local
                        // spawn point.
                        Vector      bulletOffset       = rules.BulletOffset * SqrtPowerfulFactor;
                        bulletOffset                   = bulletOffset.Rotate( turretRot );
                        Vector      bulletOwnerLoc     = ownerLoc + bulletTurretOffset.Rotate( ownerChassisRot ) + bulletOffset;
                        Vector      bulletLoc          = localLoc + bulletTurretOffset.Rotate( localChassisRot ) + bulletOffset;
                        // Precisely ranged bullets stop at the aim point, clamped into [MinRange,
                        // Range]: with MinRange 20 and Range 200, an aim 50 away gives 50, and one
                        // 5 away gives 20.
                        double      bulletMaxRange     = bulletRules.PreciselyRanged ? Math.Min( Math.Max( bulletOwnerLoc.DistanceTo( AimLoc ), bulletRules.MinRange ), bulletRules.Range ) : bulletRules.Range;

                        BulletInit bulletInit = new BulletInit
                        ( getNewBulletID(), new BulletType( Type, queuedBullet.Turret ),
                          Owner, Color, Player, Team, bulletOwnerLoc, bulletLoc, spreadDir,
                          spreadDir, 0, new BulletInput(true, false, false, false ),
                          bulletMaxRange, 0, bulletRules.SidewinderInterval > 0 ? tankRand.Int32( 0, bulletRules.SidewinderInterval - 1 ) : 0, PowerfulFactor );
                        game.Bullets.Add( bulletInit );
                        onBulletBurst( queuedBullet.Turret );
                        double sqrtPowerfulFactor = Math.Sqrt( PowerfulFactor );
                        // Recoil points along the spread direction and is scaled by the square
                        // root of the current power factor. It is applied to both state copies so
                        // that firing does not open a gap between them.
                        Vector kickbackVelocity   = rules.KickbackVelocity.Rotate( spreadDir ) * sqrtPowerfulFactor;
                        localVelocity += kickbackVelocity;
                        ownerVelocity += kickbackVelocity;
                        localRotVelocity += rules.KickbackRotVelocity * sqrtPowerfulFactor;
                        ownerRotVelocity += rules.KickbackRotVelocity * sqrtPowerfulFactor;
                        firedBullet = true;
                    }
                }
                else
                {
                    queuedBullet.TimeLeft--;
                }
            }
            foreach( QueuedBullet removeBullet in removeBullets )
            {
                queuedBullets.Remove( removeBullet );
            }
        }

        /// <summary>
        /// Advances one frame of motion for the state passed by ref, but always from this tank's
        /// current input. Rotation is updated first so that thrust uses the new heading. Without a
        /// moveable tile underfoot, terrain leaves speed at 1 and friction at 0.
        /// </summary>
        protected void decipherInput( ref Vector loc, ref Vector velocity, ref Direction chassisRot, ref double rotVelocity )
        {
            double terrainMoveSpeed     = 1.0;
            double terrainMoveFriction   = 0.0;
            double terrainRotSpeed      = 1.0;
            double terrainRotFriction    = 0.0;
            Point  tankXY               = game.Map.GetXYUnder( loc );
            Tile<TypeKey, UnambiguousType<GeneralType>>? topTile = game.Map.GetTopmostMoveableTile( tankXY.X, tankXY.Y );
            if( topTile != null )
            {
                GeneralType terrainType = topTile.Value.Type.GeneralType;
                terrainMoveSpeed        = terrainType.MoveSpeed;
                terrainMoveFriction     = terrainType.MoveFriction;
                terrainRotSpeed         = terrainType.RotSpeed;
                terrainRotFriction      = terrainType.RotFriction;
            }
            double speedyFactor   = 1.0;
            speedyFactor *= this.SpeedyFactor;
            // The value is a per-frame retention factor that terrain pushes toward 1. With a tank
            // value of 0.9 and terrain 0.5, 0.9 + 0.1 * 0.5 = 0.95 of the rate is kept.
            double perRotFriction = Rules.Movement.RotFriction + (1.0 - Rules.Movement.RotFriction) * terrainRotFriction;
            rotVelocity            = rotVelocity * perRotFriction;
            // Holding both rotate keys cancels out; turning while driving uses the moving
            // acceleration rather than the standing one.
            if( input.RotateLeft )
            {
                if( input.MoveForeward || input.MoveBackward )
                {
                    rotVelocity -= Rules.Movement.MovingRotAcceleration * terrainRotSpeed * speedyFactor;
                }
                else
                {
                    rotVelocity -= Rules.Movement.StandingRotAcceleration * terrainRotSpeed * speedyFactor;
                }
            }
            if( input.RotateRight )
            {
                if( input.MoveForeward || input.MoveBackward )
                {
                    rotVelocity += Rules.Movement.MovingRotAcceleration * terrainRotSpeed * speedyFactor;
                }
                else
                {
                    rotVelocity += Rules.Movement.StandingRotAcceleration * terrainRotSpeed * speedyFactor;
                }
            }
            if( Math.Abs(rotVelocity) > Rules.Movement.MaxRotVelocity * speedyFactor )
            {
                rotVelocity = Rules.Movement.MaxRotVelocity * speedyFactor * Math.Sign( rotVelocity );
            }
            chassisRot = chassisRot + rotVelocity;
            double perFriction = Rules.Movement.Friction + (1.0 - Rules.Movement.Friction) * terrainMoveFriction;
            velocity           = velocity * perFriction;
            // Forward wins when both movement keys are held; goo scales thrust down, so 0.3 goo
            // leaves 70 percent of the acceleration.
            if( input.MoveForeward )
            {
                velocity += Vector.FromAngle( chassisRot ) * Rules.Movement.Acceleration * terrainMoveSpeed * speedyFactor * (1.0 - gooLevel);
            }
            else if( input.MoveBackward )
            {
                velocity -= Vector.FromAngle( chassisRot ) * Rules.Movement.ReverseAcceleration * terrainMoveSpeed * speedyFactor * (1.0 - gooLevel);
            }
            // Caps speed while keeping direction; the cap and accelerations all scale with the
            // speed power-up.
            if( velocity.Magnitude > Rules.Movement.MaxVelocity * speedyFactor )
            {
                velocity = velocity.Normalize() * Rules.Movement.MaxVelocity * speedyFactor;

            }
            loc = loc + velocity;
        }

        /// <summary>
        /// Clamps the target to one unit inside the map bounds inset by TileCollisionRadius. It
        /// then clips the step against tanks, fixed doodads and tiles in that order, each stage
        /// adjusting the end point, so tiles get the last say. It returns true only for a tank
        /// collision.
        /// </summary>
        protected bool moveTo( ref Vector curLoc, Vector targetLoc, bool detectCollisions )
        {

            if( targetLoc.X < game.Map.BoundingRect.Left + Rules.TileCollisionRadius )
            {
                targetLoc.X = game.Map.BoundingRect.Left    + Rules.TileCollisionRadius + 1;
            }
            else if( targetLoc.X > game.Map.BoundingRect.Right - Rules.TileCollisionRadius )
            {
                targetLoc.X = game.Map.BoundingRect.Right   - Rules.TileCollisionRadius - 1;
            }
            if( targetLoc.Y < game.Map.BoundingRect.Top + Rules.TileCollisionRadius )
            {
                targetLoc.Y = game.Map.BoundingRect.Top     + Rules.TileCollisionRadius + 1;
            }
            else if( targetLoc.Y > game.Map.BoundingRect.Bottom - Rules.TileCollisionRadius )
            {
                targetLoc.Y = game.Map.BoundingRect.Bottom  - Rules.TileCollisionRadius - 1;
            }
            bool collidedTank;
            // A zero-length step skips all collision work.
            if(curLoc != targetLoc )
            {
                if( detectCollisions )
                {
                    collidedTank = handleTankCollisions( curLoc, ref targetLoc );
                }
                else
                {
                    collidedTank = false;
                }
                handleDoodadCollisions( curLoc, ref targetLoc );
                handleTileCollisions( curLoc, ref targetLoc );
            }
            else
            {
                collidedTank = false;
            }
            curLoc         = targetLoc;
            return collidedTank;
        }

        /// <summary>
        /// Sweeps the tank centre along the segment against each other tank's circle grown by this
        /// tank's radius, so the test reduces to a segment against a circle. Candidates come from a
        /// circle of this tank's radius plus the step length, and the nearest entry point along the
        /// path wins.
        /// </summary>
        private bool handleTankCollisions(Vector startLoc, ref Vector endLoc)
        {
            Circle     pos             = Position;
            Segment    segment         = new Segment( startLoc, endLoc );
            Circle     hitBoundingPos  = new Circle( pos.Center, pos.Radius + segment.Length );
            Tank       collidedTank    = null;
            Vector     collision       = Vector.Zero;
            double     bestTravelDist  = Double.MaxValue;
            foreach( Tank tank in game.Tanks.FindIntersectsWith( hitBoundingPos ) )
            {
                if( tank != this )
                {
                    Circle     otherPos    = tank.Position;
                    Circle     minkowski   = new Circle( otherPos.Center, otherPos.Radius + pos.Radius  );
                    Segment?   hitSegment  = segment.FindIntersection( minkowski );
                    if( hitSegment != null )
                    {
                        Vector     possibleCollision = startLoc.FindClosest( hitSegment.Value.Point1, hitSegment.Value.Point2 );
                        double     possibleDist      = startLoc.DistanceTo( possibleCollision );
                        if( possibleDist < bestTravelDist )
                        {
                            collidedTank   = tank;
                            collision      = possibleCollision;
                            bestTravelDist = possibleDist;
                        }
                    }
                }
            }
            if( collidedTank != null )
            {
                Direction     travelDir         = startLoc.DirectionTo( endLoc );
                Direction     hitTangDir        = collision.DirectionTo( collidedTank.Location );
                // Only the travel left after the contact point is redirected; a hit with nothing
                // left to travel returns true without moving the end point.
                double        travelDist        = startLoc.DistanceTo( endLoc ) - bestTravelDist;
                if( travelDist > 0 )
                {
                    // Remaining distance times the cosine of the angle between travel and the
                    // direction to the other centre, reduced by friction. For example, 10 units at
                    // 60 degrees gives 5, and friction 2 leaves 3.
                    double        travelDistPerHit  = Vector.FromAngle( travelDir - hitTangDir ).X * travelDist;
                    if( Math.Abs( travelDistPerHit ) - Rules.Movement.TankCollisionFriction > 0 )
                    {
                        // A positive remainder becomes a sideways move perpendicular to the centre
                        // direction, starting one unit back from the contact, and the sweep is
                        // repeated from there. Otherwise the tank stops one unit short.
                        Vector hitTangDirVec   = Vector.FromAngle( hitTangDir ) * (Math.Abs( travelDistPerHit ) - Rules.Movement.TankCollisionFriction) * Math.Sign( travelDistPerHit );
                        Vector hitPerTangDir   = new Vector( hitTangDirVec.Y, -hitTangDirVec.X );
                        endLoc                 = collision + hitPerTangDir - Vector.FromAngle( hitTangDir.Radians );
                        handleTankCollisions( collision - Vector.FromAngle( hitTangDir.Radians ), ref endLoc );
                    }
                    else
                    {
                        endLoc                = collision - Vector.FromAngle( hitTangDir.Radians );
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Follows the same sweep and slide as handleTankCollisions but tests only doodads whose
        /// rules mark them not Moveable, and reports nothing back.
        /// </summary>
        private void handleDoodadCollisions( Vector startLoc, ref Vector endLoc )
        {
            Circle   pos             = Position;
            Segment  segment         = new Segment( startLoc, endLoc );
            Circle   hitBoundingPos  = new Circle( pos.Center, pos.Radius + segment.Length );
            Doodad   collidedDoodad  = null;
            Vector   collision       = Vector.Zero;
            double   bestTravelDist  = Double.MaxValue;
            foreach( Doodad Doodad in game.Doodads.FindIntersectsWith( hitBoundingPos ) )
            {
                if( !Doodad.Rules.Moveable )
                {
                    Circle  otherPos   = Doodad.Position;
                    Circle  minkowski  = new Circle( otherPos.Center, otherPos.Radius + pos.Radius );
                    Segment? hitSegment = segment.FindIntersection( minkowski );
                    if( hitSegment != null )
                    {
                        Vector possibleCollision = startLoc.FindClosest( hitSegment.Value.Point1, hitSegment.Value.Point2 );
                        double possibleDist      = startLoc.DistanceTo( possibleCollision );
                        if( possibleDist < bestTravelDist )
                        {
                            collidedDoodad      = Doodad;
                            collision           = possibleCollision;
                            bestTravelDist      = possibleDist;
                        }
                    }
                }
            }
            if( collidedDoodad != null )
            {
                Direction travelDir         = startLoc.DirectionTo( endLoc );
                Direction hitTangDir        = collision.DirectionTo( collidedDoodad.Location );
                double    travelDist        = startLoc.DistanceTo( endLoc ) - bestTravelDist;
                if( travelDist > 0 )
                {
                    double travelDistPerHit = Vector.FromAngle( travelDir - hitTangDir ).X * travelDist;
                    if( Math.Abs( travelDistPerHit ) - Rules.Movement.DoodadCollisionFriction > 0 )
                    {
                        Vector hitTangDirVec                = Vector.FromAngle( hitTangDir.Radians ) * (Math.Abs( travelDistPerHit ) - Rules.Movement.DoodadCollisionFriction) * Math.Sign( travelDistPerHit );
                        Vector   hitPerTangDir              = new Vector( hitTangDirVec.Y, -hitTangDirVec.X );
                        endLoc                              = collision + hitPerTangDir - Vector.FromAngle( hitTangDir.Radians );
                        handleDoodadCollisions( collision - Vector.FromAngle( hitTangDir.Radians ), ref endLoc );
                    }
                    else
                    {
                        endLoc                = collision - Vector.FromAngle( hitTangDir.Radians );
                    }
                }
            }
        }
        /// <summary>
        /// Grows each blocked tile into an octagon by TileCollisionRadius so the tank centre can be
        /// swept as a point, and finds the nearest edge crossing. Segment.Zero marks that no edge
        /// was hit.
        /// </summary>
        private void handleTileCollisions( Vector startLoc, ref Vector endLoc )
        {
            Segment   segment        = new Segment( startLoc, endLoc );
            Segment   hitTileEdge    = Segment.Zero;
            Vector    collision      = Vector.Zero;
            double    bestTravelDist = Double.MaxValue;
            foreach( Point tilePos in game.Map.FindNotMoveable( segment.BoundingRect.Inflate( Rules.TileCollisionRadius, Rules.TileCollisionRadius ) ) )
            {
                Rect     tileRect     = game.Map.GetTileRect( tilePos.X, tilePos.Y );
                Polygon  tilePoly     = createTilePolygon( tileRect );
                foreach( Segment polyEdge in tilePoly.Edges )
                {
                    Vector? hitPoint   = segment.FindIntersection( polyEdge );
                    if(hitPoint != null )
                    {
                        double possibleDist = startLoc.DistanceTo( hitPoint.Value );
                        if( possibleDist < bestTravelDist )
                        {
                            hitTileEdge    = polyEdge;
                            collision      = hitPoint.Value;
                            bestTravelDist = possibleDist;
                        }
                    }
                }
            }
            if( hitTileEdge != Segment.Zero )
            {
                double travelDist = startLoc.DistanceTo( endLoc );
                if( travelDist - bestTravelDist > 0 )
                {
                    Direction travelDir    = hitTileEdge.Point1.DirectionTo( hitTileEdge.Point2 );
                    Vector    travelVec    = endLoc - collision;
                    Vector    hitEdge      = hitTileEdge.Point2 - hitTileEdge.Point1;
                    // Projects the leftover travel onto the hit edge. Leftover (3,4) against a
                    // horizontal edge gives 3, so the tank slides 3 along it. Friction here only
                    // decides whether to slide; it is not subtracted from the slide length.
                    double    travelDistPerHit = travelVec.ScalarProjectOnto( hitEdge );
                    if( Math.Abs( travelDistPerHit ) - Rules.Movement.TileCollisionFriction > 0 )
                    {
                        // The slide starts one unit off the edge along the perpendicular of the
                        // edge direction, and the sweep repeats from there in case the slide meets
                        // another tile.
                        Vector slideStart     = collision - Vector.FromAngle( travelDir.Radians ).Perp();
                        Vector hitEdgeVec   = (travelDistPerHit / hitEdge.Magnitude) * hitEdge;
                        endLoc                = slideStart + hitEdgeVec;
                        handleTileCollisions( slideStart, ref endLoc );
                    }
                    else
                    {
                        endLoc                = collision - Vector.FromAngle( travelDir.Radians ).Perp();
                    }
                }
            }
        }
        /// <summary>
        /// Each tile side is pushed out by the radius and the corners are joined by diagonal edges.
        /// For a tile from (0,0) to (32,32) with radius 8, the top edge runs from (0,-8) to (32,-8)
        /// and joins the right edge at (40,0).
        /// </summary>
        private Polygon createTilePolygon( Rect rect )
        {
            double        tileRadius = Rules.TileCollisionRadius;
            return new Polygon
                ( new Vector( rect.TopLeft.X,     rect.TopLeft.Y      - tileRadius ),
                  new Vector( rect.TopRight.X,    rect.TopRight.Y     - tileRadius ),
                  new Vector( rect.TopRight.X    + tileRadius, rect.TopRight.Y ),
                  new Vector( rect.BottomRight.X + tileRadius, rect.BottomRight.Y ),
                  new Vector( rect.BottomRight.X, rect.BottomRight.Y + tileRadius ),
                  new Vector( rect.BottomLeft.X,  rect.BottomLeft.Y  + tileRadius ),
                  new Vector( rect.BottomLeft.X  - tileRadius, rect.BottomLeft.Y ),
                  new Vector( rect.TopLeft.X     - tileRadius, rect.TopLeft.Y));
        }

        //Bullets
        private BulletID getNewBulletID()
        {
            // IDs pair a per-tank counter with the tank id. The counter is carried in TankInit, so
            // a recreated tank continues the sequence.
            return new BulletID( nextBulletID++, UniqueID );
        }
        /// <summary>
        /// Hooks that do nothing by default; onBulletFired runs once per paid trigger,
        /// onBulletBurst once per spawned bullet, and onNoAmmo when an unpaid queued shot comes
        /// due.
        /// </summary>
        protected virtual void onBulletFired( int turret)
        {
        }
        protected virtual void onBulletBurst(int turret)
        {
        }
        protected virtual void onAmmoChanged()
        {
        }
        protected virtual void onNoAmmo( int turret )
        {
        }

        /// <summary>
        /// These accessors expose the authoritative state and current input to subclasses, which
        /// cannot reach the private fields.
        /// </summary>
        protected Vector getOwnerLoc()
        {
            return ownerLoc;
        }
        protected Direction getOwnerChassisRot()
        {
            return ownerChassisRot;
        }
        protected TankInput getInput()
        {
            return input;
        }
        // Helper classes

        private class QueuedBullet
        {
            /// <summary>
            /// Frames remaining before the shot; an entry created at 0 spawns on the next
            /// handleQueuedBullets. The delay is truncated from double, so 4.7 becomes 4.
            /// </summary>
            public          int  TimeLeft;
            public readonly int  Turret;
            /// <summary>
            /// True for a shot queued without ammo; it reaches onNoAmmo instead of spawning a
            /// bullet.
            /// </summary>
            public readonly bool NoAmmo;
            public QueuedBullet( int timeLeft, int turret, bool noAmmo )
            {
                TimeLeft = timeLeft;
                Turret   = turret;
                NoAmmo   = noAmmo;
            }
        }
    }
}
