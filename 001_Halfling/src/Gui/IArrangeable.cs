using System;
using Halfling.Geometry.Dim2;

namespace Halfling.Gui
{
    /// <summary>
    /// A gui with a position that layouts can move.
    /// </summary>
    public interface IArrangeable
    {
        event EventHandler<PropertyChangedEventArgs> PositionChanged;

        event EventHandler<PropertyChangedEventArgs> VisibleChanged;

        /// <summary>
        /// The position relative to the parent's child offset.
        /// </summary>
        IntRect Position { get; set; }

        IntRect AbsolutePosition { get; }

        bool Visible { get; set; }

        DockMode DockMode { get; }

        /// <summary>
        /// Places the gui within the given bounds according to its own position mode.
        /// </summary>
        void DoPosition(IntRect bounds);
    }
}
