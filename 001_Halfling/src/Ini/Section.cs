/*
 * Models a '[name]' header line together with the keys that belong to it, parsing the name and
 * optional ';' comment out of the raw text on each access. Adding a key inserts its line into the
 * owning IniFile after the section's last key, or after the header when there is none. It then
 * records the key and raises the added events on the section and then on the file. Lookups scan
 * the key list in order, so when names repeat the first match wins.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace Halfling.Ini {
    public class Section : Line, IEnumerable<Key> {
        /// <summary>
        /// Group 1 is the opening bracket with its spacing, 2 the name, 3 the closing bracket and
        /// spacing, 4 the whole ';comment' and 5 the comment alone; "[ net ] ;x" gives name "net"
        /// and comment "x".
        /// </summary>
        private static readonly Regex re = new Regex(@"^(\s*\[\s*)(\w+)(\s*]\s*)(;(.*)){0,1}$");
        private IniFile ini;
        private List<Key> keys = new List<Key>();

        internal Section(IniFile ini, string s) : base(s) {
            this.ini = ini;
        }

        public IniFile IniFile {
            get { return ini; }
        }

        public string Name {
            get { return re.Match(contents).Groups[2].Value; }
            set {
                Match m = re.Match(contents);
                // Group 4 keeps any comment in place while the name is replaced.
                contents = m.Groups[1].Value + value + m.Groups[3].Value + m.Groups[4].Value;
                invokeNameChanged();
            }
        }

        public string Comment {
            get { return re.Match(contents).Groups[5].Value; }
            set {
                Match m = re.Match(contents);
                // An empty value drops the semicolon together with the old comment.
                contents = value == "" ? m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value : m.Groups[1].Value +
                                                                                                     m.Groups[2].Value +
                                                                                                     m.Groups[3].Value +
                                                                                                     ";" + value;
                invokeCommentChanged();
            }
        }

        public string PrecedingText {
            get {
                StringBuilder sb = new StringBuilder();
                // Every preceding line is followed by "\n", so lines "a" and "b" give "a\nb\n".
                foreach (Line line in ini.getLinesBefore(this)) {
                    sb.Append(line.Contents + "\n");
                }
                return sb.ToString();
            }
        }

        public static bool IsSection(string s) {
            return re.IsMatch(s);
        }

        /// <summary>
        /// Writes the header and then the keys in list order, leaving out any other lines the file
        /// holds around them.
        /// </summary>
        public void WriteSignificantTo(TextWriter w) {
            w.WriteLine(contents);
            foreach (Key key in keys) {
                w.WriteLine(key.Contents);
            }
        }

        public Key AddKey(string name, string val) {
            return AddKey(name, val, "");
        }

        public Key AddKey(string name, string val, string comment) {
            Key key = new Key(this, name + "=" + val + (comment != "" ? ";" + comment : ""));
            // Inserting after the last key keeps this section's keys next to each other in the
            // file's line order.
            if (keys.Count > 0) {
                ini.addLineAfter(keys[keys.Count - 1], key);
            }
            else {
                ini.addLineAfter(this, key);
            }
            addKeyInternal(key);
            invokeKeyAdded(key);
            return key;
        }

        public Key GetKey(string name) {
            foreach (Key key in keys) {
                if (key.Name == name) {
                    return key;
                }
            }
            // Throws rather than returning null when no key has that name.
            throw new KeyNotFoundException(Name, name);
        }

        public void RemoveKey(string name) {
            RemoveKey(GetKey(name));
        }

        /// <summary>
        /// Removes the key from this section's list and raises the removed events, which fire
        /// whether or not the key was in the list.
        /// </summary>
        public void RemoveKey(Key key) {
            keys.Remove(key);
            invokeKeyRemoved(key);
        }

        public bool KeyExists(string name) {
            foreach (Key key in keys) {
                if (key.Name == name) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a copy, so callers may add or remove keys while looping over it; the live
        /// enumerator below fails if the list changes during enumeration.
        /// </summary>
        public Key[] GetKeys() {
            return keys.ToArray();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public IEnumerator<Key> GetEnumerator() {
            return keys.GetEnumerator();
        }

        /// <summary>
        /// Unlike Key.Trim this also drops the comment, leaving only "[name]".
        /// </summary>
        public void Trim() {
            contents = "[" + Name + "]";
        }

        /// <summary>
        /// Records a key without inserting a line or raising events, unlike AddKey.
        /// </summary>
        internal void addKeyInternal(Key key) {
            keys.Add(key);
        }

        /// <summary>
        /// Handlers on the section run before the file-level handlers.
        /// </summary>
        private void invokeKeyAdded(Key key) {
            if (KeyAdded != null) {
                KeyAdded(this, new KeyEventArgs(key));
            }
            ini.invokeKeyAdded(key);
        }

        public void invokeKeyRemoved(Key key) {
            if (KeyRemoved != null) {
                KeyRemoved(this, new KeyEventArgs(key));
            }
            ini.invokeKeyRemoved(key);
        }

        public void invokeNameChanged() {
            if (NameChanged != null) {
                NameChanged(this, EventArgs.Empty);
            }
        }

        public void invokeCommentChanged() {
            if (CommentChanged != null) {
                CommentChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler<KeyEventArgs> KeyAdded;
        public event EventHandler<KeyEventArgs> KeyRemoved;
        public event EventHandler<EventArgs> NameChanged;
        public event EventHandler<EventArgs> CommentChanged;
    }
}
