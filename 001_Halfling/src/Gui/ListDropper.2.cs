using Halfling.Graphics;

namespace Halfling.Gui
{
    /// <summary>
    /// A drop button whose target is a list box. The button shows the text of the selected item,
    /// and by default a click on an item of the open list closes it.
    /// </summary>
    public class ListDropper<TItem, TBox> : DropButton<TBox>
        where TItem : SelectableButton
        where TBox : ListBox<TItem>
    {
        public ListDropper(Display dis, DropButton.DropButtonSettings settings)
            : base(dis, settings)
        {
            SetTargetClickedHide(true, PropertyChangedSource.Auto);
        }

        protected override void OnNewTargetAdded(TBox newTarget)
        {
            base.OnNewTargetAdded(newTarget);
            newTarget.SelectedChildrenChanged += OnSelectedChildrenChanged;
            ShowSelectedText();
        }

        protected override void OnOldTargetRemoved(TBox oldTarget)
        {
            base.OnOldTargetRemoved(oldTarget);
            oldTarget.SelectedChildrenChanged -= OnSelectedChildrenChanged;
        }

        private void OnSelectedChildrenChanged(object sender, PropertyChangedEventArgs e)
        {
            ShowSelectedText();
        }

        /// <summary>
        /// Copies the selected item's text to this button. With nothing selected the text is left
        /// as it is.
        /// </summary>
        protected virtual void ShowSelectedText()
        {
            if (Target != null && Target.SelectedChildren.Count > 0)
            {
                SetText(Target.SelectedChildren[0].Text, PropertyChangedSource.Auto);
            }
        }
    }
}
