/*
 * Builds a game-mode settings menu from a serialized tree node with AutoMenu, then finds each
 * control by its tag and casts it to its concrete type. A config object decides, for every
 * setting, whether it is shown, whether it can be edited, its allowed range and, when it is
 * locked, the value it is fixed to. LoadSettings starts from the config's values, overlays
 * whatever the node stores, and copies only editable settings into the controls. SaveSettings
 * reads every control back into a new SettingsGuiSettings and serializes it. Handlers keep each
 * count scrollbar's Enabled state tied to its enable checkbox, and changes to teams or forced
 * random tanks are raised as TeamsChanged and AllowTankSelectionChanged.
 */
using System;
using System.Linq;
using Halfling.TreeData;
using Halfling.Serialization;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Gui;
using Halfling.Audio;
using Halfling.Cursors;

namespace TankyTank.Modes
{
    /// <summary>
    /// Settings menu whose controls come from a data-defined layout; the config passed to the
    /// constructor is applied once in configureGui and consulted again by LoadSettings and the
    /// change handlers.
    /// </summary>
    public class SettingsGui : ISettingsGui
    {
        #region Fields

        /// <summary>
        /// Only read by configureGui, where it hides the player limit controls unless it is true.
        /// </summary>
        protected readonly bool isMultiplayer;
        /// <summary>
        /// Read at construction, on every load and in every enable handler, so its Modifiable flags
        /// must stay the same for the life of this object.
        /// </summary>
        protected readonly SettingsGuiConfig config;

        /// <summary>
        /// Top of the control tree built from the node; exposed through Root.
        /// </summary>
        protected IGui root;
        protected CheckButton livesLimitEnable;
        protected Scrollbar livesLimit;
        protected CheckButton scoreLimitEnable;
        protected Scrollbar scoreLimit;
        protected CheckButton timeLimitEnable;
        protected Scrollbar timeLimit;
        protected CheckButton teamsEnable;
        protected Scrollbar teams;
        protected CheckButton teamsLock;
        protected CheckButton teamsFriendlyFire;
        protected CheckButton playerLimitEnable;
        protected Scrollbar playerLimit;
        protected CheckButton forceRandomTanks;
        protected Scrollbar respawnDelay;

        /// <summary>
        /// Only the points scrollbars have separate label controls here, so hiding a points setting
        /// also hides its label in configureGui.
        /// </summary>
        protected Label killPointsLabel;
        protected Scrollbar killPoints;
        protected Label deathPointsLabel;
        protected Scrollbar deathPoints;
        protected Label oopsPointsLabel;
        protected Scrollbar oopsPoints;
        protected Label flagDeliveredPointsLabel;
        protected Scrollbar flagDeliveredPoints;
        protected Label flagLostPointsLabel;
        protected Scrollbar flagLostPoints;
        protected Label flagRescuedPointsLabel;
        protected Scrollbar flagRescuedPoints;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the team checkbox or the team count scrollbar changes; listeners re-read
        /// Teams and AllowTeamSelection.
        /// </summary>
        public event EventHandler<EventArgs> TeamsChanged;

