/*
 * Holds the player's saved preferences, filled by the Halfling auto-serializer, and repairs them
 * once loading ends. AfterAutoDeserialize snaps the color to a palette entry, clamps zoom and
 * replaces each missing nested object with an empty or file-loaded one, so none is left null. Zoom
 * is a percentage kept within 100 to 200 by ZoomIn and ZoomOut and read back by ZoomRatio, and the
 * class doubles as the GUI's volume controller through the effects volume.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Halfling;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Gui;

namespace TankyTank
{
    [AutoSerializable, DeserializeOnce]
    internal class Settings : IAutoDeserializable, Halfling.Gui.IVolumeController
    {
        [Serial, Optional("New Player")]
        public string PlayerName;
        [Serial, Optional]
        public Color PlayerColor;
        [Serial, Optional(-1)]
        public int PreferredTank;
        [Serial, Optional("")]
        public string ConnectToTarget;

        [Serial, Optional(false)]
        public bool RotateView;
        [Serial, Optional(Game.ViewStyle.Normal)]
        public Game.ViewStyle ViewStyle;
        [Serial, Optional(100)]
        public int Zoom;
        [Serial, Optional(true)]
        public bool HighDetail;
        [Serial, Optional(true)]
        public bool TerrainShadows;
        [Serial, Optional(true)]
        public bool ShowTracks;
        [Serial, Optional(true)]
        public bool ShowWreckage;
        [Serial, Optional(true)]
        public bool AnimateTeamCircles;
        [Serial, Optional(true)]
        public bool AnimateGui;
        [Serial, Optional(false)]
        public bool RotateMinimap;
        [Serial, Optional(true)]
        public bool MinimapTargetting;

        [Serial, Optional(100)]
        public int SfxVolume;
        [Serial, Optional(100)]
        public int MusicVolume;
        [Serial, Optional(100)]
        public int SpeechVolume;
        [Serial, Optional(true)]
        public bool CheckForUpdates;

        [Serial, Optional(true)]
        public bool ShowHud;
        [Serial, Optional(true)]
        public bool SmoothScrolling;
        [Serial, Optional(false)]
        public bool AutoSpawn;
        [Serial, Optional(10)]
        public int InfoboardDuration;

        [Serial, Optional]
        public HostDefaultSettings HostDefaults;
        [Serial, Optional]
        public List<string> CompletedScenarios;
        [Serial, Optional]
        public QuickmatchSettings Quickmatch;
        [Serial, Optional]
        public QuickmatchSettings Quickhost;

        #region IAutoDeserializable Members

        /// <summary>
        /// The order matters: BotDefaults and ModeDefaults are reached through HostDefaults, which
        /// must be non-null first.
        /// </summary>
        void IAutoDeserializable.AfterAutoDeserialize(Serializer s)
        {
            bool foundit = false;
            // Colors are compared by ToArgb because Color equality also compares names, so a
            // loaded value and a named palette entry with the same ARGB would not otherwise match;
            // a color outside Constants.AvailableColors becomes white.
            foreach (Color color in Constants.AvailableColors)
                if (color.ToArgb() == this.PlayerColor.ToArgb())
                {
                    foundit = true;
                    break;
                }
            if (!foundit)
                this.PlayerColor = Color.White;

            // Clamped to 100..200: a saved 250 becomes 200, and a saved 40 becomes 100.
            if (this.Zoom < 100)
                this.Zoom = 100;
            else if (this.Zoom > 200)
                this.Zoom = 200;

            if (this.HostDefaults == null)
                this.HostDefaults = s.TreeDeserialize<HostDefaultSettings>(new TreeFile());

            if (this.HostDefaults.BotDefaults == null)
                this.HostDefaults.BotDefaults = new List<BotDefaultSettings>();

            if (this.HostDefaults.ModeDefaults == null)
            {
                // ModeDefaults must be an INode, so an empty ModeDefaults{} child is added to a
                // new tree and that child is taken, giving an empty node rather than null.
                TreeFile tf = new TreeFile();
                tf.LocalChildren.Add("ModeDefaults{}");
                this.HostDefaults.ModeDefaults = tf["ModeDefaults"];
            }

            if (this.CompletedScenarios == null)
                this.CompletedScenarios = new List<string>();

            if (this.Quickmatch == null)
            {
                // Quickmatch and Quickhost share the QuickmatchSettings type; each is loaded from
                // its default file when that file exists, otherwise it is a plain new instance.
                if (System.IO.File.Exists(Constants.DefaultQuickmatchFile))
                {
                    TreeFile tf = new TreeFile(Constants.DefaultQuickmatchFile);
                    this.Quickmatch = s.TreeDeserialize<QuickmatchSettings>(tf);
                }
                else
                    this.Quickmatch = new QuickmatchSettings();
            }
            if (this.Quickhost == null)
            {
                if (System.IO.File.Exists(Constants.DefaultQuickhostFile))
                {
                    TreeFile tf = new TreeFile(Constants.DefaultQuickhostFile);
                    this.Quickhost = s.TreeDeserialize<QuickmatchSettings>(tf);
                }
                else
                    this.Quickhost = new QuickmatchSettings();
            }
        }

        #endregion

        [AutoSerializable]
        public class HostDefaultSettings
        {
            [Serial, Optional(0)]
            public int GameMode;
            [Serial, Optional("")]
            public string MapName;
            [Serial, Optional]
            public INode ModeDefaults;
            [Serial, Optional]
            public List<BotDefaultSettings> BotDefaults;
        }

        [AutoSerializable]
        public class BotDefaultSettings
        {
            [Serial, Optional(0)]
            public int Type;
            [Serial, Optional(-1)]
            public int Tank;
            [Serial, Optional(1)]
            public int Team;
        }

        public void ZoomIn()
        {
            // Steps of 10, capped at 200: 195 goes to 205 and is cut back to 200.
            this.Zoom += 10;
            if (this.Zoom > 200)
                this.Zoom = 200;
        }

        public void ZoomOut()
        {
            this.Zoom -= 10;
            if (this.Zoom < 100)
                this.Zoom = 100;
        }

        /// <summary>
        /// Turns the percentage into a scale factor: 150 gives 1.5.
        /// </summary>
        public double ZoomRatio { get { return this.Zoom / 100f; } }
        
        /// <summary>
        /// The GUI's volume is the effects volume, mapped through Constants.GetVolumeFactor.
        /// </summary>
        double Halfling.Gui.IVolumeController.Volume { get { return Constants.GetVolumeFactor(this.SfxVolume); } }
    }
}
