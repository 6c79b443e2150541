using Halfling.Graphics;

namespace Halfling.Gui
{
    /// <summary>
    /// A drop button for a <see cref="ListBox"/> of selectable buttons.
    /// </summary>
    public class ListDropper : ListDropper<SelectableButton, ListBox>
    {
        public ListDropper(Display dis, DropButton.DropButtonSettings settings)
            : base(dis, settings)
        {
        }
    }
}