        /// <summary>
        /// Raised when the forced random tanks checkbox changes; listeners re-read
        /// AllowTankSelection.
        /// </summary>
        public event EventHandler<EventArgs> AllowTankSelectionChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor's mouse, keyboard, clock, cursor, sound and volume parameters are not
        /// used here; only node, ser, dis, guiRenderer, config and isMultiplayer reach the code
        /// below.
        /// </summary>
        public SettingsGui(
            INode node,
            Serializer ser,
            Display dis,
            Mouse mouse, Keyboard kb,
            Clock clock,
            CursorManager cm,
            Squawker squawker,
            IVolumeController volController,
            IGuiRenderer guiRenderer,
            SettingsGuiConfig config, bool isMultiplayer)
        {
            // Every tag below must exist in the node's layout with a matching control type; a
            // wrong type makes the cast throw InvalidCastException.
            AutoMenu menuRoot = new AutoMenu(ser, node, dis, guiRenderer);
            livesLimitEnable = (CheckButton)menuRoot.GetTaggedGui("liveslimitenable");
            livesLimit = (Scrollbar)menuRoot.GetTaggedGui("liveslimit");
            scoreLimitEnable = (CheckButton)menuRoot.GetTaggedGui("scorelimitenable");
            scoreLimit = (Scrollbar)menuRoot.GetTaggedGui("scorelimit");
            timeLimitEnable = (CheckButton)menuRoot.GetTaggedGui("timelimitenable");
            timeLimit = (Scrollbar)menuRoot.GetTaggedGui("timelimit");
            teamsEnable = (CheckButton)menuRoot.GetTaggedGui("teamsenable");
            teams = (Scrollbar)menuRoot.GetTaggedGui("teams");
            teamsLock = (CheckButton)menuRoot.GetTaggedGui("teamslock");
            teamsFriendlyFire = (CheckButton)menuRoot.GetTaggedGui("teamsfriendlyfire");
            playerLimitEnable = (CheckButton)menuRoot.GetTaggedGui("playerlimitenable");
            playerLimit = (Scrollbar)menuRoot.GetTaggedGui("playerlimit");
            forceRandomTanks = (CheckButton)menuRoot.GetTaggedGui("forcerandomtanks");
            respawnDelay = (Scrollbar)menuRoot.GetTaggedGui("respawndelay");

            killPointsLabel = (Label)menuRoot.GetTaggedGui("killpointslabel");
            killPoints = (Scrollbar)menuRoot.GetTaggedGui("killpoints");
            deathPointsLabel = (Label)menuRoot.GetTaggedGui("deathpointslabel");
            deathPoints = (Scrollbar)menuRoot.GetTaggedGui("deathpoints");
            oopsPointsLabel = (Label)menuRoot.GetTaggedGui("oopspointslabel");
            oopsPoints = (Scrollbar)menuRoot.GetTaggedGui("oopspoints");
            flagDeliveredPointsLabel = (Label)menuRoot.GetTaggedGui("flagdeliveredpointslabel");
            flagDeliveredPoints = (Scrollbar)menuRoot.GetTaggedGui("flagdeliveredpoints");
            flagLostPointsLabel = (Label)menuRoot.GetTaggedGui("flaglostpointslabel");
            flagLostPoints = (Scrollbar)menuRoot.GetTaggedGui("flaglostpoints");
            flagRescuedPointsLabel = (Label)menuRoot.GetTaggedGui("flagrescuedpointslabel");
            flagRescuedPoints = (Scrollbar)menuRoot.GetTaggedGui("flagrescuedpoints");

            // Only the enable checkboxes, the team count and forced random tanks get handlers; the
            // points and respawn scrollbars have no dependent state to update.
            livesLimitEnable.SelectedChanged += onLivesLimitEnableChanged;
            scoreLimitEnable.SelectedChanged += onScoreLimitEnableChanged;
            timeLimitEnable.SelectedChanged += onTimeLimitEnableChanged;
            teamsEnable.SelectedChanged += onTeamsEnableChanged;
            teams.ValueChanged += onTeamsChanged;
            playerLimitEnable.SelectedChanged += onPlayerLimitEnableChanged;
            forceRandomTanks.SelectedChanged += onForceRandomTanksChanged;

            // The root is kept with no parent so whoever reads Root can place it.
            this.root = menuRoot.Root;
            this.root.SettableParent = null;

            // These two fields are assigned before configureGui, which reads both; calling it
            // earlier would dereference a null config.
            this.config = config;
            this.isMultiplayer = isMultiplayer;

            configureGui();
        }

        #endregion

        #region ISettingsGui Members

