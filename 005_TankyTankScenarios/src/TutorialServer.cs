/*
 * Runs a scripted tutorial match on the server, driven by plain string commands from clients that
 * spawn tanks, bot-driven drones or a powerup, hurt the user, or start the final phase. Until the
 * final phase, the user's tank cannot die: damage to it is capped, and any death respawns it at
 * spawn team 1, with userTankID following the new tank. The final phase kills the user's tank,
 * zeroes its score, spawns an instructor bot and hands deaths back to the base rules.
 */
using System;
using System.Drawing;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling.Geometry.Dim2;
using TankyTank.Modes;
using TankyTank.AI;
using TankyTank.AIBots;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;

namespace TankyTank.Scenarios
{
    public class TutorialServer : BaseServer
    {
        /// <summary>
        /// Configuration subtrees given to each CustomBehaviorBot, one for drones and one for the
        /// instructor.
        /// </summary>
        private readonly INode droneNode;
        private readonly INode instructorNode;
        private readonly string dronePlayerName;
        private readonly string instructorPlayerName;
        /// <summary>
        /// UniqueID of the user's current tank; replaced on every respawn so later lookups reach
        /// the live tank.
        /// </summary>
        private int userTankID;
        /// <summary>
        /// Set once by the final-phase command and never cleared; switches death and damage
        /// handling to the base rules.
        /// </summary>
        private bool finalPhase;


        public TutorialServer(TreeFile file, Serializer ser)
            : base(file, ser)
        {
            droneNode = file.FindAtPath("Drone");
            instructorNode = file.FindAtPath("Instructor");
            dronePlayerName = ser.TreeDeserialize<string>(file, "DronePlayerName");
            instructorPlayerName = ser.TreeDeserialize<string>(file, "InstructorPlayerName");
        }


        public override void SpawnNewPlayer(int owner, string name, Color color,
                                            int player, int team, int preferredTank)
        {
            // The preferred tank is ignored, so the user always gets type 0 at the team-1 spawn
            // point.
            int type = 0;
            game.CreateNewPlayer(player, owner, name, color, team, false, 0);
            TankPos pos = findSpawnLoc(1);
            userTankID = game.SpawnNewTank(type, owner, color, player, team, pos);
        }


        public override void ReceiveClientModeMessage(byte[] message, int client)
        {
            string text = ser.BinaryDeserialize<string>(message);

            // Unrecognized commands are ignored.
            switch (text)
            {
                case "maketank0": specialMakeTank(0); break;
                case "maketank2": specialMakeTank(2); break;
                case "makedrone0": specialMakeDrone(0); break;
                case "makedrone2": specialMakeDrone(2); break;
                case "makepowerup": specialMakePowerup(); break;
                case "finalphase": specialFinalPhase(); break;
                case "damageuser": specialDamageUser(); break;
            }
        }


        public override void OnTankKilled(ITank tank, bool killedByZero)
        {
            // Before the final phase, deaths of tanks other than the user's are not passed to the
            // base handler.
            if (!finalPhase)
            {
                if (tank.UniqueID == userTankID)
                    userTankID = game.RespawnTank(tank, 0, findSpawnLoc(1));
            }
            else
            {
                base.OnTankKilled(tank, killedByZero);
            }
        }


        public override int ModifyDamage(int damage, int victimTank,
                                         int sourceTank, int sourcePlayer, int sourceTeam)
        {
            damage = base.ModifyDamage(damage, victimTank, sourceTank, sourcePlayer, sourceTeam);

            // Caps damage so the user keeps at least 1000 health, so with 5000 health a 4500 hit
            // becomes min(4500, 4000) = 4000, leaving 1000.
            if ((victimTank == userTankID) && !finalPhase)
                return Math.Min(damage, game.Tanks[userTankID].Health - 1000);
            else
                return damage;
        }


        protected override bool wasScenarioCompleted()
        {
            // Reports completion whenever the base asks.
            return true;
        }


