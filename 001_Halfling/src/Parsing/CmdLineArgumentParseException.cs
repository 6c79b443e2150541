namespace Halfling.Parsing
{
    using System;

    /// <summary>
    /// Exception thrown for an error with parsing of command-line arguments.
    /// </summary>
    public class CmdLineArgumentParseException : ParseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentParseException"/> class.
        /// </summary>
        public CmdLineArgumentParseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentParseException"/> class.
        /// </summary>
        /// <param name="message">The description of the error.</param>
        public CmdLineArgumentParseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentParseException"/> class.
        /// </summary>
        /// <param name="message">The description of the error.</param>
        /// <param name="innerException">The base exception of this exception.</param>
        public CmdLineArgumentParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
