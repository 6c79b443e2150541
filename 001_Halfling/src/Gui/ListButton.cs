using Halfling.Graphics;

namespace Halfling.Gui
{
    /// <summary>
    /// An item of a list box. It looks pressed while it is selected, so the selection shows.
    /// </summary>
    public class ListButton : SelectableButton
    {
        public ListButton(Display dis, ButtonSettings settings)
            : base(dis, settings)
        {
        }

        /// <summary>
        /// A selected button takes the Down appearance unless it is disabled.
        /// </summary>
        protected override GuiAppearanceSettings GetCurAppearance()
        {
            if (Selected && InputState != InputState.Disabled)
            {
                return Settings.ControlSettings.StateDownAppearance;
            }

            return base.GetCurAppearance();
        }

        /// <summary>
        /// A selected button takes the Down state sprite unless it is disabled.
        /// </summary>
        protected override ISprite GetCurSprite()
        {
            if (Selected && InputState != InputState.Disabled)
            {
                return StateDownSprite;
            }

            return base.GetCurSprite();
        }
    }
}
