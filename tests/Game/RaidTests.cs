/*
 * Runs the Raid scenario to each of its ends. The first test spawns a team 1 bot and steers it
 * each frame between the enemy flags and its own return point until the game ends, then checks the
 * win text and the completion record. The second test steps the game's updates by hand across the
 * scenario's time limit. Both start the game through Start, which finds the scenario by name.
 */
using System;
using System.Drawing;
using System.Linq;
using Halfling;
using Halfling.Application;
using TankyTank;
using TankyTank.AI;
using TankyTank.Game;
using TankyTank.Game.Tanks;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The Raid scenario of the scenarios plug-in, started as the scenario screen starts it.
    /// </summary>
    [Collection("SDL window")]
    public class RaidTests
    {
        /// <summary>
        /// Single throws unless exactly one scenario in the folder is named Raid.
        /// </summary>
        static ScenarioDef Raid(GameRun app)
        {
            return ModeLoader.GetScenarioDefs(app.Serializer, new AbsolutePath(Constants.ScenariosFolder)).Single(d => d.Name == "Raid");
        }

        static Runner Start(GameRun app)
        {
            Starter.HostSingleplayerScenario(app, Raid(app), app.SetScenarioEndState);
            // Hosting pushes the game's Runner as the controller's top state, so it is read back
            // from there.
            return (Runner)app.Controller.PeekState();
        }

        [Fact]
        public void RaidIsWonOnceTheLastEnemyFlagIsDelivered()
        {
            Runner game = null;
            Tank raider = null;
            GameRun.Play(
                app => (game = Start(app)) != null,
                app =>
                {
                    // A bot on the player's team does the raiding, in the heavy tank to outlast the
                    // guards' fire.
                    int heavy = Array.FindIndex(app.Rules.Tanks, t => t.Name == "Heavy");
                    ((IServerGame)game.Server).SpawnAIPlayer(BotLoader.MakeBot(game.Server, app.Assets.Bots[0], app.Serializer), "Raider", Color.Red, 1, heavy);
                    // Single also checks that the raider is the only team 1 tank.
                    raider = ModesTests.Tanks(game).Single(t => t.Team == 1);
                    return true;
                },
                app =>
                {
                    if (game.IsEnded)
                        return true;
                    var flags = ModesTests.Find(game, "CTFFlag2");
                    bool carrying = ((ICTFInfo)game.Server.ModeInfo).IsTankCarryingFlag(raider);
                    // The raider heads to return point 1 while carrying a flag or when no flag 2
                    // lies on the map, and otherwise to the first flag left. The step returns
                    // false until the game ends.
                    ModesTests.MoveTo(raider, carrying || flags.Length == 0 ? ModesTests.Find(game, "CTFReturn1")[0] : flags[0]);
                    return false;
                },
                app =>
                {
                    Assert.Equal("Mission accomplished!", app.Assets.GameEndDialog.Text);
                    Assert.Contains("Raid", app.Settings.CompletedScenarios);
                    return true;
                });
        }

        [Fact]
        public void RaidIsLostAtItsTimeLimit()
        {
            GameRun.Play(app =>
            {
                Runner game = Start(app);
                // The game's clock counts its updates; here they are stepped at once.
                var limit = app.Serializer.TreeDeserialize<ModeBaseSettings>(Raid(app).ModeSettings);
                Assert.True(limit.TimeLimitEnable);
                int second = app.Rules.General.UpdatesPerSecond;
                Action<int> run = updates =>
                {
                    for (int i = 0; i < updates; i++)
                        ((IState)game).Update(app.Controller, () => { });
                };
                // This runs one second short of the limit, with TimeLimit in minutes. For example,
                // TimeLimit 5 at 60 updates a second gives 5 × 60 × 60 − 60 = 17940 updates, and
                // the next 2 seconds cross the limit.
                run(limit.TimeLimit * 60 * second - second);
                Assert.False(game.IsEnded, "ended early");
                run(2 * second);
                Assert.True(game.IsEnded);
                Assert.Equal("Mission failed.", app.Assets.GameEndDialog.Text);
                Assert.DoesNotContain("Raid", app.Settings.CompletedScenarios);
                return true;
            });
        }
    }
}
