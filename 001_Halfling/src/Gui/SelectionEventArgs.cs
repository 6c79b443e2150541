using System;

namespace Halfling.Gui
{
    /// <summary>
    /// Provides information about a change that has occurred to the selection
    /// of a gui element.
    /// </summary>
    public class SelectionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the selected object.
        /// </summary>
        public ISelectable Object { get; private set; }
        /// <summary>
        /// Instantiates a new Halfling.Gui.SelectionEventArgs object.
        /// </summary>
        /// <param name="obj">The selected object.</param>
        public SelectionEventArgs(ISelectable obj) { Object = obj; }
    }
}
