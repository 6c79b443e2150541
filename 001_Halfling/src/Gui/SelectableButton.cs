using System;
using Halfling.Graphics;
using Halfling.Serialization;

namespace Halfling.Gui
{
    ///<summary>
    /// A button that can be clicked to toggle its selected state.
    ///</summary>
    public class SelectableButton : Button, ISelectable
    {
        private bool p_selected;

        ///<summary>
        /// Fires when the button's selector is changed.
        ///</summary>
        public event EventHandler<PropertyChangedEventArgs> SelectorChanged;

        ///<summary>
        /// Fires when whether the button is selected is changed.
        ///</summary>
        public event EventHandler<PropertyChangedEventArgs> SelectedChanged;

        ///<summary>
        /// Creates a new SelectableButton.
        ///</summary>
        ///<param name="dis">A Display.</param>
        public SelectableButton(Display dis) : this(dis, ButtonSettings.Default)
        {
        }

        ///<summary>
        /// Creates a new SelectableButton.
        ///</summary>
        ///<param name="dis">A Display.</param>
        ///<param name="settings">The initial settings of this button.</param>
        public SelectableButton(Display dis, ButtonSettings settings) : base(dis, settings)
        {
            Clicked += OnClicked;
        }

        ///<summary>
        /// The ISelector that this button reports to or null if no ISelector is in use. This may only
        /// be set to null.
        ///</summary>
        public ISelector Selector { get; private set; }

        ISelector ISelectable.SettableSelector
        {
            get { return Selector; }
            set
            {
                // Moving straight from one selector to another is refused; a group sets null on
                // Remove, and Add sets the new group only after that.
                if (Selector != null && value != null)
                    throw new InvalidOperationException("If a SelectableButton's selector is not null " +
                                                        "then it may only be set to null.");
                SetSelector(value, PropertyChangedSource.API);
            }
        }

        ///<summary>
        /// Whether or not this button is selected.
        ///</summary>
        [Serial, Optional]
        public bool Selected
        {
            // With a selector attached, the selector's record decides the value and p_selected is
            // ignored; p_selected only matters while no selector is set.
            get { return Selector == null ? p_selected : Selector.GetSelected(this); }
            set { SetSelected(value, PropertyChangedSource.API);}
        }

        private void OnClicked(object sender, EventArgs e)
        {
            OnClicked();
        }

        ///<summary>
        /// Called when this button is clicked.
        ///</summary>
        protected virtual void OnClicked()
        {
            // Clicking toggles, but inside a group a refused change leaves the button as it was
            // and raises no event.
            SetSelected(!Selected, PropertyChangedSource.User);
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        ///<summary>
        /// Called when the selection state changes.
        ///</summary>
        protected virtual void OnSelectionChanged()
        {
            // Changes made by the selector, such as auto-deselect or SelectAll, are reported as
            // Auto.
            InvokeSelectedChanged(PropertyChangedSource.Auto);
        }

        private void InvokeSelectorChanged(PropertyChangedSource source)
        {
            if (SelectorChanged != null)
                SelectorChanged(this, new PropertyChangedEventArgs(source));
        }

        private void InvokeSelectedChanged(PropertyChangedSource source)
        {
            if (SelectedChanged != null)
                SelectedChanged(this, new PropertyChangedEventArgs(source));
        }

        ///<summary>
        /// Sets the selector of this SelectableButton without a try/catch.
        ///</summary>
        ///<param name="value">The new value for the selector.</param>
        ///<param name="source">The source of the change.</param>
        protected void SetSelector(ISelector value, PropertyChangedSource source)
        {
            ISelector oldValue = Selector;
            // Selected is read before the selector is replaced, so the state seen under the old
            // selector can be carried over to the new one.
            bool old = Selected;
            Selector = value;

            if (oldValue != Selector)
            {
                InvokeSelectorChanged(source);
                if (oldValue != null)
                    oldValue.UnsubscribeSelectionChanged(this, OnSelectionChanged);
                if (Selector != null)
                {
                    // The new selector may refuse the carried-over state, for example when its
                    // maximum is reached, so Selected is compared again afterwards and
                    // SelectedChanged fires only if the value actually changed.
                    Selector.SetSelected(this, old);
                    if(old != Selected)
                        InvokeSelectedChanged(PropertyChangedSource.Auto);
                    // The subscription is added after SetSelected so this button is not told about
                    // its own carry-over change.
                    Selector.SubscribeSelectionChanged(this, OnSelectionChanged);
                }
                else
                {
                    // Moving back to no selector copies the last selector-reported state into
                    // p_selected, so detaching never changes Selected.
                    p_selected = old;
                }
            }
        }

        ///<summary>
        /// Sets the current selected value without a try/catch.
        ///</summary>
        ///<param name="value">The new value for whether this button is selected.</param>
        ///<param name="source">The source of the change.</param>
        protected void SetSelected(bool value, PropertyChangedSource source)
        {
            bool old = Selected;
            if (Selector != null)
            {
                //This is necessary because otherwise the SelectableButton will try to change it's
                //own state after being notified by the ISelector that it has changed.
                Selector.UnsubscribeSelectionChanged(this, OnSelectionChanged);
                // The selector can refuse the change, so the event below compares actual states
                // and not the requested value.
                Selector.SetSelected(this, value);
                Selector.SubscribeSelectionChanged(this, OnSelectionChanged);
            }
            else
                p_selected = value;

            if (old != Selected)
                InvokeSelectedChanged(source);
        }
    }
}
