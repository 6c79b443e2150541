namespace Halfling.Application
{
    /// <summary>
    /// Gets the debug text of the next lower state of the stack; null below the bottom state.
    /// </summary>
    public delegate string DebugTextInvoker();
}
