using Halfling.Serialization;

namespace TankyTank.Game
{
    /// <summary>
    /// Describes the type of CriticalUpdate
    /// </summary>
    enum CriticalUpdateType : byte
    {
        /// <summary>
        /// The enum is byte-sized and members take implicit values from zero, so inserting or
        /// reordering entries changes the numbers sent over the network.
        /// </summary>
        TankPosition,
        TankDamage,
        TankSpawn,
        TankApplyPowerup,
        TankDrop,
        BulletPosition,
        TankImpact,
        BulletImpact,
        DoodadSpawn,
        DoodadCollect,
        PlayerJoin,
        PlayerLeave,
        TankTeam,
        PlayerTeam,
        PreferredTank,
        SpawnRequest,
        RespawnRequest,
        TankDestructRequest,
        ModeMessage
    }
    
    
    /// <summary>
    /// Contains all the drawing depths used.
    /// </summary>
    public static class DrawDepths
    {
        /// <summary>
        /// Depth of data bars above the tank.
        /// </summary>
        public const float TankBars = 0.65f;

        /// <summary>
        /// Depth of name text above the tank.
        /// </summary>
        public const float NameText = 0.65f;

        /// <summary>
        /// Depth cutoff for tank hull sprites.
        /// </summary>
        public const float DepthLevelLow = 0.9f;

        /// <summary>
        /// Depth cutoff for tank turret sprites.
        /// </summary>
        public const float DepthLevelHigh = 0.2f;

        /// <summary>
        /// Depth of minimap sprite.
        /// </summary>
        public const float Minimap = 0.1f;
    }

    /// <summary>
    /// The cause and type of the game ending.
    /// </summary>
    public enum GameEndCause
    {
        /// <summary>
        /// No cause given; the default, so it is what a host that quits sends its clients.
        /// </summary>
        Unknown,

        /// <summary>
        /// The user intentionally quit the game.
        /// </summary>
        UserQuit,
    
        /// <summary>
        /// The host intentionally quit the game.
        /// </summary>
        HostQuit,

        /// <summary>
        /// The connection to the host was lost.
        /// </summary>
        HostNotResponding,

        /// <summary>
        /// The mode ended the game, for example because a limit was reached; the end ID tells
        /// which.
        /// </summary>
        Mode,

        /// <summary>
        /// The game ended because the scenario completed.
        /// </summary>
        ScenarioCompleted,
    }

    /// <summary>
    /// The delegate to call when creating a MessageBoxState.
    /// </summary>
    delegate void EndStateCallback();
}
