using System;

namespace Halfling.Gui
{
    /// <summary>
    /// The parts of a control that are drawn: each border side and the centre.
    /// </summary>
    [Flags]
    public enum DrawFlags
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        Center = 16,
        All = Left | Right | Top | Bottom | Center
    }
}
