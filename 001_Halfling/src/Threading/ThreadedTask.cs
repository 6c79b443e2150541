namespace Halfling.Threading
{
    /// <summary>
    /// Work run on a worker thread, given the data it was queued with.
    /// </summary>
    public delegate void ThreadedTask(object data);
}
