/*
 * Models one name=value line of INI text. The raw text is its only state besides the owning
 * section, and each access re-matches it with two regular expressions to get the name, the value
 * and the trailing ';' comment. Setters rebuild the text from the matched pieces, so spacing
 * around them is kept, and then raise the matching change event.
 */
#region

using System;
using System.Text.RegularExpressions;

#endregion

namespace Halfling.Ini {
    public class Key : Line {
        /// <summary>
        /// The groups are leading whitespace, name, optional spaces plus '=', and everything after
        /// '=' (value and any comment); "  port = 8080 ;main" gives "  ", "port", " =" and " 8080
        /// ;main".
        /// </summary>
        private static readonly Regex re = new Regex(@"^(\s*)(\w+)(\s*=)(.*)$");
        /// <summary>
        /// Splits the text after '=' at a semicolon into value and comment; with no semicolon there
        /// is no comment.
        /// </summary>
        private static readonly Regex commentRE = new Regex(@"^(.*);(.*)$", RegexOptions.RightToLeft);
        private Section sec;

        internal Key(Section sec, string s) : base(s) {
            this.sec = sec;
        }

        public Section Section {
            get { return sec; }
        }

        public string Name {
            get { return re.Match(contents).Groups[2].Value; }
            set {
                Match m = re.Match(contents);
                contents = m.Groups[1].Value + value + m.Groups[3].Value + m.Groups[4].Value;
                invokeNameChanged();
            }
        }

        public string Value {
            get {
                string s = re.Match(contents).Groups[4].Value;
                // For the example above this yields " 8080 ", with its surrounding spaces kept.
                return commentRE.IsMatch(s) ? commentRE.Match(s).Groups[1].Value : s;
            }
            set {
                Match m = re.Match(contents);
                string s = m.Groups[4].Value;
                if (commentRE.IsMatch(s)) {
                    // An existing comment is carried over, so changing the value does not lose it.
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + value + ";" +
                               commentRE.Match(s).Groups[2].Value;
                }
                else {
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + value;
                }
                invokeValueChanged();
            }
        }

        public string Comment {
            get {
                string s = re.Match(contents).Groups[4].Value;
                return commentRE.IsMatch(s) ? commentRE.Match(s).Groups[2].Value : "";
            }
            set {
                Match m = re.Match(contents);
                string s = m.Groups[4].Value;
                if (commentRE.IsMatch(s)) {
                    // An empty comment removes the ';' as well, leaving only name and value.
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value +
                               commentRE.Match(s).Groups[1].Value + (value != "" ? ";" + value : "");
                }
                else {
                    contents = m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value +
                               (value != "" ? ";" + value : "");
                }
                invokeCommentChanged();
            }
        }
        /// <summary>
        /// Each of these events is raised after the text is rewritten, even when the new part
        /// equals the old one.
        /// </summary>
        public event EventHandler<EventArgs> NameChanged;
        public event EventHandler<EventArgs> ValueChanged;
        public event EventHandler<EventArgs> CommentChanged;

        public static bool IsKey(string s) {
            return re.IsMatch(s);
        }

        /// <summary>
        /// Removes the spacing before the name and around '=' but keeps value and comment as read;
        /// the example becomes "port= 8080 ;main".
        /// </summary>
        public void Trim() {
            contents = Name + "=" + Value + (Comment != "" ? ";" + Comment : "");
        }

        private void invokeNameChanged() {
            if (NameChanged != null) {
                NameChanged(this, EventArgs.Empty);
            }
        }

        private void invokeValueChanged() {
            if (ValueChanged != null) {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        private void invokeCommentChanged() {
            if (CommentChanged != null) {
                CommentChanged(this, EventArgs.Empty);
            }
        }
    }
}
