/*
 * Runs the server side of a match mode: it handles clients' spawn and respawn requests, queues
 * killed tanks for respawn, drops pickups on some kills, and ends the game when the lives, score
 * or time limits are met. StartGame must run first, because it stores the game and the
 * deserialized mode settings that every later method reads. Each Update call first advances the
 * respawn queue and then checks the lives, score and time limits, in that order. Spawning and
 * respawning share one path: getNewTankType picks the type, getNewTankPos finds a valid location,
 * and chooseBestSpawnDirection aims the tank. Many of these steps are virtual, so derived modes
 * can override them.
 */
using System;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling.Timing;
using System.Linq;
using TankyTank.Game;
using TankyTank.Game.Players;
using System.Collections.Generic;
using TankyTank.AI;
using System.Drawing;

namespace TankyTank.Modes
{
    /// <summary>
    /// Defines the server logic for the standard Classic mode.
    /// </summary>
    public class BaseServer : ModeBase, IServerMode
    {
        /// <summary>
        /// Set in StartGame; every other method reads it, so none of them may run before StartGame.
        /// </summary>
        protected IServerGame game;
        /// <summary>
        /// Killed tanks waiting to come back. An entry is removed only when its tank actually
        /// respawns, so a tank that never asks stays queued.
        /// </summary>
        protected List<TankRespawn> tankRespawns = new List<TankRespawn>();

        /// <summary>
        /// Time.MaxValue means the limit is not currently reached. Otherwise it holds the clock
        /// time when the limit was first seen, which starts the 0.5 s delay before the game ends.
        /// </summary>
        Time scoreLimitReachedTime = Time.MaxValue;
        Time livesLimitReachedTime = Time.MaxValue;

        /// <summary>
        /// Tracks one killed tank's respawn. The tank comes back only after Countdown reaches zero
        /// and Requested has been set by its owning client.
        /// </summary>
        protected class TankRespawn
        {
            public readonly ITank Tank;
            /// <summary>
            /// Decremented once per Update call, so the delay is counted in updates, not seconds.
            /// </summary>
            public int Countdown;
            /// <summary>
            /// Set by ReceiveSpawnRequest or ReceiveRespawnRequest. It may be set before or after
            /// the countdown ends.
            /// </summary>
            public bool Requested;

            public TankRespawn(ITank tank, int countdown)
            {
                Tank = tank;
                Countdown = countdown;
            }
        }

        public BaseServer(TreeFile file, Serializer ser) : base(file, ser) { }

        public virtual void StartGame(IServerGame game, INode modeSettingsNode)
        {
            // The mode settings arrive as a tree node and are deserialized here before being
            // handed to the base class.
            ModeBaseSettings modeSettings = ser.TreeDeserialize<ModeBaseSettings>(modeSettingsNode);
            
            base.StartGame(game, modeSettings);

            this.game = game;
        }

        public virtual byte[] GetInitData()
        {
            // Sends clients the same settings the server deserialized in StartGame, in binary
            // form.
            return ser.BinarySerialize(this.modeSettings);
        }

        public virtual void ReceiveClientModeMessage(byte[] message, int client) { }

        public virtual void ReceiveSpawnRequest(int client, int player)
        {
            // Ownership is checked before anything else, so a client cannot spawn a player it does
            // not own.
            if (game.Players[player].Owner != client)
                throw new ApplicationException("The specified player is not owned by the specified client.");

            // A player out of lives gets no response at all, not even the respawn flag on a queued
            // tank.
            if (CanSpawn(player))
            {
                //Check if tank already awaiting respawn, same behavior as normal respawn request in that case.
                foreach (var respawn in tankRespawns)
                    if (respawn.Tank.Player == player)
                    {
                        // The queued tank's owner is checked as well, because it may differ from
                        // the player's current owner.
                        if (respawn.Tank.Owner != client)
                            throw new ApplicationException("The specified player is not owned by the specified client.");

                        respawn.Requested = true;
                        return;
                    }

                //Check if tank already exists for this player.
                foreach (var tank in game.Tanks)
                    if (tank.Player == player)
                        return;

                // Team and color come from the player record, so the new tank matches the player's
                // settings.
                int team = game.Players[player].Team;
                Color color = game.Players[player].Color;
                int tankType = getNewTankType(player, team, false);
                TankPos pos = getNewTankPos(player, team, tankType);

                //This player never had a tank before, spawn a new player
                game.SpawnNewTank(tankType, client, color, player, team, pos);
            }
        }

