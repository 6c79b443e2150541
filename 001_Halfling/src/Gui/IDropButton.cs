namespace Halfling.Gui
{
    /// <summary>
    /// A drop button whose target can be set without knowing the target type.
    /// </summary>
    public interface IDropButton
    {
        IGui Target { set; }
    }
}
