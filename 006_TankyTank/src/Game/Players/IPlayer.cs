using System.Drawing;

namespace TankyTank.Game.Players
{
    public interface IPlayer
    {
        /// <summary>
        /// The number of this player, unique across all other players in the world.
        /// </summary>
        int UniqueID { get; }

        /// <summary>
        /// The client that owns and controls this player.
        /// </summary>
        int Owner { get; }

        /// <summary>
        /// PrintedName is the form shown on screen and may differ from Name.
        /// </summary>
        string Name { get; }
        string PrintedName { get; }

        Color Color { get; }

        int Team { get; }

        int Kills { get; }
        int Deaths { get; }
        /// <summary>
        /// Oops is counted separately from Kills and Deaths.
        /// </summary>
        int Oops { get; }
        int Score { get; }
    }
}
