namespace Halfling.Parsing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Represents a list of command-line arguments, as defined by <c>/name</c> or <c>/name:value</c>.
    /// </summary>
    public class CmdLineArgumentList : IEnumerable<CmdLineArgument>
    {
        /// <summary>
        /// The name is one or more word characters, and whitespace is allowed around the slash and
        /// the name. For example, " / Verbose " gives the name "Verbose".
        /// </summary>
        private static Regex argNoValRE = new Regex(@"^\s*/\s*(\w+)\s*$");  ///< Regular expression to parse lines containing arguments without values.

        /// <summary>
        /// Everything after the first colon that follows the name is the value, untrimmed and
        /// including any later colons. For example, "/out: a:b" gives " a:b".
        /// </summary>
        private static Regex argWithValRE = new Regex(@"^\s*/\s*(\w+)\s*:(.*)$");   ///< Regular expression to parse lines containing values.

        private Dictionary<string, CmdLineArgument> args = new Dictionary<string, CmdLineArgument>();  ///< List of arguments.

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentList"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor will pass <c>true</c> as the <c>throwOnError</c> parameter to the <see cref="CmdLineArgumentList(string[], bool)"/> constructor.
        /// </remarks>
        /// <param name="args">List of command-line arguments as passed to the program.</param>
        public CmdLineArgumentList(string[] args)
            : this(args, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentList"/> class.
        /// </summary>
        /// <param name="args">List of command-line arguments as passed to the program.</param>
        /// <param name="throwOnError">If set to <c>true</c>, will throw an exception occurs during the parsing of the arguments.</param>
        public CmdLineArgumentList(string[] args, bool throwOnError)
        {
            foreach (string arg_ in args)
            {
                // Empty strings are skipped even when throwOnError is true. Whitespace-only
                // strings match neither pattern and go to the error path.
                if (arg_ == string.Empty)
                {
                    continue;
                }

                // \w cannot match a colon, so no argument fits both patterns and the order of
                // these tests does not change the result.
                if (argNoValRE.IsMatch(arg_))
                {
                    string name = argNoValRE.Match(arg_).Groups[1].Value;
                    this.addArgument(name, null, throwOnError);
                    continue;
                }

                if (argWithValRE.IsMatch(arg_))
                {
                    Match match = argWithValRE.Match(arg_);
                    string name = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    this.addArgument(name, value, throwOnError);

                    continue;
                }

                // With throwOnError false, an argument that cannot be parsed is dropped without
                // notice.
                if (throwOnError)
                {
                    throw new CmdLineArgumentParseException("Unable to parse command-line argument \"" + arg_ + "\".");
                }
            }
        }

        /// <summary>
        /// Gets an argument, given its name.
        /// </summary>
        /// <param name="name">Name of the argument.</param>
        /// <returns>The argument.</returns>
        /// <exception cref="KeyNotFoundException"><paramref name="name"/> does not specify an existing argument contained within this list.</exception>
        public CmdLineArgument GetArgument(string name)
        {
            // Names are stored in lower case, so lookups ignore case. ToLower uses the current
            // culture, and a null name throws NullReferenceException.
            name = name.ToLower();
            if (this.args.ContainsKey(name))
            {
                return this.args[name];
            }

            // The message shows the lower-cased name, not the caller's spelling.
            throw new KeyNotFoundException("Argument with name \"" + name + "\" was not found in the specified argument list.");
        }

        /// <summary>
        /// Gets an argument's value, given its name.
        /// </summary>
        /// <param name="name">Name of the argument.</param>
        /// <returns>The argument's value.</returns>
        /// <exception cref="KeyNotFoundException">There exists no argument with the name <paramref name="name"/>; or the argument with the name <paramref name="name"/> has no value.</exception>
        public string GetValue(string name)
        {
            CmdLineArgument arg = this.GetArgument(name);
            if (arg.HasValue)
            {
                return arg.Value;
            }

            // The original spelling of name is used here, because GetArgument lower-cases only its
            // own copy.
            throw new KeyNotFoundException("Argument with name \"" + name + "\" does not have a value.");
        }

        /// <summary>
        /// Determines whether the specified argument exists within this list.
        /// </summary>
        /// <param name="name">Name of the argument to check.</param>
        /// <returns><c>true</c> if the specified argument exists; otherwise, <c>false</c>.</returns>
        public bool Contains(string name)
        {
            name = name.ToLower();
            return this.args.ContainsKey(name);
        }

        /// <inheritdoc />
        public IEnumerator<CmdLineArgument> GetEnumerator()
        {
            // Follows the dictionary's enumeration order, which is not guaranteed to match the
            // command-line order.
            return (IEnumerator<CmdLineArgument>)this.args.Values.GetEnumerator();
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Converts this argument list to a simple array.
        /// </summary>
        /// <returns>The argument array.</returns>
        public CmdLineArgument[] ToArray()
        {
            // Returns a new array each call, so changes to it do not affect this list.
            List<CmdLineArgument> lst = new List<CmdLineArgument>(this.args.Values);
            return lst.ToArray();
        }

        /// <summary>
        /// Gets an argument from this list.
        /// </summary>
        /// <param name="name">The name of the argument to retrieve.</param>
        /// <returns>The argument at the given index.</returns>
        /// <exception cref="KeyNotFoundException">There exists no argument with the name <paramref name="name"/>.</exception>
        public CmdLineArgument this[string name]
        {
            get
            {
                return this.GetArgument(name);
            }
        }

        private void addArgument(string name, string val, bool throwOnError)
        {
            name = name.ToLower();

            // When throwOnError is false this check is skipped, and a repeated name replaces the
            // earlier argument below.
            if (throwOnError && this.Contains(name))
            {
                throw new CmdLineArgumentParseException("Argument of name \"" + name + "\" already specified.");
            }

            CmdLineArgument arg = new CmdLineArgument(name, val);
            // The key is the lower-cased name, so "/Out" and "/out" count as the same argument.
            this.args[name] = arg;
        }
    }
}
