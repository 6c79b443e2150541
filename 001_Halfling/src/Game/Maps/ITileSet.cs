using System.Collections.Generic;
using Halfling.Random;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// The tile types of a tile map, each found by a key.
    /// </summary>
    public interface ITileSet<TKey, TTileType> : IEnumerable<TTileType>
    {
        TTileType this[TKey key] { get; }

        int Count { get; }

        TKey KeyOf(TTileType type);

        TKey PickRandomKey(IRand rand);

        bool ContainsKey(TKey key);
    }
}
