/*
 * Client-side game-mode logic: a base mode that turns the mode settings into info-box text,
 * infoboard text, end-of-game text and sound, and minimap visibility for the local user, plus a
 * capture-the-flag mode built on it. Both load their texts, sounds and sprites from the tree file
 * in their constructors. StartGame has to run first, because it sets the game reference that
 * Update and the query and drawing methods read. The capture-the-flag mode keeps two maps from
 * flag-carrying tanks to interpolated positions. They are filled from the init packet and from
 * flag pickups, refreshed on each Update, pruned when a tank vanishes or a delivery message
 * arrives, and read when adding sprites and drawing the minimap.
 */
using System;
using System.Collections.Generic;
using TankyTank.Game;
using Halfling;
using Halfling.Serialization;
using Halfling.Interpolation;
using Halfling.Geometry.Dim2;
using Halfling.Audio;
using Halfling.Graphics;
using TankyTank.Game.Tanks;
using TankyTank.Game.Doodads;
using TankyTank.Game.Bullets;
using System.Diagnostics;

namespace TankyTank.Modes
{
    public class BaseClient : ModeBase, IClientMode
    {
        #region Fields
        /// <summary>
        /// Assigned in StartGame and null until then, so any member that reads it depends on
        /// StartGame having run.
        /// </summary>
        protected IClientGame game;

        /// <summary>
        /// Loaded once from the "Strings" node of the tree file; LivesRemainingFormat receives the
        /// remaining-lives count as its {0} argument.
        /// </summary>
        [AutoSerializable, DeserializeOnce]
        private class Strings
        {
            [Serial] public readonly string LivesLimitReached;
            [Serial] public readonly string ScoreLimitReached;
            [Serial] public readonly string TimeLimitReached;
            [Serial] public readonly string LivesRemainingFormat;
            [Serial] public readonly string CannotSpawnNoLives;
        }
        Strings strings;

        /// <summary>
        /// End-of-game effects from the "Sounds" node; a null entry makes GetEndText skip playback
        /// for that end.
        /// </summary>
        [AutoSerializable, DeserializeOnce]
        private class Sounds
        {
            [Serial] public readonly Effect TimeLimitReached;
            [Serial] public readonly Effect LivesLimitReached;
            [Serial] public readonly Effect ScoreLimitReached;
        }
        Sounds sounds;

        /// <summary>
        /// Latches to true after the first end sound, so later GetEndText calls return the text
        /// without starting the sound again.
        /// </summary>
        bool playingEndSound = false;
        #endregion

        #region Constructor
        public BaseClient(Halfling.TreeData.TreeFile file, Halfling.Serialization.Serializer ser)
            : base(file, ser)
        {
            strings = ser.TreeDeserialize<Strings>(file, "Strings");
            sounds = ser.TreeDeserialize<Sounds>(file, "Sounds");
        }
        #endregion

        #region Methods
        /// <summary>
        /// The settings arrive as the binary init payload and go to base.StartGame before the game
        /// reference is stored; the info box's OK button starts hidden.
        /// </summary>
        public virtual void StartGame(IClientGame game, byte[] initData)
        {
            ModeBaseSettings modeSettings = ser.BinaryDeserialize<ModeBaseSettings>(initData);
            base.StartGame(game, modeSettings);

            this.game = game;
            game.InfoBoxOkayVisible = false;
        }

        public virtual void ReceiveServerModeMessage(byte[] message) { }

        /// <summary>
        /// getInfoText has three outcomes: null leaves the info box as it is, an empty string hides
        /// it, and any other text shows it with that text.
        /// </summary>
        public override void Update()
        {
            base.Update();

            //Update info text
            string info = getInfoText();
            if (info != null)
                if (info != "")
                {
                    game.InfoBoxVisible = true;
                    game.InfoBoxText = info;
                }
                else
                {
                    game.InfoBoxVisible = false;
                }
        }

        public virtual void AddSprites() { }

        public virtual void DrawUI() { }

        public virtual void DrawMinimap() { }

