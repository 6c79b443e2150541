using System;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using System.Drawing;
using TankyTank.AI;

namespace TankyTank.Game.Tanks
{
    /// <summary>
    /// Represents a single tank in the current game.
    /// </summary>
    public interface ITank
    {
        /// <summary>
        /// Converts between map directions and directions relative to the chassis.
        /// </summary>
        Direction GetRelativeDirection(Direction absoluteDirection);
        Direction GetAbsoluteDirection(Direction relativeDirection);

        /// <summary>
        /// Relative direction picks Front, Side or Rear; armour can differ per zone.
        /// </summary>
        ImpactZone GetRelativeImpactZone(Direction relativeDirection);
        ImpactZone GetAbsoluteImpactZone(Direction absoluteDirection);

        /// <summary>
        /// The rules by which this tank is controlled.
        /// </summary>
        TankRules Rules { get; }

        /// <summary>
        /// The number of this tank, unique across all other tanks in the world.
        /// </summary>
        int UniqueID { get; }

        /// <summary>
        /// A number indicating the kind of tank (graphics and sounds and stuff).
        /// </summary>
        int Type { get; }

        /// <summary>
        /// The client that owns and controls this tank.
        /// </summary>
        int Owner { get; }

        /// <summary>
        /// The color of this tank.
        /// </summary>
        Color Color { get; }

        /// <summary>
        /// The player that owns this tank.
        /// </summary>
        int Player { get; }

        /// <summary>
        /// The team that this tank resides on.
        /// </summary>
        int Team { get; }

        /// <summary>
        /// The center position of this tank, in pixels.
        /// </summary>
        Vector Location { get; }

        /// <summary>
        /// The point the tank is aiming at, in pixels.
        /// </summary>
        Vector AimLoc { get; }

        /// <summary>
        /// The position of the tank's turret.
        /// </summary>
        Vector GetTurretLocation(int turret);

        /// <summary>
        /// Velocity in pixels, paired with RotVelocity for turning.
        /// </summary>
        Vector Velocity { get; }

        /// <summary>
        /// A circle indicating this tank's location and size.
        /// </summary>
        /// <seealso cref="Location"/>
        Circle Position { get; }

        /// <summary>
        /// The angle of the vehicle's tread.
        /// </summary>
        Direction ChassisRot { get; }

        /// <summary>
        /// The angle of the vehicle's velocity.
        /// </summary>
        Angle RotVelocity { get; }

        /// <summary>
        /// The rotation of one of the tank's turrets.
        /// </summary>
        /// <param name="turret">The turret to check (0-based).</param>
        /// <returns>The direction that the turret is facing.</returns>
        Direction GetTurretRot(int turret);

        /// <summary>
        /// Turret indices are 0-based, as in GetTurretRot.
        /// </summary>
        bool CanFire(int turret);

        /// <summary>
        /// The amount of health that this tank has left.
        /// </summary>
        int Health { get; }

        /// <summary>
        /// The amount of ammo that the tank has left.
        /// </summary>
        int Ammo { get; }

        /// <summary>
        /// The frame that the tank spawned.
        /// </summary>
        int SpawnFrame { get; }

        /// <summary>
        /// None shows the tank, Partial at half opacity, Full hides it.
        /// </summary>
        TankInvisibility Invisibility { get; }

        /// <summary>
        /// Powerup multipliers applied to speed, damage dealt and armour.
        /// </summary>
        double SpeedyFactor { get; }
        double PowerfulFactor { get; }
        double ArmorFactor { get; }

        /// <summary>
        /// Current goo on the tank, raised by CalcTankGoo results.
        /// </summary>
        double GooLevel { get; }

        /// <summary>
        /// Frame number of the last shot, comparable with Frame and SpawnFrame.
        /// </summary>
        int LastFireFrame { get; }

        /// <summary>
        /// Bot driving this tank when it is AI-controlled.
        /// </summary>
        IBot AIBot { get; }
    }
}
