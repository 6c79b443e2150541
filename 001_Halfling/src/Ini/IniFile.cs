#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

#endregion

namespace Halfling.Ini {
    /// <summary>
    /// An INI file kept line by line: sections ("[name]"), keys ("name=value;comment") and any
    /// other line, so writing it back keeps comments, blank lines and spacing.
    /// </summary>
    public class IniFile : IEnumerable<Section> {
        private readonly List<Line> lines = new List<Line>();
        private readonly List<Section> sections = new List<Section>();

        public IniFile() {
        }

        public IniFile(string path) {
            try {
                using (StreamReader r = new StreamReader(path)) {
                    read(r);
                }
            }
            catch (IOException e) {
                throw new IniReadException("Could not read INI file \"" + path + "\".", e);
            }
        }

        /// <summary>
        /// Reads every line; a key line before the first section is an error.
        /// </summary>
        public IniFile(TextReader reader) {
            read(reader);
        }

        private void read(TextReader reader) {
            Section current = null;
            string s;
            int lineNumber = 0;
            while ((s = reader.ReadLine()) != null) {
                lineNumber++;
                if (Section.IsSection(s)) {
                    current = new Section(this, s);
                    sections.Add(current);
                    lines.Add(current);
                }
                else if (Key.IsKey(s)) {
                    if (current == null) {
                        throw new IniReadException("Key outside of any section at line " + lineNumber + ".");
                    }
                    Key key = new Key(current, s);
                    current.addKeyInternal(key);
                    lines.Add(key);
                }
                else {
                    lines.Add(new Line(s));
                }
            }
        }

        public void Save(string path) {
            using (StreamWriter w = new StreamWriter(path)) {
                WriteTo(w);
            }
        }

        /// <summary>
        /// Writes every line as kept, including comments and blank lines.
        /// </summary>
        public void WriteTo(TextWriter w) {
            foreach (Line line in lines) {
                w.WriteLine(line.Contents);
            }
        }

        /// <summary>
        /// Returns the first section with an exactly matching name (case-sensitive).
        /// </summary>
        public Section GetSection(string name) {
            foreach (Section section in sections) {
                if (section.Name == name) {
                    return section;
                }
            }
            throw new System.Collections.Generic.KeyNotFoundException("The INI file has no section [" + name + "].");
        }

        public bool SectionExists(string name) {
            foreach (Section section in sections) {
                if (section.Name == name) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends a new section header at the end of the file.
        /// </summary>
        public Section AddSection(string name) {
            Section section = new Section(this, "[" + name + "]");
            lines.Add(section);
            sections.Add(section);
            if (SectionAdded != null) {
                SectionAdded(this, new SectionEventArgs(section));
            }
            return section;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public IEnumerator<Section> GetEnumerator() {
            return sections.GetEnumerator();
        }

        /// <summary>
        /// The lines right before the section's header back to the previous section or key line,
        /// i.e. the comment block and blank lines above it.
        /// </summary>
        internal IEnumerable<Line> getLinesBefore(Section section) {
            int index = lines.IndexOf(section);
            int start = index;
            while (start > 0 && !(lines[start - 1] is Section) && !(lines[start - 1] is Key)) {
                start--;
            }
            return lines.GetRange(start, index - start);
        }

        internal void addLineAfter(Line after, Line line) {
            lines.Insert(lines.IndexOf(after) + 1, line);
        }

        internal void invokeKeyAdded(Key key) {
            if (KeyAdded != null) {
                KeyAdded(this, new KeyEventArgs(key));
            }
        }

        /// <summary>
        /// Called by a section after it dropped the key; the key's line leaves the file here.
        /// </summary>
        internal void invokeKeyRemoved(Key key) {
            lines.Remove(key);
            if (KeyRemoved != null) {
                KeyRemoved(this, new KeyEventArgs(key));
            }
        }

        public event EventHandler<SectionEventArgs> SectionAdded;
        public event EventHandler<KeyEventArgs> KeyAdded;
        public event EventHandler<KeyEventArgs> KeyRemoved;
    }
}
