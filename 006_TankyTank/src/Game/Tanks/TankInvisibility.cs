namespace TankyTank.Game.Tanks
{
    /// <summary>
    /// Values set how the tank is drawn.
    /// </summary>
    public enum TankInvisibility
    {
        /// <summary>
        /// The tank appears normally.
        /// </summary>
        None = 0,

        /// <summary>
        /// The tank appears at 50% opacity.
        /// </summary>
        Partial = 1,

        /// <summary>
        /// The tank does not appear.
        /// </summary>
        Full = 2
    }
}
