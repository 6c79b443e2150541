using System;

namespace TankyTank.Game.Tanks
{
    /// <summary>
    /// Determines how a turret animation should play.
    /// </summary>
    [Flags]
    public enum TurretAnimateMode
    {
        /// <summary>
        /// Leave the animation frame where it is.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Play always, doesn't matter what the turret is doing.
        /// </summary>
        Always = 0x00000006,

        /// <summary>
        /// Play when the turret is not firing.
        /// </summary>
        Still = 0x00000002,

        /// <summary>
        /// Play when the turret is firing.
        /// </summary>
        Firing = 0x00000004,
    }
}
