namespace Halfling.Timing
{
    /// <summary>
    /// A source of a monotonic tick count.
    /// </summary>
    public interface ITickProvider
    {
        long TickCount { get; }
    }
}
