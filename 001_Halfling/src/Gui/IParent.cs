using System.Collections.Generic;
using System.Drawing;

namespace Halfling.Gui
{
    /// <summary>
    /// Something that holds guis: it tells each child what input it may react to and where it is.
    /// </summary>
    public interface IParent
    {
        /// <summary>
        /// The input state the child is limited to: Normal or Disabled force the child into that
        /// state, Over or Down let it follow the mouse.
        /// </summary>
        InputState GetClientInputState(IGui child);

        /// <summary>
        /// The offset added to the child's position within this parent, such as scrolling.
        /// </summary>
        Point GetRelativeChildOffset(IGui child);

        /// <summary>
        /// The screen location, unscaled, that the child's position is relative to.
        /// </summary>
        Point GetAbsoluteChildOffset(IGui child);

        /// <summary>
        /// The children, in the order they get input.
        /// </summary>
        IEnumerable<IGui> GetChildren();

        /// <summary>
        /// True if a child before stop, in input order, reacted to the current input.
        /// </summary>
        bool CheckChildReacted(IGui stop);
    }
}
