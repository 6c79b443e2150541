/*
 * Describes the enumerable team collection, indexed by team number, with existence checks.
 */
using System.Collections.Generic;

namespace TankyTank.Game.Teams
{
    public interface ITeams : IEnumerable<ITeam>
    {
        bool Exists(int id);
        int Count { get; }

        ITeam this[int number] { get; }
    }
}
