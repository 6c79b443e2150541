using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using Halfling.Geometry.Dim2;

namespace TankyTank.Modes
{
    /// <summary>
    /// A description of a game that both the client and server can understand.
    /// </summary>
    public interface IMode
    {
        /// <summary>
        /// Called when the game is updated, so the mode can do stuff.
        /// </summary>
        void Update();

        /// <summary>
        /// Called when a tank is destroyed.
        /// </summary>
        void OnTankKilled(ITank tank, bool killedByZero);

        /// <summary>
        /// Source player and team identify the killer; loc is the kill site.
        /// </summary>
        void OnPlayerKilled(int player, int team, int sourcePlayer, int sourceTeam, Vector loc);

        void OnDoodadCollected(ITank tank, IDoodad doodad);

        /// <summary>
        /// Options the mode sets for team, tank and player selection.
        /// </summary>
        bool ForceRandomTanks { get; }
        bool LockTeams { get; }
        bool DisallowInitTeamSelect { get; }
        int PlayerLimit { get; }
        object ModeInfo { get; }
    }
}
