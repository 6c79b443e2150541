using Halfling.Geometry.Dim2;

namespace Halfling.Gui
{
    /// <summary>
    /// A gui that a drop button can show, hide and place.
    /// </summary>
    public interface IDroppable : IArrangeable
    {
        /// <summary>
        /// The absolute, unscaled area in which a click hides the gui when its drop button asks
        /// for that.
        /// </summary>
        IntRect AutoHideZone { get; }
    }
}
