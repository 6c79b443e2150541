namespace Halfling.Gui
{
    /// <summary>
    /// Something a selector can keep the selected state of.
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// The selector, set by the selector itself when the object is added or removed.
        /// </summary>
        ISelector SettableSelector { get; set; }
    }
}
