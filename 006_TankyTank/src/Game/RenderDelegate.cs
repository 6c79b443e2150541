using Halfling.Graphics;

namespace TankyTank.Game
{
    /// <summary>
    /// A method that can be called to render user data.
    /// </summary>
    /// <param name="dis">The display surface to draw on.</param>
    public delegate void RenderDelegate(Display dis);
}
