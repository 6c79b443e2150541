namespace Halfling.Application
{
    /// <summary>
    /// Runs the same state method on the next lower state of the stack.
    /// </summary>
    public delegate void StateMethodInvoker();
}