        private TankPos findSpawnLoc(int num)
        {
            // Uses the first matching spawn doodad in enumeration order; the new tank faces the
            // user's tank if one exists, otherwise a fixed angle of pi.
            foreach (IDoodad doodad in game.Doodads)
            {
                if (doodad.Rules.SpawnPoint && (doodad.Rules.SpawnTeam == num))
                {
                    Direction dir = game.Tanks.Exists(userTankID) ?
                                    doodad.Location.DirectionTo(game.Tanks[userTankID].Location) :
                                    new Direction(Math.PI);

                    return new TankPos(doodad.Location, Vector.Zero, dir, 0, doodad.Location);
                }
            }
            throw new ApplicationException("Unable to find spawn point " + num + ".");
        }


        private Vector findPowerupSpawnLoc()
        {
            foreach (IDoodad doodad in game.Doodads)
            {
                // Powerups use the first spawn doodad of team 8.
                if (doodad.Rules.SpawnPoint && (doodad.Rules.SpawnTeam == 8))
                    return doodad.Location;
            }
            throw new ApplicationException("Unable to find spawn point 2.");
        }


        private void specialMakeTank(int type)
        {
            TankPos pos = findSpawnLoc(2);
            game.SpawnNewTank(type, game.Owner, Color.White, 0, 0, pos);
        }


        private void specialMakeDrone(int type)
        {
            // A random player ID gives each drone its own player entry.
            int player = game.Rand.Int32();
            game.CreateNewPlayer(player, game.Owner, dronePlayerName, Color.White, 0, true, type);

            TankPos pos = findSpawnLoc(3);
            int tank = game.SpawnNewTank(type, game.Owner, Color.White, player, 0, pos);

            IBot bot = new CustomBehaviorBot(game, droneNode, ser);
            game.AttachAIBot(tank, bot);
        }


        private void specialMakePowerup()
        {
            int dis = StringHasher.Instance.GetPortableHash("Firepower");
            Vector loc = findPowerupSpawnLoc();
            game.SpawnNewDoodad(dis, loc, false, 0, 1.0, 0);
        }


        private void specialFinalPhase()
        {
            // Set before the user's tank is destroyed, so any damage or death handling this
            // triggers takes the final-phase branch instead of capping or respawning.
            finalPhase = true;

            ITank tank = game.Tanks[userTankID];
            game.DamageTank(tank.UniqueID, tank.Health, 0.0,
                            0, 0, Vector.Zero);

            game.SetPlayerScore(tank.Player, 0);
            
            int player = game.Rand.Int32();
            int disabledTank = 4;
            Color instructorColor = Color.Red;
            game.CreateNewPlayer(player, game.Owner, instructorPlayerName, instructorColor, 0, true, disabledTank);

            // Unlike the other spawns, the position comes from the base class rather than from a
            // spawn doodad.
            TankPos pos = getNewTankPos(player, 0, disabledTank);
            int tank2 = game.SpawnNewTank(disabledTank, game.Owner, instructorColor, player, 0, pos);

            IBot bot = new CustomBehaviorBot(game, instructorNode, ser);
            game.AttachAIBot(tank2, bot);
        }


        private void specialDamageUser()
        {
            // Routed through ModifyDamage so the 1000-health floor still applies before the final
            // phase.
            int dmg = ModifyDamage(1, userTankID, 0, 0, 0);

            game.DamageTank(userTankID, dmg, 0,
                            0, 0, Vector.Zero);
        }


        protected override int getNewTankType(int player, int team, bool forceRandom)
        {
            // When the player is unknown or its preferred tank is -1, a random type is drawn from
            // the rule set's tank range.
            if (game.Players.Exists(player) && (game.GetPreferredTank(player) != -1))
                return game.GetPreferredTank(player);
            else
                return game.Rand.Int32(0, (game.Rules.Tanks.Length - 1));
        }
    }
}
