/*
 * Describes a collectable doodad: its rules, ID, location, circular footprint and respawn flag.
 */
using Halfling.Geometry.Dim2;

namespace TankyTank.Game.Doodads
{
    public interface IDoodad
    {
        DoodadRules Rules { get; }

        int UniqueID { get; }
        Vector Location { get; }
        Circle Position { get; }

        bool Respawns { get; }
    }
}
