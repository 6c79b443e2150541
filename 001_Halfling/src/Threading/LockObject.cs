namespace Halfling.Threading
{
    /// <summary>
    /// Represents a lock object.
    /// </summary>
    public class LockObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockObject"/> class.
        /// </summary>
        public LockObject()
        {
        }
    }
}
