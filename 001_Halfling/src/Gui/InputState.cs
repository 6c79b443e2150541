namespace Halfling.Gui
{
    /// <summary>
    /// The state of the mouse pointer with respect to a gui, also used by parents to tell their
    /// children what input they may react to.
    /// </summary>
    public enum InputState
    {
        /// <summary>
        /// Not hovered or pressed. A parent reporting it makes its children Normal.
        /// </summary>
        Normal,

        /// <summary>
        /// Hovered.
        /// </summary>
        Over,

        /// <summary>
        /// Pressed.
        /// </summary>
        Down,

        /// <summary>
        /// Hidden or disabled. A parent reporting it makes its children Disabled.
        /// </summary>
        Disabled
    }
}
