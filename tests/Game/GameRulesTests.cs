/*
 * Covers players, teams, hits and tank rules in deathmatch games started through GameRun.Play. Its
 * steps run once per frame, and a step that returns false is retried on the next frame. This lets
 * a step wait until the client has heard of a change made on the server. Locals such as game and
 * me are captured by the first step and shared by the later ones. ParseTank turns the SmallTank
 * text into TankRules, which the damage, serialization and hashing tests use.
 */
using System;
using System.Drawing;
using Halfling.Geometry.Dim2;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;
using TankyTank.Game.Bullets;
using TankyTank.Game.Players;
using TankyTank.Game.Tanks;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The game's rules for players, teams and hits, in deathmatch games of the shipped data
    /// started as the host dialog starts one.
    /// </summary>
    [Collection("SDL window")]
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

        /// <summary>
        /// Parses the text into a fresh tree and deserializes its "Tank" node. The quoted strings,
        /// such as "90d", are converted by the Serializer.
        /// </summary>
        static TankRules ParseTank(Serializer s, string text)
        {
            var tree = new TreeFile();
            tree.LocalChildren.Add(text);
            return s.TreeDeserialize<TankRules>(tree, "Tank");
        }

        [Fact]
        public void PlayersJoinAndLeaveThroughTheManagerAndTheClientsHearOfIt()
        {
            // Stays null until the first step hosts the game, which returns true only once a
            // Runner exists.
            Runner game = null;
            GameRun.Play(
                app => (game = app.Host("DM", "Arena", 2, "")) != null,
                app =>
                {
                    ServerGame server = game.Server;
                    ((IServerGame)server).CreateNewPlayer(7, server.Owner, "Bob", Color.Blue, 2, true, 1);
                    // The two players are the host's own player and Bob. The human count of 1
                    // shows that Bob counts as an AI player.
                    Assert.Equal(2, server.Players.Count);
                    Assert.Equal(1, server.Players.GetHumanCount());
                    Assert.True(server.Players.ExistsNamed("Bob"));
                    Assert.Equal(1, ((IServerGame)server).GetPreferredTank(7));
                    // Joining with an id that is already taken (7) throws.
                    Assert.Throws<InvalidOperationException>(() => server.Players.Join(new PlayerInit(7, 0, "Again", Color.White, 0, false)));
                    return true;
                },
                app =>
                {
                    // Returns false until the server's news reaches the client, which makes the
                    // step retry on the next frame.
                    if (!game.Client.Players.Exists(7))
                        return false;
                    Assert.Equal("Bob", game.Client.Players[7].Name);
                    Assert.True(game.Client.Players[7].IsAI);

                    // The init data carries the counters, so a joining client rebuilds the same
                    // standings.
                    ServerGame server = game.Server;
                    ((TankyTank.Modes.IGame)server).AddKill(7, 2);
                    PlayerInit[] inits = server.Players.GetInitData();
                    // The init data lists the host first and then Bob. Bob's Kills of 1 comes from
                    // the AddKill call.
                    Assert.Equal(new[] { game.Client.PlayerID, 7 }, Array.ConvertAll(inits, i => i.PlayerID));
                    Assert.Equal(1, inits[1].Kills);

                    server.Players.Leave(7);
                    Assert.False(server.Players.Exists(7));
                    Assert.False(server.Players.ExistsNamed("Bob"));
                    // Leaving a second time throws, because id 7 is already gone.
                    Assert.Throws<InvalidOperationException>(() => server.Players.Leave(7));
                    return true;
                },
                app => !game.Client.Players.Exists(7));
        }

        [Fact]
        public void TankHitOnFrontAndRearArmour()
        {
            GameRun.Play(app =>
            {
                // The small tank (front armour 2, sides 1.5, rear 1) stands in for the first tank.
                app.Rules.Tanks[0] = ParseTank(app.Serializer, SmallTank);
                ServerGame server = app.Host("DM", "Arena", 0, "").Server;
                var pos = new TankPos(new Vector(100, 100), Vector.Zero, new Direction(0), 0.0, new Vector(200, 100));
                ServerTank tank = server.Tanks[server.SpawnNewTank(0, server.Owner, Color.Red, 0, 0, pos)];
                BulletRules bullet = tank.Rules.Turrets[0].Bullet;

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
                // Health 100 - 25 - 50 = 25.
                Assert.Equal(25, tank.Health);
                return true;
            });
        }

        [Fact]
        public void ServerAppliesTeamChangeAndPreferredTank()
        {
            Runner game = null;
            // Read in the second step and used by the later steps to find this player.
            int me = 0;
            GameRun.Play(
                app => (game = app.Host("DM", "Arena", 2, "")) != null,
                app =>
                {
                    me = game.Client.PlayerID;
                    // Team 2 and preferred tank 0. The next step waits until the client sees team
                    // 2.
                    game.Client.SendPlayerTeamUpdate(new PlayerTeamUpdate(me, 2));
                    game.Client.SendPreferredTankUpdate(new PreferredTankUpdate(me, 0));
                    return true;
                },
                // Applied and passed back to the client.
                app => game.Client.Players[me].Team == 2,
                app =>
                {
                    Assert.Equal(2, game.Server.Players[me].Team);
                    Assert.Equal(0, ((IServerGame)game.Server).GetPreferredTank(me));

                    // A team the game does not have is refused.
                    game.Client.SendPlayerTeamUpdate(new PlayerTeamUpdate(me, 3));
                    // Flushes the client's queued messages so the server's own Update reads them
                    // at once. Team 3 is beyond the game's two teams, so that Update throws and
                    // the team stays 2.
                    game.Client.Messenger.SendMessages();
                    Assert.Throws<InvalidOperationException>(() => game.Server.Update());
                    Assert.Equal(2, game.Server.Players[me].Team);

                    // The next step waits for the tank this request spawns.
                    game.Client.SendSpawnRequest(new SpawnRequest(me));
                    return true;
                },
                app =>
                {
                    // The player's own tank changes team.
                    if (game.Client.UserTank == null)
                        return false;
                    // The last step waits until both the client's copy and the server's copy of
                    // the tank show team 1.
                    game.Client.SendTankTeamUpdate(new TankTeamUpdate(game.Client.UserTank.UniqueID, 1));
                    return true;
                },
                app => game.Client.UserTank.Team == 1 && game.Server.Tanks[game.Client.UserTank.UniqueID].Team == 1);
        }

        [Fact]
        public void SmallTankRulesRoundTripThroughATreeAndHashTheirRules()
        {
            var s = new Serializer();
            var h = new PortableHasher();
            TankRules tank = ParseTank(s, SmallTank);
            // The squared range is 400 × 400 = 160000.
            Assert.Equal(400.0 * 400.0, tank.RadarRangeSquared);
            Assert.Equal(FireButton.MouseLeft, tank.Turrets[0].FireButton);
            // SmallTank sets no Burst, yet it reads back as 1.
            Assert.Equal(1, tank.Turrets[0].Burst);

            var tree = new TreeFile();
            // Serializes into a new tree under "Tank" and reads it back, checking values of
            // several kinds.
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
    }
}
