using System;

namespace TankyTank.Game.Tanks
{
    /// <summary>
    /// Determines how a chassis animation should play.
    /// </summary>
    [Flags]
    public enum ChassisAnimateMode
    {
        /// <summary>
        /// Leave the animation frame where it is.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Play always, doesn't matter what the tread is doing.
        /// </summary>
        Always = 0x000003FE,

        /// <summary>
        /// Play when the tread is doing nothing.
        /// </summary>
        Still = 0x00000002,

        /// <summary>
        /// Play when the tread is moving in any direction.
        /// </summary>
        Movement = 0x000003FC,

        /// <summary>
        /// Play when the tread is moving forward.
        /// </summary>
        Forward = 0x00000004,

        /// <summary>
        /// Play when the tread is moving in reverse.
        /// </summary>
        Reverse = 0x00000008,

        /// <summary>
        /// Play when the tread is moving forward and turning left.
        /// </summary>
        ForwardLeft = 0x00000010,

        /// <summary>
        /// Play when the tread is moving forward and turning right.
        /// </summary>
        ForwardRight = 0x00000020,

        /// <summary>
        /// Play when the tread is moving in reverse and turning left.
        /// </summary>
        ReverseLeft = 0x00000040,

        /// <summary>
        /// Play when the tread is moving in reverse and turning right.
        /// </summary>
        ReverseRight = 0x00000080,

        /// <summary>
        /// Play when the tread is turning left.
        /// </summary>
        Left = 0x00000100,

        /// <summary>
        /// Play when the tread is turning right.
        /// </summary>
        Right = 0x00000200,
    }
}
