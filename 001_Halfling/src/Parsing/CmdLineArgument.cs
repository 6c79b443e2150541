namespace Halfling.Parsing
{
    /// <summary>
    /// Represents a single command-line argument.
    /// </summary>
    public class CmdLineArgument
    {
        private string name;

        private string val;

        /// <summary>
        /// CmdLineArgumentList lower-cases the name before creating an argument.
        /// </summary>
        internal CmdLineArgument(string name)
        {
            this.name = name;
            this.val = null;
        }

        internal CmdLineArgument(string name, string val)
        {
            this.name = name;
            this.val = val;
        }

        /// <summary>
        /// Gets the name of this argument.  This is always non-null and cannot be empty.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the value of this argument, or <c>null</c> if it has no value.
        /// </summary>
        public string Value
        {
            get
            {
                return this.val;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this argument has a value or not.
        /// </summary>
        public bool HasValue
        {
            get
            {
                // An empty value, as from "/name:", still counts as a value. Only the "/name" form
                // gives null.
                return this.val != null;
            }
        }
    }
}