        /// <summary>
        /// An unknown tank ID, or a tank that is not queued, is ignored without error.
        /// </summary>
        public virtual void ReceiveRespawnRequest(int client, int tankID)
        {
            foreach (var respawn in tankRespawns)
                if (respawn.Tank.UniqueID == tankID)
                {
                    if (respawn.Tank.Owner != client)
                        throw new ApplicationException("The specified tank is not owned by the specified client.");

                    respawn.Requested = true;
                    return;
                }
        }

        public virtual void SpawnNewPlayer(int owner, string name, Color color, int player, int team, int preferredTank)
        {
            game.CreateNewPlayer(player, owner, name, color, team, false, preferredTank);
        }

        public virtual void SpawnAIPlayer(IBot bot, string name, Color color, int team, int preferredTank)
        {
            // With no teams, every AI player is forced onto team 0, the team that friendly-fire
            // and spawn-point rules treat as unaffiliated.
            if (game.Teams.Count == 0)
                team = 0;

            // The player ID is a random number, not one chosen by a client.
            int player = game.Rand.Int32();
            // The AI player is owned by game.Owner and flagged as AI, and its tank is spawned at
            // once without waiting for a spawn request.
            game.CreateNewPlayer(player, game.Owner, name, color, team, true, preferredTank);

            int tankType = getNewTankType(player, team, false);
            TankPos pos = getNewTankPos(player, team, tankType);

            //This player never had a tank before, spawn a new player
            int tank = game.SpawnNewTank(tankType, game.Owner, color, player, team, pos);

            // The bot is attached to the tank ID returned by SpawnNewTank.
            game.AttachAIBot(tank, bot);
        }

        public override void Update()
        {
            base.Update();

            // The respawn queue is processed before the limit checks, so a tank that respawns this
            // update already counts as alive for them.
            respawnTanks();

            checkLivesLimit();
            checkScoreLimit();
            checkTimeLimit();
        }

        public override void OnTankKilled(ITank tank, bool killedByZero)
        {
            base.OnTankKilled(tank, killedByZero);

            // The tank is queued only if its player still exists and has lives left. The delay is
            // the base class's RespawnDelay.
            if (game.Players.Exists(tank.Player) && CanSpawn(tank.Player))
                tankRespawns.Add(new TankRespawn(tank, this.RespawnDelay));

            // A kill counted as killedByZero never drops a doodad. Otherwise one uniform roll
            // decides: with DoodadDropChance 0.25, a roll of 0.2 drops and 0.3 does not. A chance
            // of 0 skips the roll.
            if (!killedByZero && game.Rules.General.DoodadDropChance > 0 && game.Rand.Double(0, 1) <= game.Rules.General.DoodadDropChance)
            {
                // Returns a key into game.Rules.Doodads, not a position, and the lookup on the
                // next line depends on that.
                int index = pickDroppableDoodad();
                DoodadRules rules = game.Rules.Doodads[index];
                // The dropped doodad appears where the tank died, with a random sprite, scale and
                // orientation taken from its rules.
                game.SpawnNewDoodad(index, tank.Location, false,
                    rules.GetRandomSpriteIndex(game.Rand), rules.GetRandomScale(game.Rand), rules.GetRandomOrientation(game.Rand));
            }
        }

        public virtual bool VerifyDoodadCollect(ITank tank, IDoodad doodad)
        {
            // Allows every pickup; derived modes can override this to refuse some.
            return true;
        }

        public virtual int ModifyDamage(int damage, int victimTank, int sourceTank, int sourcePlayer, int sourceTeam)
        {
            // Only the victim's team is read from the tank. The attacker's team is supplied by the
            // caller.
            ITank victim = game.Tanks[victimTank];

            //Non-zero-team players on same team are immune to attack
            if (modeSettings.FriendlyFire == false && victim.Team != 0 && victim.Team == sourceTeam)
                return 0;

            // Everything else, including attacks by team 0 players or by other teams, keeps its
            // full damage.
            return damage;
        }

