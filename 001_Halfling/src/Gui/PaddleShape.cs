namespace Halfling.Gui
{
    /// <summary>
    /// The shape of a scrollbar's paddle: a square as thick as the bar, or the length set in
    /// PaddleSize.
    /// </summary>
    public enum PaddleShape
    {
        Square,
        Custom
    }
}
