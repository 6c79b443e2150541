/*
 * Describes the enumerable player collection, with lookup by ID and an existence check.
 */
using System.Collections.Generic;

namespace TankyTank.Game.Players
{
    public interface IPlayers : IEnumerable<IPlayer>
    {
        bool Exists(int id);
        int Count { get; }

        IPlayer this[int id] { get; }
    }
}