        public virtual bool CanSpawn(int player)
        {
            //Can't spawn if lives limit was already reached for this player
            return !modeSettings.LivesLimitEnable || game.Players[player].Deaths < modeSettings.LivesLimit;
        }

        void respawnTanks()
        {
            // Finished entries are collected and removed after the loop, because removing from
            // tankRespawns while enumerating it would throw.
            List<TankRespawn> removeList = new List<TankRespawn>();

            foreach (var respawn in tankRespawns)
            {
                if (respawn.Countdown <= 0)
                {
                    if (respawn.Requested)
                    {
                        removeList.Add(respawn);

                        // Team is read again at respawn time, so a team change made while the tank
                        // was dead takes effect.
                        int team = game.Players[respawn.Tank.Player].Team;

                        int tankType = getNewTankType(respawn.Tank.Player, team, false);

                        TankPos pos = getNewTankPos(respawn.Tank.Player, team, tankType);

                        // The existing tank object is reused rather than spawned again.
                        game.RespawnTank(respawn.Tank, tankType, pos);
                    }
                    //Don't bother with tanks that never requested a respawn.
                    //They stay out until the end of the match.
                }
                else
                {
                    respawn.Countdown--;
                }
            }

            foreach (var respawn in removeList)
                tankRespawns.Remove(respawn);
        }

        /// <summary>
        /// Decides whether a limit ending counts as ScenarioCompleted or as a normal mode end. The
        /// base mode always reports false.
        /// </summary>
        protected virtual bool wasScenarioCompleted()
        {
            return false;
        }

        protected virtual void checkLivesLimit()
        {
            bool endy = false;
            // Indexed by team number, so teams must be numbered 0 to 8.
            bool?[] teamInfo = new bool?[9];

            //True = still has potential to get more lives
            //False = has no more lives
            //Null = team maxed out on lives

            for (int i = 0; i < teamInfo.Length; i++)
                teamInfo[i] = null;

            //Tally up the status for players and teams
            int playersWithLives = 0;
            int playersWithoutLives = 0;

            foreach (var p in game.Players)
            {
                if (CanSpawn(p.UniqueID))
                {
                    playersWithLives++;
                    // A single player who can still spawn marks the whole team as true, and later
                    // players cannot reset it to false.
                    teamInfo[p.Team] = true;
                }
                else
                {
                    // The team is marked false only if no player with lives has been seen on it
                    // yet.
                    playersWithoutLives++;

                    if (teamInfo[p.Team] == null)
                        teamInfo[p.Team] = false;
                }
            }

            if (game.Teams.Count == 0)
            {
                //FFA mode

                if (playersWithLives <= 1 && playersWithoutLives > 0)
                    endy = true;
            }
            else
            {
                int teamsWithLives = 0;
                int teamsWithoutLives = 0;
                // In team mode the team 0 slot is counted too, so team 0 players act as one more
                // team.
                foreach (var team in teamInfo)
                {
                    if (team == true)
                        teamsWithLives++;
                    else if (team == false)
                        teamsWithoutLives++;
                }

                if (teamsWithLives <= 1 && teamsWithoutLives > 0)
                    endy = true;
            }

            if (endy)
            {
                if (this.livesLimitReachedTime == Time.MaxValue)
                    livesLimitReachedTime = game.ClockTime;

                //This is delayed by 0.5s to give tanks killed at the same time a chance to receive respawn requests.
                if (this.livesLimitReachedTime < game.ClockTime - new Time(0.5))
                    game.EndGame(wasScenarioCompleted() ? GameEndCause.ScenarioCompleted : GameEndCause.Mode, (int)EndID.LivesLimit);
            }
            else
                livesLimitReachedTime = Time.MaxValue;
        }

