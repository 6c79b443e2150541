/*
 * Read-only queries over flags, flag carriers and return points, each filtered by a team number;
 * implementations decide what counts as uncaptured or rescuable.
 */
using System.Collections.Generic;

using TankyTank.Game;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;

namespace TankyTank.Modes
{
    public interface ICTFInfo
    {
        IEnumerable<IDoodad> GetFlags(int flagTeam);
        IEnumerable<IDoodad> GetUncapturedFlags(int flagTeam);
        IEnumerable<IDoodad> GetRescuableFlags(int flagTeam);
        IEnumerable<ITank> GetTanksWithFlags(int flagTeam);
        bool IsTankCarryingFlag(ITank tank);
        
        IEnumerable<IDoodad> GetReturnPoints(int rpTeam);
    }
}
