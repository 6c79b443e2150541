/*
 * Extends the shared game view with the scoring operations that modes call for players and teams:
 * adding kills, deaths, oops and points, and setting scores directly. It also adds the clock time
 * and the next update time.
 */
using Halfling.Timing;
using TankyTank.Game;

namespace TankyTank.Modes
{
    public interface IGame : TankyTank.Game.IGame
    {
        void AddKill(int player, int team);
        void AddDeath(int player, int team);
        void AddOops(int player, int team);
        void AddPoints(int player, int teams, int points);

        void SetPlayerScore(int player, int score);
        void SetTeamScore(int team, int score);
    
        Time ClockTime { get; }
        Time NextUpdateTime { get; }
    }
}