        /// <summary>
        /// Defaults are copied from config first, so any field the node does not store keeps the
        /// config value after TreeFill.
        /// </summary>
        public virtual void LoadSettings(INode node, Serializer ser)
        {
            SettingsGuiSettings defaultSettings = new SettingsGuiSettings();

            defaultSettings.LivesLimitEnable = config.LivesLimitOnValue;
            defaultSettings.LivesLimit = config.LivesLimitCountValue;
            defaultSettings.ScoreLimitEnable = config.ScoreLimitOnValue;
            defaultSettings.ScoreLimit = config.ScoreLimitCountValue;
            defaultSettings.TimeLimitEnable = config.TimeLimitOnValue;
            defaultSettings.TimeLimit = config.TimeLimitCountValue;
            defaultSettings.TeamsEnable = config.TeamsOnValue;
            defaultSettings.Teams = config.TeamsCountValue;
            defaultSettings.LockTeams = config.TeamsLockValue;
            defaultSettings.FriendlyFire = config.TeamsFriendlyFireValue;
            defaultSettings.PlayerLimitEnable = config.PlayerLimitOnValue;
            defaultSettings.PlayerLimit = config.PlayerLimitCountValue;
            defaultSettings.ForceRandomTanks = config.ForceRandomTanksValue;
            defaultSettings.RespawnDelay = config.RespawnDelayValue;
            defaultSettings.KillPoints = config.KillPointsValue;
            defaultSettings.DeathPoints = config.DeathPointsValue;
            defaultSettings.OopsPoints = config.OopsPointsValue;
            defaultSettings.FlagDeliveredPoints = config.FlagDeliveredPointsValue;
            defaultSettings.FlagLostPoints = config.FlagLostPointsValue;
            defaultSettings.FlagRescuedPoints = config.FlagRescuedPointsValue;
            
            // Values stored in the node replace the matching defaults; the controls are not
            // touched until the checks below.
            ser.TreeFill(defaultSettings, node, false);

            // Only editable settings are copied into controls; a locked one keeps the value
            // configureGui forced. For example, with TeamsCountModifiable false and a stored Teams
            // of 5, the team scrollbar keeps config.TeamsCountValue. Visibility is not checked, so
            // a hidden but editable setting still loads. configureGui does not run again, so count
            // scrollbar enablement after this depends on the SelectedChanged handlers.
            if (config.LivesLimitOnModifiable)
            {
                livesLimitEnable.Selected = defaultSettings.LivesLimitEnable;
            }

            if (config.LivesLimitCountModifiable)
            {
                livesLimit.Value = defaultSettings.LivesLimit;
            }

            if (config.ScoreLimitOnModifiable)
            {
                scoreLimitEnable.Selected = defaultSettings.ScoreLimitEnable;
            }

            if (config.ScoreLimitCountModifiable)
            {
                scoreLimit.Value = defaultSettings.ScoreLimit;
            }

            if (config.TimeLimitOnModifiable)
            {
                timeLimitEnable.Selected = defaultSettings.TimeLimitEnable;
            }

            if (config.TimeLimitCountModifiable)
            {
                timeLimit.Value = defaultSettings.TimeLimit;
            }

            if (config.TeamsOnModifiable)
            {
                teamsEnable.Selected = defaultSettings.TeamsEnable;
            }

            if (config.TeamsCountModifiable)
            {
                teams.Value = defaultSettings.Teams;
            }

            if (config.TeamsLockModifiable)
            {
                teamsLock.Selected = defaultSettings.LockTeams;
            }

            if (config.TeamsFriendlyFireModifiable)
            {
                teamsFriendlyFire.Selected = defaultSettings.FriendlyFire;
            }

            if (config.PlayerLimitOnModifiable)
            {
                playerLimitEnable.Selected = defaultSettings.PlayerLimitEnable;
            }

            if (config.PlayerLimitCountModifiable)
            {
                playerLimit.Value = defaultSettings.PlayerLimit;
            }

            if (config.ForceRandomTanksModifiable)
            {
                forceRandomTanks.Selected = defaultSettings.ForceRandomTanks;
            }

            if (config.RespawnDelayModifiable)
            {
                respawnDelay.Value = defaultSettings.RespawnDelay;
            }

            if (config.KillPointsModifiable)
            {
                killPoints.Value = defaultSettings.KillPoints;
            }

            if (config.DeathPointsModifiable)
            {
                deathPoints.Value = defaultSettings.DeathPoints;
            }

            if (config.OopsPointsModifiable)
            {
                oopsPoints.Value = defaultSettings.OopsPoints;
            }

            if (config.FlagDeliveredPointsModifiable)
            {
                flagDeliveredPoints.Value = defaultSettings.FlagDeliveredPoints;
            }

            if (config.FlagLostPointsModifiable)
            {
                flagLostPoints.Value = defaultSettings.FlagLostPoints;
            }

            if (config.FlagRescuedPointsModifiable)
            {
                flagRescuedPoints.Value = defaultSettings.FlagRescuedPoints;
            }
        }

