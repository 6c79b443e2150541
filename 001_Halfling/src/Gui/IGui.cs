using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;

namespace Halfling.Gui
{
    /// <summary>
    /// A node of the gui tree: it takes input and draws itself each frame, scaled from its
    /// unscaled layout, and reports to its parent.
    /// </summary>
    public interface IGui
    {
        /// <summary>
        /// The parent, set by the parent itself when the gui is added or removed.
        /// </summary>
        IParent SettableParent { get; set; }

        /// <summary>
        /// True if the gui used the last input, so guis under it should ignore the mouse.
        /// </summary>
        bool Reacted { get; }

        void Input(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, double volume);

        void Draw(Display dis, Clock clock, Vector scale);

        /// <summary>
        /// Called instead of Draw while the gui is scrolled out of its parent's view.
        /// </summary>
        void OutOfView(Display dis, Clock clock, Vector scale);
    }
}
