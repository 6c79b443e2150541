namespace Halfling.Gui
{
    /// <summary>
    /// A gui that children can be added to without knowing its child type.
    /// </summary>
    public interface IBox
    {
        void Add(IGui child);
    }
}
