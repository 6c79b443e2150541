/*
 * Declares the shared read-only view of a running game: its rules, map, start time and owner,
 * calculators for tank damage and goo, the collections of tanks, bullets, doodads, roofs, players
 * and teams, and the elapsed time, frame counter and random source.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Roofs;
using Halfling.Serialization;
using TankyTank.MapEdit;
using TankyTank.Modes;

namespace TankyTank.Game
{
    /// <summary>
    /// The common data throughout a game.
    /// </summary>
    public interface IGame
    {
        // Settings
        RulesContents Rules { get; }
        IMap Map { get; }
        Time StartTime { get; }
        int Owner { get; }

        /// <summary>
        /// The direct-hit calculators take the hit direction relative to the victim, while the area
        /// pair below take the blast origin as a vector; all four also receive the powerup and
        /// armor factors.
        /// </summary>
        int CalcTankDamage(ITank tank, BulletRules bRules, Direction relativeVictimLoc, double powerupFactor, double armorFactor);
        double CalcTankGoo(ITank tank, BulletRules bRules, Direction relativeVictimLoc, double powerupFactor, double armorFactor);

        int CalcTankAreaDamage(ITank tank, BulletRules bRules, Vector origin, double powerupFactor, double armorFactor);
        double CalcTankAreaGoo(ITank tank, BulletRules bRules, Vector origin, double powerupFactor, double armorFactor);

        // Collections
        ITanks Tanks { get; }
        IBullets Bullets { get; }
        IDoodads Doodads { get; }
        IRoofs Roofs { get; }
        IPlayers Players { get; }
        ITeams Teams { get; }

        // State
        Time ElapsedTime { get; }
        int Frame { get; }
        Halfling.Random.IRand Rand { get; }
        /// <summary>
        /// This is typed as object, so consumers must cast it to whatever the active mode supplies.
        /// </summary>
        object ModeInfo { get; }
    }
}
