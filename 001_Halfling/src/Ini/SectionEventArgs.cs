#region

using System;

#endregion

namespace Halfling.Ini {
    /// <summary>
    /// Carries the section an event refers to.
    /// </summary>
    public class SectionEventArgs : EventArgs {
        private Section section;

        public SectionEventArgs(Section section) {
            this.section = section;
        }

        public Section Section {
            get { return section; }
        }
    }
}
