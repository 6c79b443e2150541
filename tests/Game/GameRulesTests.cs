using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Halfling.Geometry.Dim2;
using Halfling.Network;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank;
using TankyTank.AI;
using TankyTank.Game;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Players;
using TankyTank.Game.Tanks;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    public class GameRulesTests
    {
        /// <summary>
        /// A one-turret tank: front armour 2, sides 1.5, rear 1, with 90 degree front and rear arcs,
        /// firing 50-damage bullets. Effects and graphics are placeholders.
        /// </summary>
        const string SmallTank = @"Tank {
            Name = ""Scout""; Radius = ""10""; TileCollisionRadius = ""8""; RadarRange = ""400"";
            ViewScale { X = ""800""; Y = ""600""; }
            Combat { MaxHealth = ""100""; MaxAmmo = ""20""; FrontArmor = ""2""; SideArmor = ""1.5""; RearArmor = ""1""; TopArmor = ""1""; FrontArc = ""90d""; RearArc = ""90d""; }
            Movement { Acceleration = ""0.2""; ReverseAcceleration = ""0.1""; MaxVelocity = ""4""; Friction = ""0.05""; MovingRotAcceleration = ""0.01"";
                StandingRotAcceleration = ""0.02""; MaxRotVelocity = ""0.1""; RotFriction = ""0.1""; TankCollisionFriction = ""0.5"";
                DoodadCollisionFriction = ""0.5""; TileCollisionFriction = ""0.5""; }
            Turrets = [ {
                Bullet { Radius = ""2""; Velocity = ""8""; RotVelocity = ""0""; Range = ""300""; MinRange = ""0""; Damage = ""50""; AreaOfEffect = ""0"";
                    AreaDamageFactor = ""0""; Graphics; ImpactEffects; }
                FireButton = MouseLeft; FireInterval = ""30""; Ammo = ""1""; Arc = ""360d""; Direction { Radians = ""0""; }
                TurretOffset { X = ""0""; Y = ""0""; } BulletOffset { X = ""12""; Y = ""0""; } Sounds; Graphics;
            } ];
            DeathEffect; Graphics;
        }";

        static TankRules ParseTank(Serializer s, string text)
        {
            var tree = new TreeFile();
            tree.LocalChildren.Add(text);
            return s.TreeDeserialize<TankRules>(tree, "Tank");
        }

        static void Set(object target, string field, object value)
        {
            Type t = target.GetType();
            FieldInfo f = null;
            for (; f == null && t != null; t = t.BaseType)
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(target, value);
        }

        static T Blank<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        /// <summary>
        /// A server game on an in-process messenger, with no map content and a mode that only
        /// passes new players on. Its finalizer is suppressed, since the blank map cannot be
        /// disposed.
        /// </summary>
        static ServerGame MakeServer(Serializer s, Messenger messenger)
        {
            var app = Blank<App>();
            typeof(Halfling.Application.Bases.GenericApp).GetProperty("Serializer").SetValue(app, s, null);

            var rules = Blank<RulesContents>();
            Set(rules, "Tanks", new[] { ParseTank(s, SmallTank) });
            var general = Blank<GeneralRules>();
            Set(general, "MaxGooLevel", 1.0);
            Set(general, "UpdatesPerSecond", 60);
            Set(rules, "General", general);
            Set(rules, "Network", Blank<NetworkRules>());

            var map = Blank<Map>();
            Set(map, "doodads", new System.Collections.Generic.List<MapDoodad>());
            Set(map, "roofs", new System.Collections.Generic.List<MapRoof>());

            var server = new ServerGame(app, Blank<Runner>(), messenger, null, TransmitMode.Latest, rules, map, "test",
                "Test Game", 3, new PassMode(), "Pass", null);
            GC.SuppressFinalize(server);
            return server;
        }

        static void Pump(params Messenger[] messengers)
        {
            for (int i = 0; i < 3; i++)
                foreach (Messenger m in messengers)
                    m.SendReceiveMessages();
        }

        static void Send(Serializer s, Channel channel, params object[] objs)
        {
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            foreach (object o in objs)
                s.BinarySerialize(writer, o);
            channel.SendMessage(buffer.ToArray());
        }

        static BinaryReader Receive(Serializer s, Channel channel, CriticalUpdateType expected)
        {
            Assert.True(channel.QueuedMessageCount > 0, "Nothing arrived for " + expected + ".");
            var reader = new BinaryReader(new MemoryStream(channel.DequeueMessage()));
            Assert.Equal(expected, (CriticalUpdateType)s.BinaryDeserialize(reader, typeof(CriticalUpdateType)));
            return reader;
        }

        /// <summary>
        /// Sets up a server with the client's own player on it, fully connected, and the client's
        /// end of the critical update channel.
        /// </summary>
        static ServerGame Connect(Serializer s, out Messenger serverMes, out Messenger clientMes, out ClientChannel channel)
        {
            serverMes = new Messenger();
            clientMes = new Messenger();
            ServerGame server = MakeServer(s, serverMes);
            Client toServer = clientMes.ConnectTo(serverMes);
            ((IServerGame)server).CreateNewPlayer(clientMes.UniqueID, clientMes.UniqueID, "Ann", Color.Red, 0, false, -1);
            server.SetClientConnectionStatus(clientMes.UniqueID, ServerGame.ClientConnectionStatus.FullyConnected);
            channel = toServer.OpenChannel(9, TransmitMode.Ordered, 100);
            Pump(serverMes, clientMes);
            return server;
        }

        [Fact]
        public void PlayersJoinAndLeaveThroughTheManagerAndTheClientsHearOfIt()
        {
            var s = new Serializer();
            Messenger serverMes, clientMes;
            ClientChannel channel;
            ServerGame server = Connect(s, out serverMes, out clientMes, out channel);
            int ann = clientMes.UniqueID;

            ((IServerGame)server).CreateNewPlayer(7, server.Owner, "Bob", Color.Blue, 2, true, 1);
            Pump(serverMes, clientMes);
            PlayerInit joined = s.BinaryDeserialize<PlayerInit>(Receive(s, channel, CriticalUpdateType.PlayerJoin));
            Assert.Equal(7, joined.PlayerID);
            Assert.Equal("Bob", joined.Name);
            Assert.True(joined.IsAI);

            Assert.Equal(2, server.Players.Count);
            Assert.Equal(1, server.Players.GetHumanCount());
            Assert.True(server.Players.ExistsNamed("Bob"));
            Assert.Equal(1, ((IServerGame)server).GetPreferredTank(7));
            Assert.Throws<InvalidOperationException>(() => server.Players.Join(new PlayerInit(7, 0, "Again", Color.White, 0, false)));

            // The init data carries the counters, so a client rebuilds the same standings.
            ((TankyTank.Modes.IGame)server).AddKill(7, 2);
            PlayerInit[] inits = server.Players.GetInitData();
            Assert.Equal(new[] { ann, 7 }, Array.ConvertAll(inits, i => i.PlayerID));
            Assert.Equal(1, inits[1].Kills);

            server.Players.Leave(7);
            Pump(serverMes, clientMes);
            Assert.Equal(7, s.BinaryDeserialize<int>(Receive(s, channel, CriticalUpdateType.PlayerLeave)));
            Assert.False(server.Players.Exists(7));
            Assert.False(server.Players.ExistsNamed("Bob"));
            Assert.Throws<InvalidOperationException>(() => server.Players.Leave(7));
        }

        [Fact]
        public void TankHitOnFrontAndRearArmour()
        {
            var s = new Serializer();
            Messenger serverMes, clientMes;
            ClientChannel channel;
            ServerGame server = Connect(s, out serverMes, out clientMes, out channel);
            var pos = new TankPos(new Vector(100, 100), Vector.Zero, new Direction(0), 0.0, new Vector(200, 100));
            int id = server.SpawnNewTank(0, server.Owner, Color.Red, clientMes.UniqueID, 0, pos);
            ServerTank tank = server.Tanks[id];
            BulletRules bullet = server.Rules.Tanks[0].Turrets[0].Bullet;

            // 50 damage: halved by the front armour, whole on the rear, divided by 1.5 on a side.
            int front = server.CalcTankDamage(tank, bullet, new Direction(0.3), 1.0, 1.0);
            int rear = server.CalcTankDamage(tank, bullet, new Direction(Math.PI - 0.3), 1.0, 1.0);
            Assert.Equal(25, front);
            Assert.Equal(50, rear);
            Assert.Equal(33, server.CalcTankDamage(tank, bullet, new Direction(Math.PI / 2), 1.0, 1.0));
            // A powerful shooter and an armoured victim scale the hit.
            Assert.Equal(50, server.CalcTankDamage(tank, bullet, new Direction(0), 4.0, 2.0));

            tank.Damage(front, 0.0, 0, 0, Vector.Zero);
            tank.Damage(rear, 0.0, 0, 0, Vector.Zero);
            Assert.Equal(25, tank.Health);
        }

        [Fact]
        public void ServerAppliesTeamChangeAndPreferredTank()
        {
            var s = new Serializer();
            Messenger serverMes, clientMes;
            ClientChannel channel;
            ServerGame server = Connect(s, out serverMes, out clientMes, out channel);
            int ann = clientMes.UniqueID;

            Send(s, channel, CriticalUpdateType.PlayerTeam, new PlayerTeamUpdate(ann, 2));
            Send(s, channel, CriticalUpdateType.PreferredTank, new PreferredTankUpdate(ann, 0));
            Pump(clientMes);
            server.Update();
            Pump(serverMes, clientMes);

            Assert.Equal(2, server.Players[ann].Team);
            Assert.Equal(0, server.Players[ann].PreferredTank);
            Assert.Equal(0, ((IServerGame)server).GetPreferredTank(ann));
            PlayerTeamUpdate echoed = s.BinaryDeserialize<PlayerTeamUpdate>(Receive(s, channel, CriticalUpdateType.PlayerTeam));
            Assert.Equal(ann, echoed.PlayerID);
            Assert.Equal(2, echoed.NewTeam);

            // A team the game does not have is refused.
            Send(s, channel, CriticalUpdateType.PlayerTeam, new PlayerTeamUpdate(ann, 3));
            Pump(clientMes);
            Assert.Throws<InvalidOperationException>(() => server.Update());
            Assert.Equal(2, server.Players[ann].Team);

            // A tank's own team change (its handler is called directly, since stepping the game
            // would move the tank over the blank map) is applied and passed on.
            var pos = new TankPos(new Vector(100, 100), Vector.Zero, new Direction(0), 0.0, new Vector(200, 100));
            int id = server.SpawnNewTank(0, ann, Color.Red, ann, 2, pos);
            var update = new MemoryStream(s.BinarySerialize(new TankTeamUpdate(id, 1)));
            typeof(ServerGame).GetMethod("handleTankTeamUpdate", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(server, new object[] { new BinaryReader(update), serverMes[ann] });
            Assert.Equal(1, server.Tanks[id].Team);
            Pump(serverMes, clientMes);
            Receive(s, channel, CriticalUpdateType.TankSpawn);
            Assert.Equal(1, s.BinaryDeserialize<TankTeamUpdate>(Receive(s, channel, CriticalUpdateType.TankTeam)).NewTeam);
        }

        [Fact]
        public void SmallTankRulesRoundTripThroughATreeAndHashTheirRules()
        {
            var s = new Serializer();
            var h = new PortableHasher();
            TankRules tank = ParseTank(s, SmallTank);
            Assert.Equal(400.0 * 400.0, tank.RadarRangeSquared);
            Assert.Equal(FireButton.MouseLeft, tank.Turrets[0].FireButton);
            Assert.Equal(1, tank.Turrets[0].Burst);

            var tree = new TreeFile();
            s.TreeSerialize(tree, "Tank", tank);
            TankRules back = s.TreeDeserialize<TankRules>(tree, "Tank");
            Assert.Equal("Scout", back.Name);
            Assert.Equal(2.0, back.Combat.FrontArmor);
            Assert.Equal(50, back.Turrets[0].Bullet.Damage);

            // The name is not part of the rules hash; armour and bullet damage are.
            Assert.Equal(h.GetPortableHash(tank), h.GetPortableHash(ParseTank(s, SmallTank.Replace("Scout", "Other"))));
            Assert.NotEqual(h.GetPortableHash(tank), h.GetPortableHash(ParseTank(s, SmallTank.Replace("FrontArmor = \"2\"", "FrontArmor = \"3\""))));
            Assert.NotEqual(h.GetPortableHash(tank), h.GetPortableHash(ParseTank(s, SmallTank.Replace("Damage = \"50\"", "Damage = \"60\""))));
        }

        /// <summary>
        /// A mode that adds new players and otherwise leaves the game alone.
        /// </summary>
        class PassMode : IServerMode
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