        /// <summary>
        /// Every control is written, editable or not, shown or not, into a fresh object, so nothing
        /// previously stored in the node survives except through these values.
        /// </summary>
        public virtual void SaveSettings(INode node, Serializer ser)
        {
            SettingsGuiSettings settings = new SettingsGuiSettings();
            settings.LivesLimitEnable = livesLimitEnable.Selected;
            // The count is saved even when its enable box is off; lives limit 5 with the box
            // cleared saves LivesLimitEnable false and LivesLimit 5.
            settings.LivesLimit = livesLimit.Value;
            settings.ScoreLimitEnable = scoreLimitEnable.Selected;
            settings.ScoreLimit = scoreLimit.Value;
            settings.TimeLimitEnable = timeLimitEnable.Selected;
            settings.TimeLimit = timeLimit.Value;
            settings.TeamsEnable = teamsEnable.Selected;
            settings.Teams = teams.Value;
            settings.PlayerLimitEnable = playerLimitEnable.Selected;
            settings.PlayerLimit = playerLimit.Value;
            settings.LockTeams = teamsLock.Selected;
            settings.FriendlyFire = teamsFriendlyFire.Selected;
            settings.ForceRandomTanks = forceRandomTanks.Selected;
            settings.RespawnDelay = respawnDelay.Value;
            settings.KillPoints = killPoints.Value;
            settings.DeathPoints = deathPoints.Value;
            settings.OopsPoints = oopsPoints.Value;
            settings.FlagDeliveredPoints = flagDeliveredPoints.Value;
            settings.FlagLostPoints = flagLostPoints.Value;
            settings.FlagRescuedPoints = flagRescuedPoints.Value;

            ser.TreeSerialize(node, settings);
        }

        public virtual IGui Root
        {
            get
            {
                return root;
            }
        }

