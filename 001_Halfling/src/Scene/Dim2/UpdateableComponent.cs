using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Classes deriving from this class can be attached to nodes as components, and can be updated by
    /// a SceneRoot.
    /// </summary>
    public abstract class UpdateableComponent : Component, IUpdateableSceneObject
    {
        /// <summary>
        /// _needsReAdd stops several changes in one frame from queuing more than one re-add;
        /// _active mirrors ActiveP.
        /// </summary>
        private bool _needsReAdd, _active;
        private int _sort;
        /// <summary>
        /// Callbacks queued here run once each, in order, before the next Update.
        /// </summary>
        private readonly Queue<UpdateCallback> _preUpdateCallbacks = new Queue<UpdateCallback>();

        /// <summary>
        /// Constructor.
        /// </summary>
        protected UpdateableComponent()
        {
            Attached += OnAttached;
            Detaching += OnDetaching;
            Enabled += OnEnabled;
            Disabled += OnDisabled;
            AddPropertyOutdatedPreSceneUpdateHandler(typeof(ActiveP), OnActiveChanged, true);
            AddPropertyOutdatedPreSceneUpdateHandler(typeof(UpdateSortP), OnUpdateSortChanged, true);
        }

        void IUpdateableSceneObject.Update(Clock clock, SceneRoot root)
        {
            // Draining until empty also runs callbacks that earlier callbacks enqueue during this
            // loop.
            while (_preUpdateCallbacks.Count > 0)
                _preUpdateCallbacks.Dequeue().Invoke(clock, root);
            Update(clock, root);
        }

        /// <summary>
        /// Updates the object.
        /// </summary>
        /// <param name="clock">The update clock.</param>
        /// <param name="root">The SceneRoot that is updating the object.</param>
        protected abstract void Update(Clock clock, SceneRoot root);

        /// <summary>
        /// A method that specifies where this object should be placed in a collection of updateables in comparison to another.
        /// If this method returns a negative number, the collection should be sorted {this, otherObj}, otherwise {otherObj, this}.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>The comparison value.</returns>
        public virtual int CompareUpdateOrderTo(IUpdateableSceneObject obj)
        {
            // Orders by UpdateSortP ascending; objects that are not UpdateableComponents compare
            // as equal. The subtraction can overflow for sort values far apart in sign.
            return obj is UpdateableComponent ? _sort - ((UpdateableComponent)obj)._sort : 0;
        }

        /// <summary>
        /// Adds a callback to be called once before the next call of the object's Update(Clock, SceneRoot) method.
        /// </summary>
        /// <param name="callback">The callback.</param>
        protected void AddOneTimePreUpdateCallback(UpdateCallback callback)
        {
            _preUpdateCallbacks.Enqueue(callback);
        }

        /// <summary>
        /// Adds an event handler that is tied to specific properties. When the property is set, the handler will 
        /// be added as a one-time pre CurrentScene.Root.Update call, so it will be called right before the next
        /// call of the object's Update(Clock, SceneRoot) method. If callOnceRegardless is true, it will also
        /// immediately call the handler passing the node and a PropertyEventArgs object, as if the property
        /// was set.
        /// </summary>
        /// <param name="propertyType">The property the handler is tied to.</param>
        /// <param name="handler">The event handler.</param>
        /// <param name="callOnceRegardless">True to immediately call the handler passing the node and a PropertyEventArgs
        /// object, as if the property was set.</param>
        protected void AddPropertyOutdatedPreUpdateHandler(Type propertyType, EventHandler<PropertyEventArgs> handler, bool callOnceRegardless = false)
        {
            // Each registration gets its own flag so the handler is queued at most once until it
            // has run.
            var added = new Wrapper<bool>(false);
            AddPropertyOutdatedPreUpdateHandler(added, handler, propertyType, callOnceRegardless);
        }

        /// <summary>
        /// Adds an event handler that is tied to specific properties. When the properties are set, the handler will 
        /// be added as a one-time pre CurrentScene.Root.Update call, so it will be called right before the next
        /// call of the object's Update(Clock, SceneRoot) method. If callOnceRegardless is true, it will also
        /// immediately call the handler passing the node and a PropertyEventArgs object, as if the property
        /// was set.
        /// </summary>
        /// <param name="propertyTypes">The properties the handler is tied to.</param>
        /// <param name="handler">The event handler.</param>
        /// <param name="callOnceRegardless">True to immediately call the handler passing the node and a PropertyEventArgs
        /// object, as if the property was set.</param>
        protected void AddPropertiesOutdatedPreUpdateHandler(Type[] propertyTypes, EventHandler<PropertyEventArgs> handler, bool callOnceRegardless = false)
        {
            var added = new Wrapper<bool>(false);
            foreach (var type in propertyTypes)
            {
                AddPropertyOutdatedPreUpdateHandler(added, handler, type, callOnceRegardless);
                // With several properties, only the first registration triggers the initial call,
                // so the handler runs once rather than once per property.
                callOnceRegardless = false;
            }
        }

        private void AddPropertyOutdatedPreUpdateHandler(Wrapper<bool> currentlyAdded, EventHandler<PropertyEventArgs> handler, Type propertyType, bool callOnceRegardless)
        {
            var actualPreUpdateCallback = new UpdateCallback((clock, root) =>
            {
                // The flag is cleared before the handler runs, so a property set inside the
                // handler queues it again for the following update.
                currentlyAdded.Value = false;
                handler(Node, new PropertyEventArgs(propertyType));
            });
            var propertyOutdatedHandler = new EventHandler<PropertyEventArgs>((s, e) =>
            {
                // Repeated property changes before the next update collapse into one handler call.
                if (!currentlyAdded.Value)
                {
                    AddOneTimePreUpdateCallback(actualPreUpdateCallback);
                    currentlyAdded.Value = true;
                }
            });
            AddPropertyOutdatedHandler(propertyType, propertyOutdatedHandler);
            if (callOnceRegardless)
                propertyOutdatedHandler(Node, new PropertyEventArgs(propertyType));
        }

        private void OnAttached(object sender, EventArgs e)
        {
            Node.Parented += OnParented;
            Node.Unparenting += OnUnparenting;
            // A node attached while already parented would never raise Parented, so the parented
            // path runs immediately.
            if (Node.Parent != null) OnParented(sender, e);
        }

        private void OnDetaching(object sender, EventArgs e)
        {
            Node.Parented -= OnParented;
            Node.Unparenting -= OnUnparenting;
            // Mirrors OnAttached: removes this from the root's updateables if the node is still in
            // a tree.
            if (Node.Parent != null) OnUnparenting(sender, e);
        }

        private void OnParented(object sender, EventArgs e)
        {
            SetNeedsReAdd();
        }

        private void OnUnparenting(object sender, EventArgs e)
        {
            // Clearing the flag makes a pending re-add do nothing, so a queued callback cannot
            // re-add this after it leaves the tree.
            _needsReAdd = false;
            // Removal is immediate rather than deferred, because Node.Root is reached through the
            // parent that is about to go.
            if (Node.Root != null) Node.Root.Updateables.Remove(this);
        }

        private void OnEnabled(object sender, EventArgs e)
        {
            SetNeedsReAdd();
        }

        private void OnDisabled(object sender, EventArgs e)
        {
            SetNeedsReAdd();
        }

        /// <summary>
        /// Signals that the object's position in the scene root's collection of updateable objects may need to
        /// be re-evaluated.
        /// </summary>
        protected void SetNeedsReAdd()
        {
            // Without a root there is no collection to update; attaching later triggers
            // OnParented, which calls this again.
            if (Node != null && Node.Root != null && !_needsReAdd)
            {
                _needsReAdd = true;
                AddOneTimePreSceneUpdateCallback(ReAddCallback);
            }
        }

        private void ReAddCallback(Clock clock, SceneRoot root)
        {
            ReAdd();
        }

        private void ReAdd()
        {
            if (_needsReAdd)
            {
                // Remove then conditionally add, so a sort change re-inserts at the new position
                // and a disabled or inactive object is dropped.
                Node.Root.Updateables.Remove(this);
                // Updates happen only while ActiveP is true and the component is enabled.
                if (_active && IsEnabled)
                    Node.Root.Updateables.Add(this);
                _needsReAdd = false;
            }
        }

        private void OnActiveChanged(object sender, EventArgs e)
        {
            var val = (bool)Node.Properties.Get<ActiveP>(true);
            // Only a real change causes a re-add, so setting the same value does not reshuffle the
            // collection.
            if (val != _active)
            {
                _active = val;
                SetNeedsReAdd();
            }
        }

        private void OnUpdateSortChanged(object sender, EventArgs e)
        {
            var val = (int)Node.Properties.Get<UpdateSortP>(true);
            // A new sort value needs a re-add because the collection's position is decided when
            // the object is added.
            if (val != _sort)
            {
                _sort = val;
                SetNeedsReAdd();
            }
        }
    }
}