        protected virtual void checkScoreLimit()
        {
            if (modeSettings.ScoreLimitEnable)
            {
                bool endy = false;

                // teamScoreMatters is an override point. When it returns false, player scores are
                // compared even in team games.
                if (game.Teams.Count > 0 && teamScoreMatters())
                {
                    foreach (var team in game.Teams)
                    {
                        // Any team reaching the limit is enough. For example, with ScoreLimit 20,
                        // a team score of 20 ends the game after the 0.5 s delay.
                        if (team.Score >= modeSettings.ScoreLimit)
                            endy = true;
                    }
                }
                else
                {
                    foreach (var player in game.Players)
                    {
                        if (player.Score >= modeSettings.ScoreLimit)
                            endy = true;
                    }
                }

                if (endy)
                {
                    if (this.scoreLimitReachedTime == Time.MaxValue)
                        scoreLimitReachedTime = game.ClockTime;

                    //This is delayed by 0.5s to ally with limit lives end, purely cosmetic.
                    if (this.scoreLimitReachedTime < game.ClockTime - new Time(0.5))
                        game.EndGame(wasScenarioCompleted() ? GameEndCause.ScenarioCompleted : GameEndCause.Mode, (int)EndID.ScoreLimit);
                }
                else
                    scoreLimitReachedTime = Time.MaxValue;
            }
        }

        protected virtual bool teamScoreMatters()
        {
            return game.Teams.Count > 0;
        }

        protected virtual void checkTimeLimit()
        {
            // TimeLimit is in minutes: a value of 10 ends the game once ElapsedTime reaches 10
            // minutes. Unlike the other limits, this ends immediately with no delay.
            if (modeSettings.TimeLimitEnable && game.ElapsedTime >= (modeSettings.TimeLimit * Time.FromMinutes(1.0)))
                game.EndGame(wasScenarioCompleted() ? GameEndCause.ScenarioCompleted : GameEndCause.Mode, (int)EndID.TimeLimit);
        }

        protected virtual int getNewTankType(int player, int team, bool forceRandom)
        {
            // The preferred tank is used unless a random tank is forced by the argument or the
            // settings, the player no longer exists, or the preference is -1.
            if ((forceRandom == false) && modeSettings.ForceRandomTanks == false && game.Players.Exists(player) && game.GetPreferredTank(player) != -1)
                return game.GetPreferredTank(player);
            else
                return game.Rand.Int32(0, game.Rules.Tanks.Length - 1);
        }

        protected virtual TankPos getNewTankPos(int player, int team, int tankType)
        {
            List<IDoodad> spawns = new List<IDoodad>();

            // Team spawn points are used only for a nonzero team and only when teamSpawnsMatter
            // allows it.
            if (team != 0 && teamSpawnsMatter())
            {
                foreach (var doodad in game.Doodads)
                {
                    if (doodad.Rules.SpawnPoint && doodad.Rules.SpawnTeam == team)
                        spawns.Add(doodad);
                }
            }

            //Add spawns for team 0 cores
            if (spawns.Count == 0)
            {
                foreach (var doodad in game.Doodads)
                {
                    if (doodad.Rules.SpawnPoint && doodad.Rules.SpawnTeam == 0)
                        spawns.Add(doodad);
                }
            }

            Vector spawnLoc;

            if (spawns.Count > 0)
            {
                // Called only when spawns is non-empty, which chooseBestSpawnPoint requires.
                IDoodad spawnPoint = chooseBestSpawnPoint(spawns, team);

                do
                {
                    Direction spawnDir = game.Rand.Direction();
                    // The tank lands at a random distance from 0 to SpawnRadius, in a random
                    // direction from the spawn point. The draw repeats until isValidSpawnLoc
                    // accepts the location.
                    double spawnOffset = game.Rand.Double(0, spawnPoint.Rules.SpawnRadius);
                    spawnLoc = spawnPoint.Location + Vector.FromAngle(spawnDir) * spawnOffset;

                } while (!isValidSpawnLoc(spawnLoc, tankType));
            }
            else
            {
                do
                {
                    // With no spawn points, the location is drawn from the whole map, inset by the
                    // tank's collision radius on every side. This lets the circle fit inside the
                    // bounds, although tiles can still reject it.
                    double bigdaddy = game.Rules.Tanks[tankType].TileCollisionRadius;
                    spawnLoc = new Vector(game.Rand.Double(game.Map.BoundingRect.Left + bigdaddy, game.Map.BoundingRect.Right - bigdaddy),
                        game.Rand.Double(game.Map.BoundingRect.Top + bigdaddy, game.Map.BoundingRect.Bottom - bigdaddy));

                } while (!isValidSpawnLoc(spawnLoc, tankType));
            }

            // The spawn location is passed twice, with zero velocity and zero angle.
            return new TankPos(spawnLoc, Vector.Zero,
                chooseBestSpawnDirection(spawnLoc, team, tankType),
                Angle.Zero, spawnLoc);
        }

