using System;

namespace Halfling.Ini
{
    /// <summary>
    /// Thrown to indicate an error occurred while reading an INI file.
    /// </summary>
    public class IniReadException : ApplicationException
    {
        public IniReadException()
            : base()
        {
        }

        public IniReadException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException so callers can see why reading stopped.
        /// </summary>
        public IniReadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
