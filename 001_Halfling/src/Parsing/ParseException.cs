namespace Halfling.Parsing
{
    using System;

    /// <summary>
    /// Represents an error in parsing that may or may not be recoverable.
    /// </summary>
    public class ParseException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParseException"/> class.
        /// </summary>
        public ParseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParseException"/> class.
        /// </summary>
        /// <param name="message">The description of the error.</param>
        public ParseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParseException"/> class.
        /// </summary>
        /// <param name="message">The description of the error.</param>
        /// <param name="innerException">The base exception of this exception.</param>
        public ParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
