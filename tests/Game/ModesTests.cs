/*
 * Checks three modes by hosting a single-player game and running it through GameRun.Play steps,
 * which share the Runner and tanks through captured locals. The static helpers act straight on the
 * server: Kill deals lethal damage, MoveTo places a tank, and Tanks and Find read the server's
 * tanks and doodads. RaidTests and TutorialTests reuse these helpers. A step that returns false
 * runs again on a later frame, so each test changes the server and then polls until the mode has
 * reacted.
 */
using System.Linq;
using Halfling.Geometry.Dim2;
using TankyTank.Game;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The modes plug-in's modes, each in a single-player game of the shipped data, started as
    /// the host dialog starts one, with bots.
    /// </summary>
    [Collection("SDL window")]
    public class ModesTests
    {
        /// <summary>
        /// The killer's player destroys the victim's tank, through the tank's own damage.
        /// </summary>
        internal static void Kill(Runner game, Tank victim, Tank killer)
        {
            ((IServerGame)game.Server).DamageTank(victim.UniqueID, victim.Health, 0, killer.Player, killer.Team, Vector.Zero);
        }

        internal static void MoveTo(Tank tank, Vector location)
        {
            // The tank is placed at once rather than driven there. The location fills both the
            // first and the last TankPos field, and the other fields are zero.
            tank.SetNewPosition(new TankPos(location, Vector.Zero, new Direction(0), 0, location));
        }

        internal static Tank[] Tanks(Runner game)
        {
            return game.Server.Tanks.Cast<Tank>().ToArray();
        }

        internal static Vector[] Find(Runner game, string doodad)
        {
            // Returns an empty array when no doodad of that name is on the map; the CTF test reads
            // that as the flag having been picked up.
            return game.Server.Doodads.Cast<IDoodad>().Where(d => d.Rules.Name == doodad).Select(d => d.Location).ToArray();
        }

        [Fact]
        public void DeathmatchEndsAtTheScoreLimit()
        {
            // Stays null until the first step hosts the game; that step succeeds only when Host
            // returned a Runner.
            Runner game = null;
            GameRun.Play(
                app => (game = app.Host("DM", "Arena", 0, "ScoreLimit = 1;", 0, 0)) != null,
                app =>
                {
                    Tank[] bots = Tanks(game);
                    // With ScoreLimit = 1 in the mode settings, this one kill credited to bots[1]
                    // reaches the limit.
                    Kill(game, bots[0], bots[1]);
                    return true;
                },
                app => game.IsEnded && app.Assets.GameEndDialog.Text == "The score limit was reached.");
        }

        [Fact]
        public void CtfFlagTakenToTheReturnPointScores()
        {
            Runner game = null;
            Tank carrier = null;
            GameRun.Play(
                // A team 2 bot takes flag 1 and carries it to return point 2.
                app => (game = app.Host("CTF", "Flags", 2, "", 2)) != null,
                app =>
                {
                    // Single fails unless the game holds exactly one tank, the team 2 bot.
                    carrier = Tanks(game).Single();
                    MoveTo(carrier, Find(game, "CTFFlag1").Single());
                    return true;
                },
                app =>
                {
                    // While flag 1 still lies on the map the pickup has not happened, so the step
                    // repeats on the next frame.
                    if (Find(game, "CTFFlag1").Length > 0)
                        return false;
                    MoveTo(carrier, Find(game, "CTFReturn2").Single());
                    return true;
                },
                app =>
                {
                    if (game.Server.Teams[2].Score == 0)
                        return false;
                    // The flag is back home.
                    Assert.Equal(5, game.Server.Teams[2].Score);
                    // The carrier's own score equals the team's, so all 5 points came from this
                    // one capture.
                    Assert.Equal(5, game.Server.Players[carrier.Player].Score);
                    Assert.Equal(0, game.Server.Teams[1].Score);
                    Assert.Single(Find(game, "CTFFlag1"));
                    return true;
                });
        }

        [Fact]
        public void JuggernautIsTheFirstKillerAndThenWhoeverKillsHim()
        {
            Runner game = null;
            Tank[] bots = null;
            GameRun.Play(
                app => (game = app.Host("Jug", "Arena", 2, "", 0, 0, 0)) != null,
                app =>
                {
                    bots = Tanks(game);
                    Kill(game, bots[0], bots[1]);
                    // The first kill makes the killer Jugger and leaves the third bot as
                    // DefJugger.
                    Assert.Equal((int)Teams.Jugger, game.Server.Players[bots[1].Player].Team);
                    Assert.Equal((int)Teams.DefJugger, game.Server.Players[bots[2].Player].Team);
                    // Killing the Jugger hands the role to its killer, bots[2], and drops bots[1]
                    // back to DefJugger.
                    Kill(game, bots[1], bots[2]);
                    Assert.Equal((int)Teams.Jugger, game.Server.Players[bots[2].Player].Team);
                    Assert.Equal((int)Teams.DefJugger, game.Server.Players[bots[1].Player].Team);
                    return true;
                },
                // The client hears of it too (the bots fight on, so the role may have moved on).
                app => bots.All(b => game.Client.Players[b.Player].Team == game.Server.Players[b.Player].Team)
                    && bots.Count(b => game.Client.Players[b.Player].Team == (int)Teams.Jugger) == 1);
        }
    }
}
