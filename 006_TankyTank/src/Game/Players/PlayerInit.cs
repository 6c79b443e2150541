using System.Drawing;
using Halfling.Serialization;

namespace TankyTank.Game.Players
{
    /// <summary>
    /// Everything needed to recreate a player elsewhere: sent when a player joins, in the game
    /// init and, with the final stats, in the game end.
    /// </summary>
    [AutoSerializable]
    class PlayerInit
    {
        [Serial] public readonly int PlayerID;
        [Serial] public readonly int Owner;
        [Serial] public readonly string Name;
        [Serial] public readonly Color Color;
        [Serial] public readonly int Team;
        [Serial] public readonly bool IsAI;
        [Serial] public readonly int Kills;
        [Serial] public readonly int Deaths;
        [Serial] public readonly int Oops;
        [Serial] public readonly int Score;

        /// <summary>
        /// A new player starts with zeroed counters.
        /// </summary>
        public PlayerInit(int player, int owner, string name, Color color, int team, bool isAI)
            : this(player, owner, name, color, team, isAI, 0, 0, 0, 0)
        {
        }

        public PlayerInit(int player, int owner, string name, Color color, int team, bool isAI, int kills, int deaths, int oops, int score)
        {
            PlayerID = player;
            Owner = owner;
            Name = name;
            Color = color;
            Team = team;
            IsAI = isAI;
            Kills = kills;
            Deaths = deaths;
            Oops = oops;
            Score = score;
        }
    }
}
