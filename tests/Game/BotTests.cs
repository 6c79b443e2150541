using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.Audio;
using Halfling.Factories;
using Halfling.Game.Maps.Terrain;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Network;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.TreeData;
using Halfling.Windows;
using TankyTank;
using TankyTank.AI;
using TankyTank.AIBots;
using TankyTank.Game;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Tanks;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Bots driving tanks in a server game on a 16x10 map of the shipped rules (the Data folder
    /// sits in the working directory), with a wall down column 8 that leaves the bottom three
    /// rows open. The bot starts left of the wall and its enemy right of it, out of sight.
    /// </summary>
    [Collection("SDL window")]
    public class BotTests
    {
        static readonly Vector BotStart = new Vector(100, 60), EnemyStart = new Vector(420, 60);

        [Fact]
        public void BotDrivesRoundTheWallAndHitsTheEnemy()
        {
            WithRules((s, app) =>
            {
                ServerGame server = MakeServer(app);
                Assert.True(server.Map.IsTall(new Segment(BotStart, EnemyStart)));
                ITank bot, enemy;
                Spawn(server, new Bot(server, null, s), out bot, out enemy);

                double lowest = 0;
                Run(server, 900, () => enemy.Health < enemy.Rules.Combat.MaxHealth, () => lowest = Math.Max(lowest, bot.Location.Y));
                Assert.True(enemy.Health < enemy.Rules.Combat.MaxHealth, "no hit; " + bot.AIBot.GetDebugInfo() + " at " + bot.Location);
                // It went down through the gap below the wall, where it can see the enemy.
                Assert.True(lowest > 7 * 32, "never reached the gap: " + lowest);
                Assert.False(server.Map.IsTall(new Segment(bot.Location, enemy.Location)));
            });
        }

        [Fact]
        public void CustomBehaviorBotFollowsItsNode()
        {
            WithRules((s, app) =>
            {
                // A guard ignores an enemy beyond its radius and stays at its post.
                ServerGame server = MakeServer(app);
                ITank guard, enemy;
                Spawn(server, new CustomBehaviorBot(server, Node("Guard { GuardRadius = 64; }"), s), out guard, out enemy);
                Run(server, 300, () => false, () => { });
                Assert.True(guard.Location.DistanceTo(BotStart) < 32, "left its post: " + guard.Location);

                // A drone that does not attack drives round the wall up to the enemy and never fires.
                server = MakeServer(app);
                ITank drone;
                Spawn(server, new CustomBehaviorBot(server, Node("Drone { Attack = false; }"), s), out drone, out enemy);
                Run(server, 900, () => !server.Map.IsTall(new Segment(drone.Location, enemy.Location)) && drone.Location.DistanceTo(enemy.Location) < 300, () => { });
                Assert.True(drone.Location.DistanceTo(enemy.Location) < 300, "did not close in: " + drone.Location);
                Run(server, 120, () => false, () => { });
                Assert.Equal(enemy.Rules.Combat.MaxHealth, enemy.Health);
                Assert.Equal(drone.Rules.Combat.MaxAmmo, drone.Ammo);
                Assert.Empty(server.Bullets);
            });
        }

        static INode Node(string text)
        {
            var tree = new TreeFile();
            tree.LocalChildren.Add(text);
            return tree.FindAtPath(text.Substring(0, text.IndexOf(' ')));
        }

        /// <summary>
        /// Steps the game (moving the runner's frame count, which turret reloading reads) until
        /// done holds or the steps run out.
        /// </summary>
        static void Run(ServerGame server, int steps, Func<bool> done, Action each)
        {
            FieldInfo frames = typeof(Runner).GetField("frames", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < steps && !done(); i++)
            {
                frames.SetValue(server.Runner, (int)frames.GetValue(server.Runner) + 1);
                server.Update();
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

        static ServerGame MakeServer(App app)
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
            var server = new ServerGame(app, Blank<Runner>(), new Messenger(), null, TransmitMode.Latest, app.Rules, map, "test",
                "Test Game", 0, new SpawnlessMode(), "Spawnless", null);
            GC.SuppressFinalize(server);
            return server;
        }

        /// <summary>
        /// Loads the shipped rules with a display and sound device, and an application holding
        /// what maps and server games read from it.
        /// </summary>
        static void WithRules(Action<Serializer, App> test)
        {
            DeviceFactory factory = DeviceFactory.CurrentPlatform;
            Window window = factory.CreateWindow("Bot test", new Point(0, 0), new Size(64, 64), false, false, null);
            try
            {
                using (Display dis = factory.CreateDisplay(window, true, new DisplayMode(64, 64, 32), false, AntialiasMode.None, 0))
                using (Squawker squawker = factory.CreateSquawker(window))
                {
                    var s = new Serializer();
                    s.RegisterCustomDeserializer(FontRenderer.CreateDeserializer(dis, true));
                    var textures = new TextureFactory(dis);
                    s.RegisterCustomDeserializer((IGenericDeserializer)textures);
                    s.RegisterCustomDeserializer((ITreeDeserializer)textures);
                    s.RegisterCustomDeserializer((IGenericDeserializer)new SoundFactory(squawker));
                    UnambiguousShadowType.CreateShadowTexture(dis);

                    var app = Blank<App>();
                    typeof(GenericApp).GetProperty("Serializer").SetValue(app, s, null);
                    typeof(GenericApp).GetProperty("Display").SetValue(app, dis, null);
                    typeof(App).GetProperty("Rand").SetValue(app, new CurranRand(1), null);
                    var assets = Blank<Assets>();
                    var rulesFile = new TreeFile(Constants.RulesFile);
                    assets.Rules = s.TreeDeserialize<RulesContents>(rulesFile);
                    // The serializer reads only the first of two members sharing an alias, so the
                    // shadow tile sets (alias "Tiles", as the tile sets) are filled here until it
                    // reads both.
                    var layerNodes = (Parent)rulesFile.FindAtPath("Terrain/Layers");
                    for (int i = 0; i < layerNodes.Count; i++)
                        if (assets.Rules.Terrain.Layers[i].ShadowTiles == null)
                            typeof(TerrainLayerRules).GetField("ShadowTiles").SetValue(assets.Rules.Terrain.Layers[i],
                                s.TreeDeserialize<TileSet<GeneralShadowType>>(((Group)layerNodes[i])["Tiles"]));
                    typeof(App).GetProperty("Assets").SetValue(app, assets, null);
                    test(s, app);
                }
            }
            finally
            {
                window.Close();
            }
        }

        static T Blank<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        /// <summary>
        /// A mode that adds players and otherwise leaves the game alone.
        /// </summary>
        class SpawnlessMode : IServerMode
        {
            IServerGame game;

            public void StartGame(IServerGame game, INode modeSettingsNode) { this.game = game; }
            public byte[] GetInitData() { return new byte[0]; }
            public void ReceiveClientModeMessage(byte[] message, int client) { }
            public void ReceiveSpawnRequest(int client, int player) { }
            public void ReceiveRespawnRequest(int client, int tankID) { }
            public void SpawnNewPlayer(int owner, string name, Color color, int player, int team, int preferredTank)
            {
                game.CreateNewPlayer(player, owner, name, color, team, false, preferredTank);
            }
            public void SpawnAIPlayer(IBot bot, string name, Color color, int team, int preferredTank) { }
            public bool VerifyDoodadCollect(ITank tank, IDoodad doodad) { return true; }
            public int ModifyDamage(int damage, int victimTank, int sourceTank, int sourcePlayer, int sourceTeam) { return damage; }
            public void Update() { }
            public void OnTankKilled(ITank tank, bool killedByZero) { }
            public void OnPlayerKilled(int player, int team, int sourcePlayer, int sourceTeam, Vector loc) { }
            public void OnDoodadCollected(ITank tank, IDoodad doodad) { }
            public bool ForceRandomTanks { get { return false; } }
            public bool LockTeams { get { return false; } }
            public bool DisallowInitTeamSelect { get { return false; } }
            public int PlayerLimit { get { return 0; } }
            public object ModeInfo { get { return null; } }
        }
    }
}