        protected virtual bool teamSpawnsMatter()
        {
            return true;
        }

        protected virtual IDoodad chooseBestSpawnPoint(List<IDoodad> spawnPoints, int team)
        {
            List<IDoodad> bestChoices = new List<IDoodad>();
            int leastTanks = int.MaxValue;

            foreach (var spawnPoint in spawnPoints)
            {
                int tanksNearby = 0;
                // Counts every tank inside the SpawnLogicProximity circle around the spawn point,
                // whatever its team.
                foreach (var tank in game.Tanks.FindIntersectsWith(new Circle(spawnPoint.Location, game.Rules.General.SpawnLogicProximity)))
                {
                    tanksNearby++;
                }

                // Ties are kept. For example, counts of 2, 0 and 0 leave the last two points, and
                // one of them is picked at random.
                if (tanksNearby < leastTanks)
                {
                    bestChoices = new List<IDoodad>();
                    bestChoices.Add(spawnPoint);
                    leastTanks = tanksNearby;
                }
                else if (tanksNearby == leastTanks)
                {
                    bestChoices.Add(spawnPoint);
                }
            }

            return bestChoices[game.Rand.Int32(0, bestChoices.Count - 1)];
        }

        protected virtual Direction chooseBestSpawnDirection(Vector spawnLoc, int team, int tankType)
        {
            ITank bestTank = null;
            double bestDistanceSquared = double.MaxValue;

            //Find closest enemy
            Circle detectCircle = new Circle(spawnLoc, game.Rules.Tanks[tankType].RadarRange);
            foreach (var tank in game.Tanks.FindIntersectsWith(detectCircle))
            {
                // Team 0 treats every tank as an enemy. Otherwise, tanks on the same team are
                // skipped.
                if ((team == 0 || team != tank.Team))
                {
                    // Squared distances keep the same order as real distances, so comparing them
                    // finds the nearest tank without square roots.
                    double distSquared = spawnLoc.DistanceSquaredTo(tank.Location);
                    if (distSquared < bestDistanceSquared)
                    {
                        bestTank = tank;
                        bestDistanceSquared = distSquared;
                    }
                }
            }

            //Found an enemy? Good.
            if (bestTank != null)
                return spawnLoc.DirectionTo(bestTank.Location);

            //Nope? Go to the center.
            return spawnLoc.DirectionTo(game.Map.BoundingRect.Center);
        }

        protected virtual bool isValidSpawnLoc(Vector loc, int tankType)
        {
            Circle spawnCircle = new Circle(loc,
                game.Rules.Tanks[tankType].TileCollisionRadius);

            // The whole collision circle must lie inside the map bounds, not just its center.
            if (!game.Map.BoundingRect.Contains(spawnCircle))
                return false;

            return game.Map.IsPassable(spawnCircle);
        }

        protected virtual int pickDroppableDoodad()
        {
            int index;

            do
            {
                // Indices are drawn at random until one lands on a droppable doodad. At least one
                // droppable doodad must exist for the loop to finish.
                index = game.Rand.Int32(0, game.Rules.Doodads.Count - 1);

            } while (!game.Rules.Doodads.GetAtIndex(index).Droppable);

            // The position is converted to the collection's key, which is what the Doodads indexer
            // and SpawnNewDoodad take in OnTankKilled.
            return game.Rules.Doodads.KeyOf(index);
        }
    }
}
