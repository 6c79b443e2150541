using System;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Scene.Dim2 {

	/// <summary>
	/// Base component class. Used to add behaviours to a node.
	/// </summary>
	public abstract class Component {

		#region Component methods
		/// <summary>
		/// A node has started being attached to a node,
		/// but the node's parent isn't parented to a SceneRoot (yet).
		/// This happens before PropertyOutdated will be called for each Property in Node.Properties.
		/// </summary>
		public event EventHandler<NodeEventArgs> Attaching;
		/// <summary>
		/// A node has been attached to a node,
		/// but the node's parent isn't parented to a SceneRoot (yet).
		/// This happens after PropertyOutdated has been called for each Property in Node.Properties (if any).
		/// </summary>
		public event EventHandler<NodeEventArgs> Attached;

		/// <summary>
		/// This component will soon start being detached from a node,
		/// but the node's parent may still be parented to a SceneRoot.
		/// This happens before PropertyOutdated will be called for each Property in Node.Properties.
		/// </summary>
		public event EventHandler<NodeEventArgs> Detaching;
		/// <summary>
		/// This component has recently been detached from a node,
		/// but the node's parent may still be parented to a SceneRoot.
		/// This happens after PropertyOutdated will have been called for each Property in Node.Properties.
		/// </summary>
		public event EventHandler<NodeEventArgs> Detached;

		/// <summary>
		/// This component has been enabled.
		/// </summary>
		public event EventHandler<EventArgs> Enabled;
		/// <summary>
		/// This component has been disabled.
		/// </summary>
		public event EventHandler<EventArgs> Disabled;

		/// <summary>
		/// Returns whether this component is enabled and active or not.
		/// </summary>
		public bool IsEnabled {
			// Plain read of the backing flag; a disabled component still receives every callback,
			// so handlers must check this themselves.
			get {
				return p_isEnabled;
			}
			set {
				// Only an actual change fires Enabled or Disabled, so setting the same value twice
				// raises nothing.
				if (value != p_isEnabled) {
					// The flag is stored before the event fires, so handlers already read the new
					// state.
					p_isEnabled = value;
					if (value) {
						InvokeEnabled();
					} else {
						InvokeDisabled();
					}
				}
			}
		}

		/// <summary>
		/// The node this component is attached to.
		/// Acts as a way to access the node.
		/// </summary>
		public Node Node { get; internal set; }

		/// <summary>
		/// MultiDictionary with a property type for the key and all callbacks attached for this property for the value.
		/// </summary>
		private readonly MultiDictionary<Type, EventHandler<PropertyEventArgs>> _propertyOutdatedHandlers =
			new MultiDictionary<Type, EventHandler<PropertyEventArgs>>(false);

		/// Collection of DrawCallbacks added to schedule for the next pre-render of the scene.
		/// These we added using AddOneTimePreSceneDrawCallback and we keep track of these so we can find out
		/// if callbacks have been added to the node's parent, if it changes, and we will have to add them to the
		/// root of the scene.
		private readonly LinkedList<DrawCallback> _preSceneDrawCallbacksAdded = new LinkedList<DrawCallback>();

		/// Same as _preSceneDrawCalbacksAdded but for pre-scene update callbacks.
		private readonly LinkedList<UpdateCallback> _preSceneUpdateCallbacksAdded = new LinkedList<UpdateCallback>();

		/// <summary>
		/// Keeps track of the enabled state of this component, if this is true, components have to check on every callback received,
		/// for performance, it's recommended that you remove components when they aren't needed, to avoid checking this state in every
		/// frame or every time a relevant property gets outdated.
		/// </summary>
		private bool p_isEnabled = true;

		/// Sets up default Component behaviours.
		protected Component() {
			// Fire OnAttached when this component gets attached, and OnDetaching when the component is detaching.
			Attached += OnAttached;
			// Subscribed in the base constructor, so these run before any handler a derived
			// constructor adds to the same events.
			Detaching += OnDetaching;
		}

		/// <summary>
		/// Adds handler as a property outdated handler for a certain property type, if
		/// it's called, the Component verifies if the property outdated needs a recalculation for
		/// it's state from another component.
		/// </summary>
		/// <param name="propertyType">Property type that handler is registered for.</param>
		/// <param name="callback">Handler that gets called.</param>
		protected void AddPropertyOutdatedHandler(Type propertyType, EventHandler<PropertyEventArgs> callback) {
			if (propertyType == null) throw new ArgumentNullException("propertyType");
			if (callback == null) throw new ArgumentNullException("callback");
			// Handlers are kept here even while unattached, so OnAttached can register them on
			// whatever node the component joins later.
			_propertyOutdatedHandlers.Add(propertyType, callback); // If node is not null then automatically added this handler.
			// When already attached, the handler goes straight onto the node's properties;
			// otherwise OnAttached adds it on attach.
			if (Node != null) {
				Node.Properties.AddOutdatedHandler(propertyType, callback);
			}
		}

		/// <summary>
		/// Removes handler as a property outdated handler for a certain property type.
		/// </summary>
		/// <param name="propertyType">Property type that handler is registered for.</param>
		/// <param name="callback">Handler that gets called.</param>
		/// <returns>Returns whether the handler was registered and is now removed.</returns>
		protected bool RemovePropertyOutdatedHandler(Type propertyType, EventHandler<PropertyEventArgs> callback) {
			if (propertyType == null) throw new ArgumentNullException("propertyType");
			// The node is unregistered first, whether or not the handler was ever recorded here;
			// the return value reflects only the local record.
			if (Node != null) {
				Node.Properties.RemoveOutdatedHandler(propertyType, callback);
			}
			return _propertyOutdatedHandlers.Remove(propertyType, callback);
		}

		/// <summary>
		/// Schedules callback to be called right before the next pre-render of the scene.
		/// This method also re-schedules callbacks if the node attached changes it's parent.
		/// </summary>
		/// <param name="callback">Callback to be called right before the next pre-render of the scene.</param>
		protected void AddOneTimePreSceneDrawCallback(DrawCallback callback) {
			// The callback is recorded before it reaches the root, so OnParented can re-send it if
			// the node has no root yet or moves to another root.
			_preSceneDrawCallbacksAdded.AddLast(callback);
			AddOneTimePreSceneDrawCallbackToRoot(callback);
		}

		/// <summary>
		/// Helper method to add the one-time callback in root, also tracking if a callback has been called and
		/// removes it from the _preSceneDrawCallbacksAdded collection so we know which to re-insert and which not to,
		/// as they are currently already inserted into root.
		/// </summary>
		/// <param name="callback">Callback to forward to root with a wrapper that adds self-management.</param>
		private void AddOneTimePreSceneDrawCallbackToRoot(DrawCallback callback) {
			DrawCallback preSceneCallbackWrapper = delegate(Halfling.Graphics.Display dis, Timing.Clock clock,
				Viewport viewport, CameraC camera, SceneRoot root, Geometry.Dim2.Rect viewRect) {
				// A wrapper left in an old root does nothing after the node moves or detaches,
				// because the root it is called with no longer matches.
				if (Node != null && root == Node.Root) {
					// Remove succeeds only for the first wrapper that runs, so a callback re-sent
					// to a new root still runs at most once.
					if (_preSceneDrawCallbacksAdded.Remove(callback)) {
						callback(dis, clock, viewport, camera, root, viewRect);
					}
				}
			};
			// With no root the callback waits in the list and OnParented forwards it once a root
			// exists.
			if (Node != null && Node.Root != null) {
				Node.Root.AddOneTimePreDrawCallback(preSceneCallbackWrapper);
			}
		}

		/// <summary>
		/// A helper wrapper for adding a handler when a certain property becomes outdated,
		/// the handler is placed in the pre-scene draw queue, so it is called
		/// just before the next pre-scene draw callbacks are called.
		/// </summary>
		/// <param name="propertyType">Type of property to add the callback for.</param>
		/// <param name="handler">The handler to call.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for PropertyOutdated to be called.</param>
		protected void AddPropertyOutdatedPreSceneDrawHandler(Type propertyType, EventHandler<PropertyEventArgs> handler,
			bool callOnceRegardless = false) {
			// Each registration gets its own flag, so separate handlers never block each other's
			// scheduling.
			Wrapper<bool> currentlyAdded = new Wrapper<bool>(false);
			AddPropertyOutdatedPreSceneDrawHandler(currentlyAdded, handler, propertyType, callOnceRegardless);
		}

		/// <summary>
		/// A helper wrapper for adding a handler when a certain collection of properties become outdated,
		/// the handler is placed in the pre-scene draw queue, so it is called
		/// just before the next pre-scene draw callbacks are called.
		/// </summary>
		/// <param name="propertyTypes">Types of properties to add the callback for.</param>
		/// <param name="handler">The handler to call.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for PropertyOutdated to be called.</param>
		protected void AddPropertiesOutdatedPreSceneDrawHandler(Type[] propertyTypes, EventHandler<PropertyEventArgs> handler,
			bool callOnceRegardless = false) {
			/// Wrapper is used so different property types can be controlled with the same variable to make sure handler is added only once.
			Wrapper<bool> currentlyAdded = new Wrapper<bool>(false);
			// All types share one flag, so several outdated properties before the next draw still
			// queue the handler only once.
			foreach (Type propertyType in propertyTypes) {
				AddPropertyOutdatedPreSceneDrawHandler(currentlyAdded, handler, propertyType, callOnceRegardless);
				// Only the first type triggers the initial call; the shared flag would ignore
				// later ones anyway.
				callOnceRegardless = false; /// No need to call more than once
			}
		}

		/// <summary>
		/// Adds handler for property outdated where handler is executed just before a prerender is executed.
		/// </summary>
		/// <param name="currentlyAdded">
		/// Wrapper class to know whether callback currently added and ready to run, so the same callback isn't added twice,
		/// if property outdated handler is called twice before the next drawcallback is called, the callback is only added once.
		/// </param>
		/// <param name="handler">Handler to call in pre-world draw callback.</param>
		/// <param name="propertyType">Property type to add.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for first PropertyOutdated.</param>
		private void AddPropertyOutdatedPreSceneDrawHandler(Wrapper<bool> currentlyAdded, EventHandler<PropertyEventArgs> handler,
			Type propertyType, bool callOnceRegardless) {
			/// Wrapper for final draw callback handler that is added to the scene.
			/// This wrapper is so that when the callback is actually executed, whether it needs to be re-run needs to be kept track of.
			DrawCallback actualPreDrawCallback = delegate {
				// Cleared before the handler runs, so a property outdated inside the handler
				// schedules a fresh callback for the next draw.
				currentlyAdded.Value = false; // It was just pre-drawn.
				// The handler receives the node, not the component, as sender.
				handler(Node, new PropertyEventArgs(propertyType));
			};
			/// Handler for property outdated events, this only adds the pre-scene callbacks,
			/// but keeps track of the current handler added, so it isn't added multiple times.
			EventHandler<PropertyEventArgs> propertyOutdatedHandler = delegate {
				// Add one-time callback for pre-scene draw for this property type to make sure
				// rendering information is correct for a drawcall.
				if (!currentlyAdded.Value) {
					// This schedules through the scene root, so it waits until the node belongs to
					// a root and then runs once before that root's next pre-draw.
					AddOneTimePreSceneDrawCallback(actualPreDrawCallback);
					// No need to add this when it's already added until
					// the next pre-draw has been executed, after which
					// this will be set to false, and a new one-time callback will be added if needed.
					currentlyAdded.Value = true;
				}
			};
			// Registered before the optional first call, so the property is already watched when
			// the first callback is queued.
			AddPropertyOutdatedHandler(propertyType, propertyOutdatedHandler);
			/// Call now to make sure property outdated is called first time,
			/// but pre-draw callback isn't.
			if (callOnceRegardless) {
				// This only schedules the handler; it does not run it now, so values are not read
				// before the node and its properties are ready.
				propertyOutdatedHandler(Node, new PropertyEventArgs(propertyType));
			}
		}

		/// <summary>
		/// Schedules callback to be called right before the next pre-scene update.
		/// This method also re-schedules callbacks if the node attached changes it's parent.
		/// </summary>
		/// <param name="callback">Callback to be called right before the next pre-scene update.</param>
		protected void AddOneTimePreSceneUpdateCallback(UpdateCallback callback) {
			// Same bookkeeping as the draw path: recorded first so OnParented can re-send
			// callbacks that have not yet run.
			_preSceneUpdateCallbacksAdded.AddLast(callback);
			AddOneTimePreSceneUpdateCallbackToRoot(callback);
		}

		/// <summary>
		/// Helper method to add the one-time callback in root, also tracking if a callback has been called and
		/// removes it from the _preSceneUpdateCallbacksAdded collection so we know which to re-insert and which not to,
		/// as they are currently already inserted into root.
		/// </summary>
		/// <param name="callback">Callback to forward to root with a wrapper that adds self-management.</param>
		private void AddOneTimePreSceneUpdateCallbackToRoot(UpdateCallback callback) {
			UpdateCallback preSceneCallbackWrapper = delegate(Timing.Clock clock, SceneRoot root) {
				// Stale wrappers in a previous root are ignored because the root passed in must
				// match the node's current root.
				if (Node != null && root == Node.Root) {
					// Only the first wrapper to remove the callback calls it, so duplicates across
					// roots never run it twice.
					if (_preSceneUpdateCallbacksAdded.Remove(callback)) {
						callback(clock, root);
					}
				}
			};
			// Without a root nothing is scheduled yet; the entry stays in the list for OnParented.
			if (Node != null && Node.Root != null) {
				Node.Root.AddOneTimePreUpdateCallback(preSceneCallbackWrapper);
			}
		}

		/// <summary>
		/// A helper wrapper for adding a handler when a certain property becomes outdated,
		/// the handler is placed in the pre-scene update queue, so it is called
		/// just before the next pre-scene update callbacks are called.
		/// </summary>
		/// <param name="propertyType">Type of property to add the callback for.</param>
		/// <param name="handler">The handler to call.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for PropertyOutdated to be called.</param>
		protected void AddPropertyOutdatedPreSceneUpdateHandler(Type propertyType, EventHandler<PropertyEventArgs> handler,
			bool callOnceRegardless = false) {
			/// Wrapper is used so different property types can be controlled with the same variable to make sure handler is added only once.
			Wrapper<bool> currentlyAdded = new Wrapper<bool>(false);
			// A fresh flag per registration keeps separate handlers independent.
			AddPropertyOutdatedPreSceneUpdateHandler(currentlyAdded, handler, propertyType, callOnceRegardless);
		}

		/// <summary>
		/// A helper wrapper for adding a handler when a certain collection of properties become outdated,
		/// the handler is placed in the pre-scene update queue, so it is called
		/// just before the next pre-scene update callbacks are called.
		/// </summary>
		/// <param name="propertyTypes">Types of properties to add the callback for.</param>
		/// <param name="handler">The handler to call.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for PropertyOutdated to be called.</param>
		protected void AddPropertiesOutdatedPreSceneUpdateHandler(Type[] propertyTypes, EventHandler<PropertyEventArgs> handler,
			bool callOnceRegardless = false) {
			/// Wrapper is used so different property types can be controlled with the same variable to make sure handler is added only once.
			Wrapper<bool> currentlyAdded = new Wrapper<bool>(false);
			// One shared flag across all types, so the handler is queued at most once per
			// pre-update no matter how many of them change.
			foreach (Type propertyType in propertyTypes) {
				AddPropertyOutdatedPreSceneUpdateHandler(currentlyAdded, handler, propertyType, callOnceRegardless);
				// Only the first type triggers the initial call.
				callOnceRegardless = false; /// No need to call more than once
			}
		}

		/// <summary>
		/// Helper method for adding a handler when a certain property becomes outdated, the handler is added to
		/// the pre-scene update queue instead of being immediately executed.
		/// </summary>
		/// <param name="currentlyAdded">Wrapper for whether it's already been added or not, to make sure callback is only added once.</param>
		/// <param name="handler">Handler to call.</param>
		/// <param name="propertyType">Type of property to call handler for.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for PropertyOutdated to be called.</param>
		private void AddPropertyOutdatedPreSceneUpdateHandler(Wrapper<bool> currentlyAdded, EventHandler<PropertyEventArgs> handler,
			Type propertyType, bool callOnceRegardless) {
			/// Wrapper for final update callback handler that is added to the scene.
			UpdateCallback actualPreUpdateCallback = delegate {
				// Cleared first so a change made by the handler can schedule the next run.
				currentlyAdded.Value = false; // It was just updated.
				handler(Node, new PropertyEventArgs(propertyType));
			};
			/// Handler for property outdated events, this only adds the pre-scene callbacks,
			/// but keeps track of the current handler added, so it isn't added multiple times.
			EventHandler<PropertyEventArgs> propertyOutdatedHandler = delegate {
				// Add one-time callback for pre-scene update for this property type to make sure
				// update occurs only if neccessary, just before scene update.
				if (!currentlyAdded.Value) {
					// Scheduling goes through the scene root, so nothing runs while the node has
					// no root.
					AddOneTimePreSceneUpdateCallback(actualPreUpdateCallback);
					// No need to add this when it's already added until
					// the next pre-update has been executed, after which
					// this will be set to false, and a new one-time callback will be added if needed.
					currentlyAdded.Value = true;
				}
			};
			// Registered before the optional first call so later changes are already tracked.
			AddPropertyOutdatedHandler(propertyType, propertyOutdatedHandler);
			/// Call now to make sure property outdated is called first time,
			/// but pre-update callback isn't.
			if (callOnceRegardless) {
				// Queues the first update rather than running the handler immediately.
				propertyOutdatedHandler(Node, new PropertyEventArgs(propertyType));
			}
		}

		#region Internal component methods
		/// <summary>
		/// Called when component is attached,
		/// and reacts by attaching to parents, and checking parent's scene root.
		/// </summary>
		/// <param name="sender">Node that component now is attached to.</param>
		/// <param name="e">Event arguments.</param>
		private void OnAttached(object sender, EventArgs e) {
			/// Register to notify of parent change
			Node.Parented += OnParented;
			/// Register added property outdated callbacks so they are called corrently for this node's properties.
			foreach (var propertyCallback in _propertyOutdatedHandlers) {
				// Every stored handler is added to the new node, including those registered before
				// attach.
				foreach (var callback in propertyCallback.Value) {
					Node.Properties.AddOutdatedHandler(propertyCallback.Key, callback);
				}
			}
			// Call all property outdated handlers once, as this is the first time this component is attached.
			foreach (var propertyCallback in _propertyOutdatedHandlers.Clone()) {
				foreach (var callback in propertyCallback.Value) {
					/// Make sure the component decides whether it is necessary on recalculation of values on the first attach.
					callback(sender, new PropertyEventArgs(propertyCallback.Key));
				}
			}
			/// Call parented too, if already parented.
			/// Since it will not be parented right away.
			if (Node.Parent != null) {
				// Parented only fires on later parent changes, so an already parented node would
				// otherwise never re-send pending callbacks.
				OnParented(sender, e);
			}

		}

		/// <summary>
		/// Called when component is detaching,
		/// and reacts by unparenting away from parents.
		/// </summary>
		/// <param name="sender">Node that component is now being detatched from.</param>
		/// <param name="e">Event arguments.</param>
		private void OnDetaching(object sender, EventArgs e) {
			/// Clean up listeners
			Node.Parented -= OnParented;
			/// Remove collected property outdated callbacks for properties.
			foreach (var propertyCallback in _propertyOutdatedHandlers) {
				foreach (var callback in propertyCallback.Value) {
					// Every handler added on attach is removed here, so a detached component no
					// longer reacts to the old node's properties.
					Node.Properties.RemoveOutdatedHandler(propertyCallback.Key, callback);
				}
			}
		}

		/// <summary>
		/// The node this component is attached to was re-parented,
		/// and this will attach to the new parent's scene root,
		/// if there is a new parent and it has a scene root.
		/// (i.e. the node's scene root changes, because of re-parenting, and the component needs to know).
		/// </summary>
		/// <param name="sender">Node that now has a different parent hierarchy.</param>
		/// <param name="e">Event arguments.</param>
		private void OnParented(object sender, EventArgs e) {
			// With no root there is nothing to schedule into; the pending lists are kept for a
			// later parent change.
			if (Node.Root != null) {
				/// Callbacks makes sure self-management remains for one-time callbacks added that has gone through already.
				/// Only the ones that haven't been called yet should be added again.
				foreach (DrawCallback callback in _preSceneDrawCallbacksAdded) {
					// Only callbacks that have not run are still listed; wrappers left in the old
					// root do nothing because the root no longer matches.
					AddOneTimePreSceneDrawCallbackToRoot(callback);
				}
				foreach (UpdateCallback callback in _preSceneUpdateCallbacksAdded) {
					AddOneTimePreSceneUpdateCallbackToRoot(callback);
				}
			}
		}

		/// <summary>
		/// Invokes Attaching event.
		/// </summary>
		/// <param name="node">Node the component is attaching to.</param>
		internal void InvokeAttaching(Node node) {
			// Copy-free null check; the event may have no subscribers.
			if (Attaching != null) Attaching(this, new NodeEventArgs(node));
		}
		/// <summary>
		/// Invokes Attached event.
		/// </summary>
		/// <param name="node">Node the component has attached to.</param>
		internal void InvokeAttached(Node node) {
			if (Attached != null) Attached(this, new NodeEventArgs(node));
		}
		/// <summary>
		/// Invokes Detaching event.
		/// </summary>
		/// <param name="node">Node the component is detaching from.</param>
		internal void InvokeDetaching(Node node) {
			if (Detaching != null) Detaching(this, new NodeEventArgs(node));
		}
		/// <summary>
		/// Invokes Detached event.
		/// </summary>
		/// <param name="node">Node the component has detached from.</param>
		internal void InvokeDetached(Node node) {
			if (Detached != null) Detached(this, new NodeEventArgs(node));
		}
		/// <summary>
		/// Invokes Enabled event.
		/// </summary>
		private void InvokeEnabled() {
			if (Enabled != null) Enabled(this, EventArgs.Empty);
		}
		/// <summary>
		/// Invokes Disabled event.
		/// </summary>
		private void InvokeDisabled() {
			if (Disabled != null) Disabled(this, EventArgs.Empty);
		}
		#endregion
		#endregion
	}

}
