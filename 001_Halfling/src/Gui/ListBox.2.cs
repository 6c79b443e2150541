using System;
using System.Collections.ObjectModel;
using Halfling.Graphics;

namespace Halfling.Gui
{
    /// <summary>
    /// A box of selectable buttons of which one at a time is selected. Once an item is selected,
    /// clicking it again keeps it selected, so the selection only moves to another item.
    /// </summary>
    public class ListBox<TChild> : Box<TChild> where TChild : SelectableButton
    {
        private readonly SelectionGroup<TChild> _group = new SelectionGroup<TChild>();

        public ListBox(Display dis)
            : this(dis, Box.BoxSettings.Default)
        {
        }

        public ListBox(Display dis, Box.BoxSettings settings)
            : base(dis, settings)
        {
            _group.MaxSelected = 1;
            _group.MinSelected = 1;
            _group.AutoDeselect = true;
            _group.SelectedObjectsChanged += OnSelectedObjectsChanged;
        }

        /// <summary>
        /// Fires when the selected children change, including when a selected child is removed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> SelectedChildrenChanged;

        /// <summary>
        /// The selected children: none or one.
        /// </summary>
        public ReadOnlyCollection<TChild> SelectedChildren
        {
            get { return _group.SelectedObjects; }
        }

        /// <summary>
        /// Selects or deselects a child. Selecting deselects the previous selection; deselecting
        /// the only selected child is refused.
        /// </summary>
        public void SetSelected(TChild child, bool value)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            if (!Contains(child))
            {
                throw new InvalidOperationException("The specified ListBox does not contain the specified child.");
            }

            child.Selected = value;
        }

        /// <summary>
        /// The child joins the selection group, keeping its selected state if the group allows it.
        /// </summary>
        public override void Insert(int index, TChild child)
        {
            base.Insert(index, child);
            _group.Add(child);
        }

        /// <summary>
        /// The child leaves the selection group and keeps its selected state.
        /// </summary>
        public override void RemoveAt(int index)
        {
            TChild child = this[index];
            bool wasSelected = child.Selected;
            _group.Remove(child);
            base.RemoveAt(index);
            if (wasSelected)
            {
                InvokeSelectedChildrenChanged(PropertyChangedSource.Auto);
            }
        }

        private void OnSelectedObjectsChanged(object sender, PropertyChangedEventArgs e)
        {
            InvokeSelectedChildrenChanged(e.Source);
        }

        private void InvokeSelectedChildrenChanged(PropertyChangedSource source)
        {
            if (SelectedChildrenChanged != null)
            {
                SelectedChildrenChanged(this, new PropertyChangedEventArgs(source));
            }
        }
    }
}