        /// <summary>
        /// Zero stands for teams switched off. Teams enabled with the scrollbar at 4 gives 4; teams
        /// disabled gives 0 whatever the scrollbar shows.
        /// </summary>
        public virtual int Teams
        {
            get
            {
                if (teamsEnable.Selected)
                {
                    return teams.Value;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Tank choice is allowed exactly when random tanks are not forced.
        /// </summary>
        public virtual bool AllowTankSelection
        {
            get
            {
                return !forceRandomTanks.Selected;
            }
        }

        /// <summary>
        /// Needs both a nonzero Teams and the config flag; with teams disabled this is false even
        /// if config.AllowTeamSelection is true.
        /// </summary>
        public virtual bool AllowTeamSelection
        {
            get 
            { 
                return Teams > 0 && config.AllowTeamSelection; 
            }
        }

        #endregion

        #region Private Functions
        
        /// <summary>
        /// Runs once from the constructor: visibility first, then for each setting its Enabled
        /// state, range and, when locked, its fixed value.
        /// </summary>
        private void configureGui()
        {
            // Configure visibility.
            livesLimitEnable.Visible = config.LivesLimitVisible;
            livesLimit.Visible = config.LivesLimitVisible;
            scoreLimitEnable.Visible = config.ScoreLimitVisible;
            scoreLimit.Visible = config.ScoreLimitVisible;
            timeLimitEnable.Visible = config.TimeLimitVisible;
            timeLimit.Visible = config.TimeLimitVisible;
            // The player limit is shown only in multiplayer, even when config asks for it.
            playerLimitEnable.Visible = config.PlayerLimitVisible && isMultiplayer;
            playerLimit.Visible = config.PlayerLimitVisible && isMultiplayer;
            teamsEnable.Visible = config.TeamsVisible;
            teams.Visible = config.TeamsVisible;
            teamsLock.Visible = config.TeamsVisible;
            teamsFriendlyFire.Visible = config.TeamsVisible;
            forceRandomTanks.Visible = config.ForceRandomTanksVisible;
            respawnDelay.Visible = config.RespawnDelayVisible;
            killPointsLabel.Visible = config.KillPointsVisible;
            killPoints.Visible = config.KillPointsVisible;
            deathPointsLabel.Visible = config.DeathPointsVisible;
            deathPoints.Visible = config.DeathPointsVisible;
            oopsPointsLabel.Visible = config.OopsPointsVisible;
            oopsPoints.Visible = config.OopsPointsVisible;
            flagDeliveredPointsLabel.Visible = config.FlagDeliveredPointsVisible;
            flagDeliveredPoints.Visible = config.FlagDeliveredPointsVisible;
            flagLostPointsLabel.Visible = config.FlagLostPointsVisible;
            flagLostPoints.Visible = config.FlagLostPointsVisible;
            flagRescuedPointsLabel.Visible = config.FlagRescuedPointsVisible;
            flagRescuedPoints.Visible = config.FlagRescuedPointsVisible;
            
            // Configure Enable state and values.
            livesLimitEnable.Enabled = config.LivesLimitOnModifiable;
            // The locked checkbox value is set before the count scrollbar below reads Selected, so
            // a lives limit locked off also disables the count scrollbar even when the count
            // itself is editable.
            if (!config.LivesLimitOnModifiable)
            {
                livesLimitEnable.Selected = config.LivesLimitOnValue;
            }

            livesLimit.Enabled = config.LivesLimitCountModifiable && livesLimitEnable.Selected;
            // The range is assigned before any forced Value, so a fixed value is set with the
            // configured bounds already in place.
            livesLimit.MinValue = config.LivesLimitCountMinValue;
            livesLimit.MaxValue = config.LivesLimitCountMaxValue;
            if (!config.LivesLimitCountModifiable)
            {
                livesLimit.Value = config.LivesLimitCountValue;
            }

            scoreLimitEnable.Enabled = config.ScoreLimitOnModifiable;
            if (!config.ScoreLimitOnModifiable)
            {
                scoreLimitEnable.Selected = config.ScoreLimitOnValue;
            }

            scoreLimit.Enabled = config.ScoreLimitCountModifiable && scoreLimitEnable.Selected;
            scoreLimit.MinValue = config.ScoreLimitCountMinValue;
            scoreLimit.MaxValue = config.ScoreLimitCountMaxValue;
            if (!config.ScoreLimitCountModifiable)
            {
                scoreLimit.Value = config.ScoreLimitCountValue;
            }

            timeLimitEnable.Enabled = config.TimeLimitOnModifiable;
            if (!config.TimeLimitOnModifiable)
            {
                timeLimitEnable.Selected = config.TimeLimitOnValue;
            }

            timeLimit.Enabled = config.TimeLimitCountModifiable && timeLimitEnable.Selected;
            timeLimit.MinValue = config.TimeLimitCountMinValue;
            timeLimit.MaxValue = config.TimeLimitCountMaxValue;
            if (!config.TimeLimitCountModifiable)
            {
                timeLimit.Value = config.TimeLimitCountValue;
            }

            playerLimitEnable.Enabled = config.PlayerLimitOnModifiable;
            if (!config.PlayerLimitOnModifiable)
            {
                playerLimitEnable.Selected = config.PlayerLimitOnValue;
            }

            playerLimit.Enabled = config.PlayerLimitCountModifiable && playerLimitEnable.Selected;
            playerLimit.MinValue = config.PlayerLimitCountMinValue;
            playerLimit.MaxValue = config.PlayerLimitCountMaxValue;
            if (!config.PlayerLimitCountModifiable)
            {
                playerLimit.Value = config.PlayerLimitCountValue;
            }

            teamsEnable.Enabled = config.TeamsOnModifiable;
            if (!config.TeamsOnModifiable)
            {
                teamsEnable.Selected = config.TeamsOnValue;
            }

            teams.Enabled = config.TeamsCountModifiable && teamsEnable.Selected;
            teams.MinValue = config.TeamsCountMinValue;
            // The team count maximum is capped at 8: a configured maximum of 12 becomes 8, while 4
            // stays 4.
            teams.MaxValue = Math.Min(config.TeamsCountMaxValue, 8);
            if (!config.TeamsCountModifiable)
            {
                teams.Value = config.TeamsCountValue;
            }

            // Lock and friendly fire depend on the team checkbox just like the team count, so with
            // teams off all three are disabled.
            teamsLock.Enabled = config.TeamsLockModifiable && teamsEnable.Selected;
            if (!config.TeamsLockModifiable)
            {
                teamsLock.Selected = config.TeamsLockValue;
            }

            teamsFriendlyFire.Enabled = config.TeamsFriendlyFireModifiable && teamsEnable.Selected;
            if (!config.TeamsFriendlyFireModifiable)
            {
                teamsFriendlyFire.Selected = config.TeamsFriendlyFireValue;
            }

            // Forced random tanks has no paired scrollbar, so only its own Enabled state and
            // locked value are set.
            forceRandomTanks.Enabled = config.ForceRandomTanksModifiable;
            if (!config.ForceRandomTanksModifiable)
            {
                forceRandomTanks.Selected = config.ForceRandomTanksValue;
            }

            // Respawn delay and the points scrollbars have no enable checkbox; their Enabled state
            // depends only on the Modifiable flag.
            respawnDelay.Enabled = config.RespawnDelayModifiable;
            respawnDelay.MinValue = config.RespawnDelayMinValue;
            respawnDelay.MaxValue = config.RespawnDelayMaxValue;
            if (!config.RespawnDelayModifiable)
            {
                respawnDelay.Value = config.RespawnDelayValue;
            }

            killPoints.Enabled = config.KillPointsModifiable;
            killPoints.MinValue = config.KillPointsMinValue;
            killPoints.MaxValue = config.KillPointsMaxValue;
            if (!config.KillPointsModifiable)
            {
                killPoints.Value = config.KillPointsValue;
            }

            deathPoints.Enabled = config.DeathPointsModifiable;
            deathPoints.MinValue = config.DeathPointsMinValue;
            deathPoints.MaxValue = config.DeathPointsMaxValue;
            if (!config.DeathPointsModifiable)
            {
                deathPoints.Value = config.DeathPointsValue;
            }

            oopsPoints.Enabled = config.OopsPointsModifiable;
            oopsPoints.MinValue = config.OopsPointsMinValue;
            oopsPoints.MaxValue = config.OopsPointsMaxValue;
            if (!config.OopsPointsModifiable)
            {
                oopsPoints.Value = config.OopsPointsValue;
            }

            flagDeliveredPoints.Enabled = config.FlagDeliveredPointsModifiable;
            flagDeliveredPoints.MinValue = config.FlagDeliveredPointsMinValue;
            flagDeliveredPoints.MaxValue = config.FlagDeliveredPointsMaxValue;
            if (!config.FlagDeliveredPointsModifiable)
            {
                flagDeliveredPoints.Value = config.FlagDeliveredPointsValue;
            }

            flagLostPoints.Enabled = config.FlagLostPointsModifiable;
            flagLostPoints.MinValue = config.FlagLostPointsMinValue;
            flagLostPoints.MaxValue = config.FlagLostPointsMaxValue;
            if (!config.FlagLostPointsModifiable)
            {
                flagLostPoints.Value = config.FlagLostPointsValue;
            }

            flagRescuedPoints.Enabled = config.FlagRescuedPointsModifiable;
            flagRescuedPoints.MinValue = config.FlagRescuedPointsMinValue;
            flagRescuedPoints.MaxValue = config.FlagRescuedPointsMaxValue;
            if (!config.FlagRescuedPointsModifiable)
            {
                flagRescuedPoints.Value = config.FlagRescuedPointsValue;
            }
        }

        #endregion

        #region Event Handler Functions

        /// <summary>
        /// Each handler recomputes Enabled from the checkbox and the config flag instead of
        /// toggling, so a locked count stays disabled even when its box is ticked.
        /// </summary>
        private void onLivesLimitEnableChanged(object sender, EventArgs e)
        {
            livesLimit.Enabled = livesLimitEnable.Selected && config.LivesLimitCountModifiable;
        }

        private void onScoreLimitEnableChanged(object sender, EventArgs e)
        {
            scoreLimit.Enabled = scoreLimitEnable.Selected && config.ScoreLimitCountModifiable;
        }

        private void onTimeLimitEnableChanged(object sender, EventArgs e)
        {
            timeLimit.Enabled = timeLimitEnable.Selected && config.TimeLimitCountModifiable;
        }

        /// <summary>
        /// Switching teams on or off changes Teams between 0 and the scrollbar value, so listeners
        /// are notified after the three team controls are updated.
        /// </summary>
        private void onTeamsEnableChanged(object sender, EventArgs e)
        {
            teams.Enabled = teamsEnable.Selected && config.TeamsCountModifiable;
            teamsLock.Enabled = teamsEnable.Selected && config.TeamsLockModifiable;
            teamsFriendlyFire.Enabled = teamsEnable.Selected && config.TeamsFriendlyFireModifiable;

            invokeTeamsChanged();
        }

        /// <summary>
        /// Raised on every team count change, including while teams are disabled, when Teams still
        /// reports 0.
        /// </summary>
        private void onTeamsChanged(object sender, EventArgs e)
        {
            invokeTeamsChanged();
        }

        private void onPlayerLimitEnableChanged(object sender, EventArgs e)
        {
            playerLimit.Enabled = playerLimitEnable.Selected && config.PlayerLimitCountModifiable;
        }

        /// <summary>
        /// AllowTankSelection is derived directly from this checkbox, so any change is passed on.
        /// </summary>
        private void onForceRandomTanksChanged(object sender, EventArgs e)
        {
            invokeAllowTankSelectionChanged();
        }

        /// <summary>
        /// Guards against no subscribers; the event is raised with this object as sender and empty
        /// arguments.
        /// </summary>
        private void invokeTeamsChanged()
        {
            if (TeamsChanged != null)
            {
                TeamsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same null-guarded pattern as invokeTeamsChanged, for the tank selection event.
        /// </summary>
        private void invokeAllowTankSelectionChanged()
        {
            if (AllowTankSelectionChanged != null)
            {
                AllowTankSelectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