        /// <summary>
        /// endID selects the limit that ended the game: 0 is lives, 1 is score and 2 is time; the
        /// matching sound plays at most once for the lifetime of this object.
        /// </summary>
        public virtual string GetEndText(GameEndCause cause, int endID)
        {
            //Determine the end text and sound
            Effect endSound = null;
            string endText;
            if (endID == 0)
            {
                endText = strings.LivesLimitReached;
                endSound = sounds.LivesLimitReached;
            }
            else if (endID == 1)
            {
                endText = strings.ScoreLimitReached;
                endSound = sounds.ScoreLimitReached;
            }
            else if (endID == 2)
            {
                endSound = sounds.TimeLimitReached;
                endText = strings.TimeLimitReached;
            }
            else
            {
                // Debug.Fail only interrupts debug builds; the exception that follows makes every
                // build stop here for an unknown ID.
                Debug.Fail("Unknown end ID '" + endID + "'.");
                throw new ApplicationException("Unknown end ID '" + endID + "'.");
            }

            // The sound flag is set only when a sound actually played, so an end with a null
            // effect does not block a later one.
            if (endSound != null && !playingEndSound)
            {
                game.PlaySound(endSound, true);
                playingEndSound = true;
            }

            return endText;
        }

        public virtual string GetInfoboardInstructions()
        {
            return instructions;
        }

        public virtual string GetInfoboardTextLeft()
        {
            // A disabled limit becomes 0, and 0 prints as "None", so an enabled limit of 0 reads
            // the same as a disabled one; LivesLimitEnable true with LivesLimit 5 gives "Lives
            // Limit: 5".
            int livesLimit = modeSettings.LivesLimitEnable ? modeSettings.LivesLimit : 0;
            int scoreLimit = modeSettings.ScoreLimitEnable ? modeSettings.ScoreLimit : 0;
            int timeLimit = modeSettings.TimeLimitEnable ? modeSettings.TimeLimit : 0;
            
            string livesText = "Lives Limit: " + (livesLimit != 0 ? livesLimit.ToString() : "None");
            string scoreText = "Score Limit: " + (scoreLimit != 0 ? scoreLimit.ToString() : "None");
            string timeText = "Time Limit: " + (timeLimit != 0 ? timeLimit.ToString() : "None");
            string forceTanksText = "Random Tanks: " + 
                (modeSettings.ForceRandomTanks ? "Yes" : "No");
            string respawnText = "Respawn Delay: "
                + modeSettings.RespawnDelay + " sec.";

            // Lines are joined with "\n" in a fixed order (lives, score, time, respawn, random
            // tanks), which CTFClient appends to.
            return livesText + "\n"
                + scoreText + "\n"
                + timeText + "\n"
                + respawnText + "\n"
                + forceTanksText;
        }

        public virtual string GetInfoboardTextRight()
        {
            string killText = "Kill Points: " + modeSettings.KillPoints;
            string deathText = "Death Points: " + modeSettings.DeathPoints;
            string oopsText = "Oops Points: " + modeSettings.OopsPoints;

            return killText + "\n"
                + deathText + "\n"
                + oopsText;
        }

        public virtual void OnInfoBoxOkayClicked() { }

        /// <summary>
        /// Checks run in order and the first match decides: invisibility can hide even a teammate,
        /// teammates are then always shown, then an unrestricted minimap shows everything, and
        /// otherwise the radar rules apply.
        /// </summary>
        public virtual bool ShouldDrawMinimapTank(ITank tank)
        {
            // An invisible tank is shown only to a user on the same nonzero team; team 0 never
            // counts as shared, so an invisible team-0 tank is hidden even from another team-0
            // user.
            if (tank.Invisibility != TankInvisibility.None)
            {
                if (tank.Team == 0 || tank.Team != game.UserPlayer.Team)
                    return false;
            }

            if (tank.Team != 0 && tank.Team == game.UserPlayer.Team)
                return true;

            if (UnrestrictedMinimap)
                return true;

            // Squared distance is compared with squared radar range, which avoids a square root:
            // with RadarRangeSquared 400, a tank 20 units away is in range and one 21 units away
            // (441) is not; the point must also not be radar-blocked by roofs. With no user tank,
            // nothing passes this step.
            if (game.UserTank != null)
                if (tank.Location.DistanceSquaredTo(game.UserTank.Location) <= game.UserTank.Rules.RadarRangeSquared)
                    if (!game.Roofs.PointIsRadarBlocked(tank.Location))
                        return true;
            return false;            
        }

