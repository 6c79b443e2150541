namespace Halfling.Gui
{
    /// <summary>
    /// A gui that shows the tool tip text of the target under the mouse.
    /// </summary>
    public interface IToolTip
    {
        void SetTipTarget(IToolTipTarget target);
    }

    /// <summary>
    /// Something with a tool tip text.
    /// </summary>
    public interface IToolTipTarget
    {
        string ToolTipText { get; }
    }
}
