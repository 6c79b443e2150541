using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Halfling.Gui
{
    ///<summary>
    /// Used to determine which GUI objects are currently selected.
    ///</summary>
    public interface ISelector
    {
        ///<summary>
        /// Gets whether an object is currently selected.
        ///</summary>
        ///<param name="obj">The object to check.</param>
        ///<returns>Whether the specified object is currently selected.</returns>
        bool GetSelected(ISelectable obj);

        ///<summary>
        /// Attempts to set whether an object is selected.
        ///</summary>
        ///<param name="obj">The object whose selected state will be changed.</param>
        ///<param name="value">The new value of the selected property.</param>
        ///<returns>Whether the requested change was successful.</returns>
        bool SetSelected(ISelectable obj, bool value);

        ///<summary>
        /// Subscribes to the SelectionChanged event.
        ///</summary>
        ///<param name="obj">The object to subscribe to.</param>
        ///<param name="handler">The EventHandler to subscribe.</param>
        void SubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler);

        ///<summary>
        /// Unsubscribes from the SelectionChanged event.
        ///</summary>
        ///<param name="obj">The object to unsubscribe from.</param>
        ///<param name="handler">The EventHandler to unsubscribe.</param>
        void UnsubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler);
    }

    ///<summary>
    /// Conveniant alias of SelectionGroup&lt;ISelectable&gt;.
    ///</summary>
    public class SelectionGroup : SelectionGroup<ISelectable>
    {   
    }

    ///<summary>
    /// Used to determine which GUI objects are currently selected.
    ///</summary>
    public class SelectionGroup<T> : ICollection<T>, ISelector where T : ISelectable
    {
        private readonly List<T> _objs = new List<T>();
        private List<T> _selected = new List<T>();
        private readonly Dictionary<T, EventHandler<SelectionEventArgs>> _handlers = new Dictionary<T, EventHandler<SelectionEventArgs>>();

        private int p_maxSelected = int.MaxValue;
        /// <summary>
        /// The defaults put no limits in place: int.MinValue means deselection is never blocked,
        /// and int.MaxValue means selection is never blocked.
        /// </summary>
        private int p_minSelected = int.MinValue;
        private bool p_autoDeselect;

        ///<summary>
        /// Occurs when the maximum number of objects that can be selected is changed.
        ///</summary>
        public event EventHandler<PropertyChangedEventArgs> MaxSelectedChanged;

        ///<summary>
        /// Occurs when the minimum number of objects that can be selected is changed.
        ///</summary>
        public event EventHandler<PropertyChangedEventArgs> MinSelectedChanged;

        ///<summary>
        /// Occurs when whether or not old selections are deselected when new selections are made when the maximum
        /// number of objects are already selected is changed.
        ///</summary>
        public event EventHandler<PropertyChangedEventArgs> AutoDeselectChanged;

        ///<summary>
        /// Occurs when the objects selected in this SelectionGroup is changed.
        ///</summary>
        public event EventHandler<PropertyChangedEventArgs> SelectedObjectsChanged;

        ///<summary>
        /// The number of objects that have been added to this SelectionGroup.
        ///</summary>
        public int Count
        {
            get { return _objs.Count; }
        }

        ///<summary>
        /// The objects that are currently selected in this SelectionGroup.
        ///</summary>
        public ReadOnlyCollection<T> SelectedObjects
        {
            get { return _selected.AsReadOnly(); }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        ///<summary>
        /// The maximum amount of items that may be selected by this SelectionGroup.
        ///</summary>
        public int MaxSelected
        {
            get { return p_maxSelected; }
            set { SetMaxSelected(value, PropertyChangedSource.API); }
        }

        ///<summary>
        /// The minimum amount of items that may be selected by this SelectionGroup.
        ///</summary>
        public int MinSelected
        {
            get { return p_minSelected; }
            set { SetMinSelected(value, PropertyChangedSource.API); }
        }

        ///<summary>
        /// Whether or not the oldest selection is deselected when a new selection is made while the maximum
        /// number of objects are already selected.
        ///</summary>
        public bool AutoDeselect
        {
            get { return p_autoDeselect; }
            set { SetAutoDeselect(value, PropertyChangedSource.API); }
        }

        ///<summary>
        /// Adds an object to this SelectionGroup.
        ///</summary>
        ///<param name="obj">The object to add to the collection.</param>
        public void Add(T obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (_objs.Contains(obj))
                throw new InvalidOperationException("The specified SelectionGroup already contains the " +
                                                    "specified object.");
            _objs.Add(obj);
            // Setting the selector makes the object call SetSelected with its current state, so an
            // object that was already selected joins the group selected; this can fail under
            // MaxSelected.
            obj.SettableSelector = this;
        }

        ///<summary>
        /// Removes an object from this collection.
        ///</summary>
        ///<param name="obj">The object to remove.</param>
        ///<returns>Whether the operation succeeded.</returns>
        public bool Remove(T obj)
        {
            if (obj == null)
                return false;

            // The selector is cleared first, while the object is still in _objs and _selected,
            // because clearing it reads GetSelected through the group to keep the object's state.
            obj.SettableSelector = null;
            _selected.Remove(obj);
            // Any handlers for the object are dropped, so an object that is added again has to
            // subscribe again.
            _handlers.Remove(obj);
            return _objs.Remove(obj);
        }

        ///<summary>
        /// Removes all objects from this SelectionGroup.
        ///</summary>
        public void Clear()
        {
            // Removing from the end avoids shifting the list on each removal.
            while (Count > 0)
                Remove(_objs[_objs.Count - 1]);
        }

        ///<summary>
        /// Checks whether this SelectionGroup contains a specified object.
        ///</summary>
        ///<param name="obj">The object to look for.</param>
        ///<returns>Whether the specified object is an object that has been added to this collection.</returns>
        public bool Contains(T obj)
        {
            if (obj == null)
                return false;
            return _objs.Contains(obj);
        }

        ///<summary>
        /// Returns an enumerator that iterates through all objects that have been added to this SelectionGroup.
        ///</summary>
        ///<returns>An enumerator that iterates through all objects that have been added to this SelectionGroup.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return _objs.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ///<summary>
        /// Get whether the specified object is currently selected.
        ///</summary>
        ///<param name="obj">The object to query.</param>
        ///<returns>Whether the specified object is currently selected.</returns>
        public bool GetSelected(T obj)
        {
            if (!Contains(obj))
                throw new InvalidOperationException("The specified SelectionGroup does not contain the " +
                                                    "specified object.");
            return _selected.Contains(obj);
        }

        bool ISelector.GetSelected(ISelectable obj)
        {
            if (!(obj is T))
                throw new ArgumentException("The specified object is of the incorrect type.", "obj");
            return GetSelected((T) obj);
        }

        ///<summary>
        /// Sets whether the specified object is currently selected.
        ///</summary>
        ///<param name="obj">The object to update.</param>
        ///<param name="value">Whether to select the object.</param>
        ///<returns>Whether the object is selected after the operation has succeeded.</returns>
        public bool SetSelected(T obj, bool value)
        {
            if (!Contains(obj))
                throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

            // Asking for the current state counts as success and raises no events.
            if (GetSelected(obj) == value)
                return true;

            if (value) //Select
            {
                // A snapshot is needed because _selected is changed in place here, and the change
                // event compares the old list with the new one.
                List<T> oldSelected = new List<T>(_selected);

                //Make sure we don't pass the maximum number of things selectable
                if (_selected.Count >= p_maxSelected)
                    if (p_autoDeselect)
                        _selected.RemoveAt(0);
                    else
                        return false;

                _selected.Add(obj);
                InvokeSelectedObjectsChanged(oldSelected, _selected, PropertyChangedSource.API);
                return true;
            }
            else //Deselect
            {
                List<T> oldSelected = new List<T>(_selected);

                //Make sure we stay above the minimum number of things selectable
                if (_selected.Count <= p_minSelected)
                    return false;

                _selected.Remove(obj);
                InvokeSelectedObjectsChanged(oldSelected, _selected, PropertyChangedSource.API);
                return true;
            }
        }

        bool ISelector.SetSelected(ISelectable obj, bool value)
        {
            if(!(obj is T))
                throw new ArgumentException("The specified object is of the incorrect type.", "obj");

            return SetSelected((T)obj, value);
        }

        ///<summary>
        /// Attempts to set which objects are currently selected.
        ///</summary>
        ///<param name="objs">The objects whose selected state will be changed.</param>
        ///<param name="value">The new value of the selected state.</param>
        public void SetSelected(IEnumerable<T> objs, bool value)
        {
            // Each object is checked on its own, so a refusal partway through leaves the earlier
            // changes in place.
            foreach(T obj in objs)
                SetSelected(obj, value);
        }

        ///<summary>
        /// Attempts to set which objects are currently selected.
        ///</summary>
        ///<param name="objs">The objects to select.</param>
        public void SetSelected(IEnumerable<T> objs)
        {
            // This overload and SelectAll and SelectNone replace the whole list and skip the
            // MaxSelected and MinSelected checks. Any duplicates in objs are kept as they are.
            foreach(T obj in objs)
                if(!Contains(obj))
                    throw new InvalidOperationException("An object in the specified collection does not belong " +
                                                        "to the specified SelectionGroup.");
            // The old list is kept rather than copied, since _selected is replaced with a new list
            // and not changed in place.
            var old = _selected;
            _selected = new List<T>(objs);
            InvokeSelectedObjectsChanged(old, _selected, PropertyChangedSource.API);
        }

        ///<summary>
        /// Selects all objects in this SelectionGroup.
        ///</summary>
        public void SelectAll()
        {
            var old = _selected;
            _selected = new List<T>(_objs);
            InvokeSelectedObjectsChanged(old, _selected, PropertyChangedSource.API);
        }

        ///<summary>
        /// Deselects all objects in this SelectionGroup.
        ///</summary>
        public void SelectNone()
        {
            var old = _selected;
            _selected = new List<T>();
            InvokeSelectedObjectsChanged(old, _selected, PropertyChangedSource.API);
        }

        ///<summary>
        /// Subscribes to the SelectionChanged event.
        ///</summary>
        ///<param name="obj">The object to subscribe to.</param>
        ///<param name="handler">The EventHandler to subscribe.</param>
        /// <exception cref="InvalidOperationException">Thrown when the specified object is not
        /// in the specified SelectionGroup.</exception>
        public void SubscribeSelectionChanged(T obj, EventHandler<SelectionEventArgs> handler)
        {
            if (!Contains(obj))
                throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

            // Handlers are chained per object, and each one is called only when that object's own
            // state changes.
            if (_handlers.ContainsKey(obj))
                _handlers[obj] += handler;
            else
                _handlers.Add(obj, handler);
        }

        void ISelector.SubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler)
        {
            if (!(obj is T))
                throw new ArgumentException("The specified object is of the incorrect type.", "obj");
            
            SubscribeSelectionChanged((T)obj, handler);
        }

        ///<summary>
        /// Unsubscribes from the SelectionChanged event.
        ///</summary>
        ///<param name="obj">The object to unsubscribe from.</param>
        ///<param name="handler">The EventHandler to unsubscribe.</param>
        /// <exception cref="InvalidOperationException">Thrown when the specified object is not
        /// in the specified SelectionGroup.</exception>
        public void UnsubscribeSelectionChanged(T obj, EventHandler<SelectionEventArgs> handler)
        {
            if (!Contains(obj))
                throw new InvalidOperationException("The specified SelectionGroup does not contain the specified object.");

            if (_handlers.ContainsKey(obj))
            {
                EventHandler<SelectionEventArgs> remaining = _handlers[obj] - handler;
                // Removing the last handler drops the key, so _handlers never holds null entries.
                if (remaining == null)
                    _handlers.Remove(obj);
                else
                    _handlers[obj] = remaining;
            }
        }

        void ISelector.UnsubscribeSelectionChanged(ISelectable obj, EventHandler<SelectionEventArgs> handler)
        {
            if (!(obj is T))
                throw new ArgumentException("The specified object is of the incorrect type.", "obj");
            
            UnsubscribeSelectionChanged((T)obj, handler);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            _objs.CopyTo(array, arrayIndex);
        }

        ///<summary>
        /// Invokes MaxSelectedChanged.
        ///</summary>
        ///<param name="source">The source.</param>
        private void InvokeMaxSelectedChanged(PropertyChangedSource source)
        {
            if (MaxSelectedChanged != null)
                MaxSelectedChanged(this, new PropertyChangedEventArgs(source));
        }

        ///<summary>
        /// Invokes MinSelectedChanged.
        ///</summary>
        ///<param name="source">The source.</param>
        private void InvokeMinSelectedChanged(PropertyChangedSource source)
        {
            if (MinSelectedChanged != null)
                MinSelectedChanged(this, new PropertyChangedEventArgs(source));
        }

        ///<summary>
        /// Invokes AutoDeselectChanged.
        ///</summary>
        ///<param name="source">The source.</param>
        private void InvokeAutoDeselectChanged(PropertyChangedSource source)
        {
            if (AutoDeselectChanged != null)
                AutoDeselectChanged(this, new PropertyChangedEventArgs(source));
        }

        ///<summary>
        /// Invokes SelectedObjectsChanged.
        ///</summary>
        ///<param name="oldSelected">The old list.</param>
        /// <param name="newSelected">The new list.</param>
        /// <param name="source">The source.</param>
        private void InvokeSelectedObjectsChanged(ICollection<T> oldSelected, ICollection<T> newSelected, 
                                                    PropertyChangedSource source)
        {
            // changed holds the symmetric difference of the two lists. For example, old A, B and
            // new B, C give A, C.
            List<T> changed = new List<T>();
            foreach (T obj in oldSelected)
                if (!newSelected.Contains(obj))
                    changed.Add(obj);
            foreach (T obj in newSelected)
                if (!oldSelected.Contains(obj) && !changed.Contains(obj))
                    changed.Add(obj);

            // The group-wide event fires before any per-object handlers, and only when the
            // membership actually changed.
            if(changed.Count > 0 && SelectedObjectsChanged != null)
                SelectedObjectsChanged(this, new PropertyChangedEventArgs(source));

            foreach(T obj in changed)
                if(_handlers.ContainsKey(obj))
                    _handlers[obj](this, new SelectionEventArgs(obj));
        }

        ///<summary>
        /// Sets p_maxSelected.
        ///</summary>
        ///<param name="value">The value.</param>
        ///<param name="source">The source.</param>
        protected void SetMaxSelected(int value, PropertyChangedSource source)
        {
            // No check is made against the current selection, so lowering MaxSelected leaves extra
            // items selected until selections change.
            int old = p_maxSelected;
            p_maxSelected = value;

            if(old != p_maxSelected)
                InvokeMaxSelectedChanged(source);
        } 

        ///<summary>
        /// Sets p_minSelected.
        ///</summary>
        ///<param name="value">The value.</param>
        ///<param name="source">The source.</param>
        protected void SetMinSelected(int value, PropertyChangedSource source)
        {
            int old = p_minSelected;
            p_minSelected = value;

            if(old != p_minSelected)
                InvokeMinSelectedChanged(source);
        }

        ///<summary>
        /// Sets p_autoDeselect.
        ///</summary>
        ///<param name="value">The value.</param>
        ///<param name="source">The source.</param>
        protected void SetAutoDeselect(bool value, PropertyChangedSource source)
        {
            bool old = p_autoDeselect;
            p_autoDeselect = value;

            if(old != p_autoDeselect)
                InvokeAutoDeselectChanged(source);
        }
    }
}