        /// <summary>
        /// Same order as ShouldDrawMinimapTank, but bullets have no invisibility; instead, bullets
        /// whose rules disable radar display are rejected before any team or range check.
        /// </summary>
        public virtual bool ShouldDrawMinimapBullet(IBullet bullet)
        {
            if (!bullet.Rules.ShowOnRadar)
                return false;

            if (bullet.Team != 0 && bullet.Team == game.UserPlayer.Team)
                return true;

            if (UnrestrictedMinimap)
                return true;

            if (game.UserTank != null)
                if (bullet.Location.DistanceSquaredTo(game.UserTank.Location) <= game.UserTank.Rules.RadarRangeSquared)
                    if (!game.Roofs.PointIsRadarBlocked(bullet.Location))
                        return true;
            return false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Scrolling the view is allowed only once the user can no longer spawn.
        /// </summary>
        public virtual bool AllowScrolling
        {
            get { return !CanSpawn; }
        }

        /// <summary>
        /// Always true without a lives limit; with LivesLimit 3, a player with 2 deaths can spawn
        /// and one with 3 cannot.
        /// </summary>
        public virtual bool CanSpawn
        {
            get { return !modeSettings.LivesLimitEnable || game.UserPlayer.Deaths < modeSettings.LivesLimit; }
        }

        /// <summary>
        /// Once out of lives, the user sees every tank and bullet that passes the invisibility and
        /// radar-display checks, regardless of range.
        /// </summary>
        public virtual bool UnrestrictedMinimap
        {
            get { return !CanSpawn; }
        }

        /// <summary>
        /// Null signals that no time limit applies; otherwise it is the configured value.
        /// </summary>
        public virtual int? TimeLimit
        {
            get
            {
                if (modeSettings.TimeLimitEnable)
                    return modeSettings.TimeLimit;
                return null;
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Remaining lives subtract the tank currently alive: LivesLimit 3 with 1 death gives 1
        /// while a tank is alive and 2 while waiting to spawn. Without a lives limit it returns
        /// null, so Update leaves the info box untouched.
        /// </summary>
        virtual protected string getInfoText()
        {
            if (modeSettings.LivesLimitEnable)
                if (CanSpawn)
                    return string.Format(strings.LivesRemainingFormat, 
                        modeSettings.LivesLimit - game.UserPlayer.Deaths - (game.UserTank == null ? 0 : 1));
                else
                    return strings.CannotSpawnNoLives;
            else
                return null;
        }
        #endregion
    }

    /// <summary>
    /// Capture-the-flag client: it tracks which tanks carry each flag so their flags can be drawn
    /// on the tank and on the minimap, and it announces captures, rescues and deliveries with
    /// messages, sounds and points.
    /// </summary>
    public class CTFClient : BaseClient
    {
        #region Fields
        /// <summary>
        /// These nested types are separate from BaseClient's private ones; base methods keep using
        /// their own instances, which are read from the same "Strings" and "Sounds" nodes.
        /// </summary>
        [AutoSerializable, DeserializeOnce]
        private class Strings
        {
            [Serial] public readonly string FriendlyFlagCaptured;
            [Serial] public readonly string FriendlyFlagDelivered;
            [Serial] public readonly string FriendlyFlagRescued;
            [Serial] public readonly string EnemyFlagCaptured;
            [Serial] public readonly string EnemyFlagDelivered;
            [Serial] public readonly string EnemyFlagRescued;
        }
        Strings strings;

        [AutoSerializable, DeserializeOnce]
        private class Graphics
        {
            [Serial] public readonly Sprite Team1Flag;
            [Serial] public readonly Sprite Team2Flag;
            [Serial] public readonly Sprite Team1RP;
            [Serial] public readonly Sprite Team2RP;
        }
        Graphics graphics;

        [AutoSerializable, DeserializeOnce]
        private class Sounds
        {
            [Serial] public readonly Effect FriendlyFlagCaptured;
            [Serial] public readonly Effect FriendlyFlagDelivered;
            [Serial] public readonly Effect FriendlyFlagRescued;
            [Serial] public readonly Effect EnemyFlagCaptured;
            [Serial] public readonly Effect EnemyFlagDelivered;
            [Serial] public readonly Effect EnemyFlagRescued;
        }
        Sounds sounds;

        /// <summary>
        /// Holds the smoothed position of a carrier, so the carried flag moves between updates
        /// instead of jumping.
        /// </summary>
        class FlaggedTankData
        {
            public TerpVector2D InterpolatedLoc;
        }

        /// <summary>
        /// Tanks carrying the doodad keyed CTFFlag1Key (and, in the next map, CTFFlag2Key); keys
        /// are tank objects, so the maps are pruned in Update when a tank no longer exists in the
        /// game.
        /// </summary>
        Dictionary<ITank, FlaggedTankData> tanksWithFlags1 = new Dictionary<ITank, FlaggedTankData>();
        Dictionary<ITank, FlaggedTankData> tanksWithFlags2 = new Dictionary<ITank, FlaggedTankData>();
        #endregion

        #region Constructor
        public CTFClient(Halfling.TreeData.TreeFile file, Halfling.Serialization.Serializer ser) 
            : base(file, ser)
        {
            strings = ser.TreeDeserialize<Strings>(file, "Strings");
            graphics = ser.TreeDeserialize<Graphics>(file, "Graphics");
            sounds = ser.TreeDeserialize<Sounds>(file, "Sounds");
        }
        #endregion

        #region Methods
        /// <summary>
        /// The game parameter is used here because this.game is only assigned inside
        /// base.StartGame, which runs last; Dictionary.Add throws if the packet lists the same tank
        /// twice in one list.
        /// </summary>
        public override void StartGame(IClientGame game, byte[] initData)
        {
            CTFInitData initPacket = ser.BinaryDeserialize<CTFInitData>(initData);

            foreach (int id in initPacket.TanksWithFlags1)
            {
                ITank tank = game.Tanks[id];
                FlaggedTankData data = new FlaggedTankData();
                data.InterpolatedLoc = new TerpVector2D(tank.Location);
                tanksWithFlags1.Add(tank, data);
            }
            foreach (int id in initPacket.TanksWithFlags2)
            {
                ITank tank = game.Tanks[id];
                FlaggedTankData data = new FlaggedTankData();
                data.InterpolatedLoc = new TerpVector2D(tank.Location);
                tanksWithFlags2.Add(tank, data);
            }

            base.StartGame(game, initPacket.BaseInitData);
        }

        /// <summary>
        /// Flags carried by tanks are drawn from the flag doodad's rules at the carrier's
        /// interpolated location for the current clock time.
        /// </summary>
        public override void AddSprites()
        {
            base.AddSprites();

            foreach (KeyValuePair<ITank, FlaggedTankData> kvp in tanksWithFlags1)
            {
                addFlagSpriteOnTank(game.Rules.Doodads[CTFServer.CTFFlag1Key],
                    kvp.Value.InterpolatedLoc.Interpolate(game.ClockTime));
            }
            foreach (KeyValuePair<ITank, FlaggedTankData> kvp in tanksWithFlags2)
            {
                addFlagSpriteOnTank(game.Rules.Doodads[CTFServer.CTFFlag2Key],
                    kvp.Value.InterpolatedLoc.Interpolate(game.ClockTime));
            }
        }

        /// <summary>
        /// Flags and RP doodads lying in the world are drawn by their rule key; carried flags are
        /// not in game.Doodads, so they are drawn separately at their carriers' interpolated
        /// locations.
        /// </summary>
        public override void DrawMinimap()
        {
            base.DrawMinimap();

            foreach (IDoodad doodad in game.Doodads)
            {
                int key = game.Rules.Doodads.KeyOf(doodad.Rules);
                if (key == CTFServer.CTFFlag1Key)
                {
                    drawMinimapFlag(1, doodad.Location);
                }
                else if (key == CTFServer.CTFFlag2Key)
                {
                    drawMinimapFlag(2, doodad.Location);
                }
                else if (key == CTFServer.CTFReturn1Key)
                {
                    drawMinimapRP(1, doodad.Location);
                }
                else if (key == CTFServer.CTFReturn2Key)
                {
                    drawMinimapRP(2, doodad.Location);
                }
            }
            foreach (KeyValuePair<ITank, FlaggedTankData> kvp in tanksWithFlags1)
            {
                drawMinimapFlag(1, kvp.Value.InterpolatedLoc.Interpolate(game.ClockTime));
            }
            foreach (KeyValuePair<ITank, FlaggedTankData> kvp in tanksWithFlags2)
            {
                drawMinimapFlag(2, kvp.Value.InterpolatedLoc.Interpolate(game.ClockTime));
            }
        }

        /// <summary>
        /// Missing tanks are collected first and removed afterwards, because removing entries from
        /// a Dictionary while enumerating its keys throws InvalidOperationException.
        /// </summary>
        public override void Update()
        {
            base.Update();

            //Check whether any tanks have disappeared
            List<ITank> toRemove = new List<ITank>();
            foreach (ITank tank in tanksWithFlags1.Keys)
            {
                if (!game.Tanks.Exists(tank.UniqueID))
                {
                    toRemove.Add(tank);
                }
            }
            foreach (ITank tank in toRemove)
            {
                tanksWithFlags1.Remove(tank);
            }
            // The same list is reused for the second map, so it must be cleared before that map is
            // scanned.
            toRemove.Clear();
            foreach (ITank tank in tanksWithFlags2.Keys)
            {
                if (!game.Tanks.Exists(tank.UniqueID))
                {
                    toRemove.Add(tank);
                }
            }
            foreach (ITank tank in toRemove)
            {
                tanksWithFlags2.Remove(tank);
            }

            //Update the positions of the tanks with flags
            foreach (KeyValuePair<ITank, FlaggedTankData> kvp in tanksWithFlags1)
            {
                // Each carrier's current location is fed in with the current clock time and the
                // next update time; AddSprites and DrawMinimap read the value back with
                // Interpolate at the clock time.
                kvp.Value.InterpolatedLoc.SetValue(game.ClockTime, kvp.Key.Location, game.NextUpdateTime);
            }
            foreach (KeyValuePair<ITank, FlaggedTankData> kvp in tanksWithFlags2)
            {
                kvp.Value.InterpolatedLoc.SetValue(game.ClockTime, kvp.Key.Location, game.NextUpdateTime);
            }
        }

        /// <summary>
        /// Picking up a flag is a capture when the tank is on the opposing team (team 2 for flag 1,
        /// team 1 for flag 2) and a rescue for any other team; only a capture adds the tank to a
        /// carrier map, and Dictionary.Add throws if it is already listed there.
        /// </summary>
        public override void OnDoodadCollected(ITank tank, IDoodad doodad)
        {
            base.OnDoodadCollected(tank, doodad);

            if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFServer.CTFFlag1Key)
            {
                if (tank.Team == 2)
                {
                    FlaggedTankData data = new FlaggedTankData();
                    data.InterpolatedLoc = new TerpVector2D(tank.Location);
                    tanksWithFlags1.Add(tank, data);
                    
                    // The message and sound need the tank's player to exist, but the carrier entry
                    // above is added either way.
                    if (game.Players.Exists(tank.Player))
                    {
                        // When the capturer is on the user's team, the enemy's flag was taken, so
                        // the EnemyFlagCaptured text and sound are used; otherwise the user's own
                        // flag was taken.
                        if (game.UserPlayer.Team == tank.Team)
                        {
                            game.ShowMessage(string.Format(strings.EnemyFlagCaptured, 
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.EnemyFlagCaptured, true);
                        }
                        else
                        {
                            game.ShowMessage(string.Format(strings.FriendlyFlagCaptured,
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.FriendlyFlagCaptured, true);
                        }
                    }
                }
                else
                {
                    if (game.Players.Exists(tank.Player))
                    {
                        if (game.UserPlayer.Team == tank.Team)
                        {
                            game.ShowMessage(string.Format(strings.FriendlyFlagRescued,
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.FriendlyFlagRescued, true);
                        }
                        else
                        {
                            game.ShowMessage(string.Format(strings.EnemyFlagRescued,
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.EnemyFlagRescued, true);
                        }
                    }

                    // Rescue points are handled even when the tank's player no longer exists.
                    onFlagRescued(tank, doodad);
                }
            }
            else if (game.Rules.Doodads.KeyOf(doodad.Rules) == CTFServer.CTFFlag2Key)
            {
                // Mirrors the flag-1 branch with the teams swapped: a team-1 tank taking flag 2 is
                // a capture.
                if (tank.Team == 1)
                {
                    FlaggedTankData data = new FlaggedTankData();
                    data.InterpolatedLoc = new TerpVector2D(tank.Location);
                    tanksWithFlags2.Add(tank, data);

                    if (game.Players.Exists(tank.Player))
                    {
                        if (game.UserPlayer.Team == tank.Team)
                        {
                            game.ShowMessage(string.Format(strings.EnemyFlagCaptured,
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.EnemyFlagCaptured, true);
                        }
                        else
                        {
                            game.ShowMessage(string.Format(strings.FriendlyFlagCaptured,
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.FriendlyFlagCaptured, true);
                        }
                    }
                }
                else
                {
                    if (game.Players.Exists(tank.Player))
                    {
                        if (game.UserPlayer.Team == tank.Team)
                        {
                            game.ShowMessage(string.Format(strings.FriendlyFlagRescued, 
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.FriendlyFlagRescued, true);
                        }
                        else
                        {
                            game.ShowMessage(string.Format(strings.EnemyFlagRescued, 
                                game.Players[tank.Player].PrintedName), System.Drawing.Color.Magenta);

                            game.PlaySound(sounds.EnemyFlagRescued, true);
                        }
                    }

                    onFlagRescued(tank, doodad);
                }
            }
        }

        /// <summary>
        /// The message body is a single serialized tank ID; the tank is removed from both maps,
        /// since Remove returns false without throwing when it is absent, and points are awarded
        /// before the announcement.
        /// </summary>
        public override void ReceiveServerModeMessage(byte[] message)
        {
            base.ReceiveServerModeMessage(message);

            int tankID = ser.BinaryDeserialize<int>(message);
            ITank tank = game.Tanks[tankID];
            tanksWithFlags1.Remove(tank);
            tanksWithFlags2.Remove(tank);
            onFlagDelivered(tank);

            // A tank from another team delivering means the user's flag was taken home, so
            // FriendlyFlagDelivered is shown; the extra argument 2 is available to the format
            // strings as {1}.
            if (tank.Team != game.UserPlayer.Team)
            {
                game.ShowMessage(string.Format(strings.FriendlyFlagDelivered,
                    game.Players[tank.Player].PrintedName, 2), System.Drawing.Color.Magenta);

                game.PlaySound(sounds.FriendlyFlagDelivered, true);
            }
            else
            {
                game.ShowMessage(string.Format(strings.EnemyFlagDelivered, 
                    game.Players[tank.Player].PrintedName, 2), System.Drawing.Color.Magenta);

                game.PlaySound(sounds.EnemyFlagDelivered, true);
            }
        }

        /// <summary>
        /// Team lines are added only when game.Teams has entries, and the count shown is one less
        /// than the number of entries: 3 entries print "Teams: 2".
        /// </summary>
        public override string GetInfoboardTextLeft()
        {
            string baseInfo = base.GetInfoboardTextLeft();
            string teamInfo = null;

            if (game.Teams.Count > 0)
            {
                string teamsText = "Teams: " + (game.Teams.Count - 1);
                string lockText = "Lock Teams: " + (modeSettings.LockTeams ? "Yes" : "No");
                string ffText = "Friendly Fire: " + (modeSettings.FriendlyFire ? "Yes" : "No");

                teamInfo = "\n" + teamsText + "\n" + lockText + "\n" + ffText;
            }

            // When teamInfo stays null, string concatenation treats it as empty and the base text
            // is returned unchanged.
            return baseInfo + teamInfo;
        }

        /// <summary>
        /// Flag scoring values are appended below the base kill, death and oops lines.
        /// </summary>
        public override string GetInfoboardTextRight()
        {
            string baseInfo = base.GetInfoboardTextRight();

            string flagText = "Flag Points: " + modeSettings.FlagDeliveredPoints;
            string flagLostText = "Flag Lost Points: " + modeSettings.FlagLostPoints;
            string flagGottenText = "Flag Rescued Points: " + modeSettings.FlagRescuedPoints;

            return baseInfo + "\n"
                + flagText + "\n"
                + flagLostText + "\n"
                + flagGottenText;
        }
        #endregion

        #region Utilities
        //Facilitators:
        private void drawMinimapFlag(int team, Vector gameLoc)
        {
            // Only teams 1 and 2 have flag sprites; any other value throws ArgumentException.
            ISprite flag;
            if (team == 1)
                flag = graphics.Team1Flag;
            else if (team == 2)
                flag = graphics.Team2Flag;
            else throw new ArgumentException("team");

            game.DrawOnMinimap(flag, gameLoc, null);
        }

        /// <summary>
        /// RP markers follow the same team-to-sprite rule as drawMinimapFlag.
        /// </summary>
        private void drawMinimapRP(int team, Vector gameLoc)
        {
            ISprite sprite;
            if (team == 1)
                sprite = graphics.Team1RP;
            else if (team == 2)
                sprite = graphics.Team2RP;
            else throw new ArgumentException("team");

            game.DrawOnMinimap(sprite, gameLoc, null);
        }

        /// <summary>
        /// The carrier's player and team get FlagDeliveredPoints, and the other team gets
        /// FlagLostPoints with player 0. A tank not on team 1 charges team 1.
        /// </summary>
        virtual protected void onFlagDelivered(ITank tank)
        {
            game.AddPoints(tank.Player, tank.Team, modeSettings.FlagDeliveredPoints);
            if (tank.Team == 1)
                game.AddPoints(0, 2, modeSettings.FlagLostPoints);
            else
                game.AddPoints(0, 1, modeSettings.FlagLostPoints);

            // Users on the carrier's team see a green "+N"; everyone else sees FlagLostPoints in
            // red, printed with no added sign, so -5 shows as "-5". A value of 0 shows nothing.
            if (game.UserPlayer.Team == tank.Team)
            {
                if (modeSettings.FlagDeliveredPoints != 0)
                    game.CreateFloatingText("+" + modeSettings.FlagDeliveredPoints.ToString(), tank.Location, new IntColor(0, 255, 0));
            }
            else
            {
                if (modeSettings.FlagLostPoints != 0)
                    game.CreateFloatingText(modeSettings.FlagLostPoints.ToString(), tank.Location, new IntColor(255, 0, 0));
            }
        }

        /// <summary>
        /// Zero rescue points skips scoring and text; the floating text appears at the flag
        /// doodad's location, and only for the rescuer's teammates.
        /// </summary>
        virtual protected void onFlagRescued(ITank tank, IDoodad doodad)
        {
            //Add points for rescuing the flag
            if (modeSettings.FlagRescuedPoints != 0)
            {
                game.AddPoints(tank.Player, tank.Team, modeSettings.FlagRescuedPoints);
                if (tank.Team == game.UserPlayer.Team)
                    game.CreateFloatingText("+" + modeSettings.FlagRescuedPoints.ToString(), doodad.Location, new IntColor(0, 255, 0));
            }
        }

        /// <summary>
        /// Flags whose rules disable in-game drawing add nothing; otherwise every sprite of set 0
        /// is added with the frame chosen by its animation at the current clock time.
        /// </summary>
        private void addFlagSpriteOnTank(DoodadRules flagRules, Vector interpolatedLoc)
        {
            if (flagRules.DrawInGame)
            {
                foreach (DoodadSpriteRules spriteRules in flagRules.Graphics.DoodadSprites[0]) //Add all sprites from the 0th set
                {
                    int spriteFrame = spriteRules.Animation.GetFrame(game.ClockTime);
                    Sprite sprite = spriteRules.Animation.Frames[spriteFrame];

                    Rect spriteReg = new Rect();
                    spriteReg.Size = sprite.Size;
                    // The sprite offset is rotated by the flag's orientation, then the shadow
                    // offset is added unrotated: at location (10,10) with offset (1,0),
                    // orientation 0 and shadow offset (0,2), the center is (11,12).
                    spriteReg.Center = interpolatedLoc + spriteRules.Offset.Rotate(flagRules.Orientation)
                        + spriteRules.ShadowOffset;

                    Quad quadSprite = new Quad(spriteReg, spriteRules.DepthLevel.ToRenderable(),
                        0, 0, flagRules.Orientation, new Vector(0.5, 0.5), sprite.Color, sprite.Source);

                    game.AddSprite(quadSprite, sprite, spriteRules.DepthLevel);
                }
            }
        }
        #endregion
    }
}
