using System;
using System.Drawing;
using System.Linq;
using Halfling.Application;
using Halfling.Geometry.Dim2;
using Halfling.Network;
using Halfling.TreeData;
using TankyTank.AI;
using TankyTank.AIBots;
using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Bots driving tanks in a deathmatch server game on a 16x10 map of the shipped rules, with
    /// a wall down column 8 that leaves the bottom three rows open. The bot starts left of the
    /// wall and its enemy right of it, out of sight.
    /// </summary>
    [Collection("SDL window")]
    public class BotTests
    {
        static readonly Vector BotStart = new Vector(100, 60), EnemyStart = new Vector(420, 60);

        [Fact]
        public void BotDrivesRoundTheWallAndHitsTheEnemy()
        {
            GameRun.Play(app =>
            {
                Runner game = MakeGame(app);
                ServerGame server = game.Server;
                Assert.True(server.Map.IsTall(new Segment(BotStart, EnemyStart)));
                ITank bot, enemy;
                Spawn(server, BotLoader.MakeBot(server, app.Assets.Bots[0], app.Serializer), out bot, out enemy);

                double lowest = 0;
                Run(app, game, 900, () => enemy.Health < enemy.Rules.Combat.MaxHealth, () => lowest = Math.Max(lowest, bot.Location.Y));
                Assert.True(enemy.Health < enemy.Rules.Combat.MaxHealth, "no hit; " + bot.AIBot.GetDebugInfo() + " at " + bot.Location);
                // It went down through the gap below the wall, where it can see the enemy.
                Assert.True(lowest > 7 * 32, "never reached the gap: " + lowest);
                Assert.False(server.Map.IsTall(new Segment(bot.Location, enemy.Location)));
                return true;
            });
        }

        [Fact]
        public void CustomBehaviorBotFollowsItsNode()
        {
            GameRun.Play(app =>
            {
                // A guard ignores an enemy beyond its radius and stays at its post.
                Runner game = MakeGame(app);
                ITank guard, enemy;
                Spawn(game.Server, new CustomBehaviorBot(game.Server, Node("Guard { GuardRadius = 64; }"), app.Serializer), out guard, out enemy);
                Run(app, game, 300, () => false, () => { });
                Assert.True(guard.Location.DistanceTo(BotStart) < 32, "left its post: " + guard.Location);

                // A drone that does not attack drives round the wall up to the enemy and never fires.
                game = MakeGame(app);
                ServerGame server = game.Server;
                ITank drone;
                Spawn(server, new CustomBehaviorBot(server, Node("Drone { Attack = false; }"), app.Serializer), out drone, out enemy);
                Run(app, game, 900, () => !server.Map.IsTall(new Segment(drone.Location, enemy.Location)) && drone.Location.DistanceTo(enemy.Location) < 300, () => { });
                Assert.True(drone.Location.DistanceTo(enemy.Location) < 300, "did not close in: " + drone.Location);
                Run(app, game, 120, () => false, () => { });
                Assert.Equal(enemy.Rules.Combat.MaxHealth, enemy.Health);
                Assert.Equal(drone.Rules.Combat.MaxAmmo, drone.Ammo);
                Assert.Empty(server.Bullets);
                return true;
            });
        }

        static INode Node(string text)
        {
            var tree = new TreeFile();
            tree.LocalChildren.Add(text);
            return tree.FindAtPath(text.Substring(0, text.IndexOf(' ')));
        }

        /// <summary>
        /// Steps the game until done holds or the steps run out.
        /// </summary>
        static void Run(GameRun app, Runner game, int steps, Func<bool> done, Action each)
        {
            for (int i = 0; i < steps && !done(); i++)
            {
                ((IState)game).Update(app.Controller, () => { });
                each();
            }
        }

        static void Spawn(ServerGame server, IBot ai, out ITank bot, out ITank enemy)
        {
            var game = (IServerGame)server;
            game.CreateNewPlayer(1, server.Owner, "Bot", Color.Red, 0, true, 0);
            game.CreateNewPlayer(2, server.Owner, "Enemy", Color.Blue, 0, false, 0);
            int id = game.SpawnNewTank(0, server.Owner, Color.Red, 1, 0, new TankPos(BotStart, Vector.Zero, new Direction(0), 0.0, EnemyStart));
            int target = game.SpawnNewTank(0, server.Owner, Color.Blue, 2, 0, new TankPos(EnemyStart, Vector.Zero, new Direction(Math.PI), 0.0, BotStart));
            game.AttachAIBot(id, ai);
            bot = server.Tanks[id];
            enemy = server.Tanks[target];
        }

        /// <summary>
        /// A deathmatch server game with no player of its own, run by the game as its state.
        /// </summary>
        static Runner MakeGame(GameRun app)
        {
            var ints = new[] { new int[16, 10], new int[16, 10] };
            var layers = app.Rules.Terrain.Layers;
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 10; y++)
                {
                    ints[0][x, y] = layers[0].Tiles.KeyOf("Grass");
                    ints[1][x, y] = layers[1].Tiles.KeyOf(x == 8 && y < 7 ? "Wall" : "Empty");
                }
            Map map = Map.Create(app, ints, new MapDoodad[0], new MapRoof[0]);
            map.SetupPathfinding();
            ModeDef mode = app.Assets.Modes.Single(m => m.ShortName == "DM");
            var game = new Runner(app, null, null, app.SetSingleplayerEndState, null, false);
            game.Server = new ServerGame(app, game, new Messenger(), null, TransmitMode.Latest, app.Rules, map, "test",
                "Test Game", 0, ModeLoader.MakeServerMode(mode, app.Serializer), mode.Name, new TreeFile());
            app.Controller.SetState(game);
            return game;
        }
    }
}
