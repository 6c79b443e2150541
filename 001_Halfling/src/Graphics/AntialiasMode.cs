namespace Halfling.Graphics
{
    /// <summary>
    /// The number of samples taken per pixel for antialiasing.
    /// </summary>
    public enum AntialiasMode
    {
        None = 0,
        X2,
        X4,
        X8,
    }
}
