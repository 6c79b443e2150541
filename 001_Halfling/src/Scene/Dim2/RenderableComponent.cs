using System;
using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene.Dim2 {

	/// <summary>
	/// Handles system-wide renderable scene objects for the scene.
	/// </summary>
	public abstract class RenderableComponent : Component, IRenderableSceneObject {
		/// <summary>
		/// Value indicating whether the component has to be rebounded.
		/// </summary>
		private bool _needsReBound;
		/// <summary>
		/// Store last bounds, so we can remove the renderable object
		/// from hierarchy if it gets updated.
		/// </summary>
		private Rect? _lastBounds;

		#region Copies of properties needed to implement IRenderableSceneObject.
		/// <summary>
		/// Whether the mesh is visible or not.
		/// </summary>
		private bool _visible;
		/// <summary>
		/// Sort index of objects in the same object
		/// </summary>
		private int _sort;
		/// <summary>
		/// TargetBlendMode to use for rendering.
		/// </summary>
		private TargetBlendMode _targetBlendMode;
		/// <summary>
		/// Whether color writing will take place or not.
		/// <c>true</c> means color writing is enabled, <c>false</c> means disabled.
		/// </summary>
		private bool _colorWritingEnable;
		/// <summary>
		/// Whether depth writing will be enabled or not.
		/// <c>true</c> means depth writing will be enabled, <c>false</c> means disabled.
		/// </summary>
		private bool _depthWritingEnable;
		/// <summary>
		/// Whether depth testing will be enabled or not.
		/// <c>true</c> means depth testing will be enabled, <c>false</c> means disabled.
		/// </summary>
		private bool _depthTestingEnable;
		/// <summary>
		/// Whether stencil writing will be enabled or not.
		/// <c>true</c> means stencil writing will be enabled, <c>false</c> means disabled.
		/// </summary>
		private bool _stencilWritingEnable;
		/// <summary>
		/// Whether stencil testing will be enabled or not.
		/// <c>true</c> means stencil testing will be enabled, <c>false</c> means disabled.
		/// </summary>
		private bool _stencilTestingEnable;
		/// <summary>
		/// Reference value used for comparison with other stencil values when
		/// writing and/or testing the stencil buffer.
		/// </summary>
		private byte _stencilReference;
		/// <summary>
		/// Comparison type to use when testing stencil values.
		/// <see cref="StencilComparison"/>
		/// </summary>
		private StencilComparison _stencilComparison;
		/// <summary>
		/// Mask to use for comparison when writing stencil values.
		/// </summary>
		private byte _stencilWriteMask;
		/// <summary>
		/// Mask to use for comparison when testing stencil values.
		/// </summary>
		private byte _stencilTestMask;
		#endregion

		/// <summary>
		/// Queue of one-time draw callbacks that are dispatched if
		/// this renderable component is part of the next coming draw process.
		/// They are dispatched before it's properties has been
		/// applied to the rendering display.
		/// </summary>
		private readonly Queue<DrawCallback> _preDrawCallbacks = new Queue<DrawCallback>();

		/// Sets up default behaviours for Renderable Components.
		protected RenderableComponent() {
			// Receive attach and detach events
			Attached += OnAttached;
			// These run after the base class's own Attached and Detaching handlers, which were
			// subscribed in the base constructor.
			Detaching += OnDetaching;
			// Receive enable and disable events
			Enabled += OnEnabled;
			// Enabling or disabling goes through a rebound, because that step decides whether the
			// item stays registered in the scene.
			Disabled += OnDisabled;
			// Add default pre-scene draw handlers for properties specific for 2D renderable scene objects
			AddPropertyOutdatedPreSceneDrawHandler(typeof(VisibleP), OnVisibleChanged, true);
			// The sort value is read by CompareDrawOrderTo during scene ordering, so it has to be
			// current before the scene draw starts.
			AddPropertyOutdatedPreSceneDrawHandler(typeof(RenderSortP), OnRenderSortChanged, true);
			// Add default per-draw handlers for properties specific for 2D renderable scene objects
			AddPropertyOutdatedPreDrawHandler(typeof(TargetBlendModeP), OnTargetBlendModeChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(ColorWritingEnableP), OnColorWritingEnableChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(DepthWritingEnableP), OnDepthWritingEnableChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(DepthTestingEnableP), OnDepthTestingEnableChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(StencilWritingEnableP), OnStencilWritingEnableChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(StencilTestingEnableP), OnStencilTestingEnableChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(StencilReferenceP), OnStencilReferenceChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(StencilComparisonP), OnStencilComparisonChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(StencilWriteMaskP), OnStencilWriteMaskChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(StencilTestMaskP), OnStencilTestMaskChanged, true);
		}

		#region IRenderableSceneObject
		/// <summary>
		/// Called right before next draw call on this object.
		/// This makes sure that the renderable can call properties that have been set
		/// so it can prepare to render itself.
		/// </summary>
		/// <param name="dis">Display to render to.</param>
		/// <param name="clock">A clock where time of rendering can be retrieved from.</param>
		/// <param name="viewport">Viewport to render through.</param>
		/// <param name="camera">Camera to use for translating to a viewport.</param>
		/// <param name="root">The scene this scene object is to be rendered as part of.</param>
		/// <param name="viewRect">
		/// Rect within world space in scene root that equals the area of which modelspace bounds are subjected to
		/// the draw calls for this renderable scene object.
		/// </param>
		void IRenderableSceneObject.Draw(Graphics.Display dis, Clock clock, Viewport viewport, CameraC camera,
			SceneRoot root, Rect viewRect) {
			// Run one-time pre draw callbacks
			while (_preDrawCallbacks.Count > 0) {
				// Dequeued one at a time, so a callback that queues another one still runs it in
				// this same pass.
				_preDrawCallbacks.Dequeue()(dis, clock, viewport, camera, root, viewRect);
			}
			// Set properties to display
			dis.State.TargetBlendMode = _targetBlendMode;
			dis.State.ColorWritingEnable = _colorWritingEnable;
			dis.State.DepthWritingEnable = _depthWritingEnable;
			dis.State.DepthTestingEnable = _depthTestingEnable;
			dis.State.StencilWritingEnable = _stencilWritingEnable;
			dis.State.StencilTestingEnable = _stencilTestingEnable;
			dis.State.StencilReference = _stencilReference;
			dis.State.StencilComparison = _stencilComparison;
			dis.State.StencilWriteMask = _stencilWriteMask;
			dis.State.StencilTestMask = _stencilTestMask;
			// Call draw to make sure this scene component is performed
			Draw(dis, clock, viewport, camera, root, viewRect);
		}

		/// <summary>
		/// Performs the specific drawing of this component.
		/// This is called after all property values are set to the display.
		/// </summary>
		/// <param name="dis">Display to render to.</param>
		/// <param name="clock">A clock where time of rendering can be retrieved from.</param>
		/// <param name="viewport">Viewport to render through.</param>
		/// <param name="camera">Camera to use for translating to a viewport.</param>
		/// <param name="root">The scene this scene object is to be rendered as part of.</param>
		/// <param name="viewRect">
		/// Rect within world space in scene root that equals the area of which modelspace bounds are subjected to
		/// the draw calls for this renderable scene object.
		/// </param>
		protected abstract void Draw(Display dis, Timing.Clock clock, Viewport viewport, CameraC camera,
			SceneRoot root, Geometry.Dim2.Rect viewRect);

		/// <summary>
		/// Compares the draw order of this component to other components in tightly bound to each other.
		/// </summary>
		/// <param name="obj">The component this component is compared to.</param>
		/// <returns>
		/// If this component should be drawn before <c>obj</c> then the return value is less than zero.
		/// If this component should is to be drawn at the same time as <c>obj</c> then the return value is zero.
		/// If this component should is to be drawn after <c>obj</c> then the return value is greater than zero.
		/// </returns>
		public virtual int CompareDrawOrderTo(IRenderableSceneObject obj) {
			// Example: sorts 3 and 7 give -4, so this draws first. The subtraction can overflow
			// for extreme values, and non-RenderableComponent objects compare equal.
			return (obj is RenderableComponent) ? _sort - ((RenderableComponent)obj)._sort : 0;
		}

		/// <summary>
		/// Returns bounds of renderable component in model space.
		/// This will be used to calculate model bounds.
		/// </summary>
		/// <returns>Bounds of this renderable component in model space.</returns>
		protected abstract Rect GetRenderBounds();
		#endregion

		/// <summary>
		/// Schedules a one-time draw callback to run just before the next
		/// draw pass on all components.
		/// </summary>
		/// <param name="callback">The callback to run just before the next draw pass.</param>
		protected void AddOneTimePreDrawCallback(DrawCallback callback) {
			// Drained only when this object actually draws, so while it is invisible or culled
			// these wait and stay queued.
			_preDrawCallbacks.Enqueue(callback);
		}

		/// <summary>
		/// A helper wrapper for adding a handler when a certain property becomes outdated,
		/// the handler is placed in the pre-render queue, so it is called
		/// just before the next pre-render callbacks are called.
		/// </summary>
		/// <param name="propertyType">Type of property to add the callback for.</param>
		/// <param name="handler">The handler to call.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for PropertyOutdated to be called.</param>
		protected void AddPropertyOutdatedPreDrawHandler(System.Type propertyType, System.EventHandler<PropertyEventArgs> handler,
			bool callOnceRegardless = false) {
			// A fresh flag per registration keeps separate handlers independent.
			Wrapper<bool> currentlyAdded = new Wrapper<bool>(false);
			AddPropertyOutdatedPreDrawHandler(currentlyAdded, handler, propertyType, callOnceRegardless);
		}

		/// <summary>
		/// A helper wrapper for adding a handler when a certain collection of properties become outdated,
		/// the handler is placed in the pre-render queue, so it is called
		/// just before the next pre-render callbacks are called.
		/// </summary>
		/// <param name="propertyTypes">Types of properties to add the callback for.</param>
		/// <param name="handler">The handler to call.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for PropertyOutdated to be called.</param>
		protected void AddPropertiesOutdatedPreDrawHandler(System.Type[] propertyTypes,
			System.EventHandler<PropertyEventArgs> handler, bool callOnceRegardless = false) {
			/// Wrapper is used so different property types can be controlled with the same variable to make sure handler is added only once.
			Wrapper<bool> currentlyAdded = new Wrapper<bool>(false);
			// One flag for all types, so the handler is queued at most once before the next draw.
			foreach (System.Type propertyType in propertyTypes) {
				AddPropertyOutdatedPreDrawHandler(currentlyAdded, handler, propertyType, callOnceRegardless);
				// Only the first type triggers the initial call.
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
		/// <param name="handler">Handler to call in pre-draw callback.</param>
		/// <param name="propertyType">Property type to add.</param>
		/// <param name="callOnceRegardless">Whether to add callback now without waiting for first PropertyOutdated.</param>
		private void AddPropertyOutdatedPreDrawHandler(Wrapper<bool> currentlyAdded, System.EventHandler<PropertyEventArgs> handler,
			System.Type propertyType, bool callOnceRegardless) {
			/// Wrapper for final draw callback handler that is added to the scene.
			DrawCallback actualPreDrawCallback = delegate {
				// Cleared before the handler so a change it makes can queue another update.
				currentlyAdded.Value = false; // It was just pre-drawn.
				handler(Node, new PropertyEventArgs(propertyType));
			};
			/// Handler for property outdated events, this only adds the pre-scene callbacks,
			/// but keeps track of the current handler added, so it isn't added multiple times.
			System.EventHandler<PropertyEventArgs> propertyOutdatedHandler = delegate {
				// Add one-time callback for pre-scene draw for this property type to make sure
				// rendering information is correct for a drawcall.
				if (!currentlyAdded.Value) {
					// Goes into this object's own queue, not the root's, so it runs inside Draw
					// right before the states are applied.
					AddOneTimePreDrawCallback(actualPreDrawCallback);
					// No need to add this when it's already added until
					// the next pre-draw has been executed, after which
					// this will be set to false, and a new one-time callback will be added if needed.
					currentlyAdded.Value = true;
				}
			};
			AddPropertyOutdatedHandler(propertyType, propertyOutdatedHandler);
			/// Call now to make sure property outdated is called first time,
			/// but pre-draw callback isn't.
			if (callOnceRegardless) {
				// Only queues the first read; it runs the first time this object is drawn.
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
			// Unparenting is needed here to leave the old root's renderables before the node's
			// root changes.
			Node.Unparenting += OnUnparenting;
			/// Call parented too, if already parented.
			/// Since it will not be parented right away.
			if (Node.Parent != null) {
				// Parented only fires on later parent changes, so an already parented node needs
				// this call to be scheduled for registration.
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
			// Unsubscribed before the manual call below so removal is not done twice.
			Node.Unparenting -= OnUnparenting;
			if (Node.Parent != null) {
				// Removal happens while the node still has its root; otherwise the entry would
				// stay in that root's renderables.
				OnUnparenting(sender, e);
			}
		}

		/// <summary>
		/// The node this component is attached to was re-parented,
		/// and this will attach to the new parent's scene root.
		/// </summary>
		/// <param name="sender">Node that now has a different parent hierarchy.</param>
		/// <param name="e">Event arguments.</param>
		private void OnParented(object sender, EventArgs e) {
			// Schedule rebounding so this renderable is placed in the new scene's hierarchy.
			SetNeedsReBound();
		}

		/// <summary>
		/// Called when component parent is unparenting away from parent,
		/// it is automatically unregistered from the current parent scene.
		/// </summary>
		private void OnUnparenting(object sender, EventArgs e) {
			// Make sure no one rebounds this anymore.
			_needsReBound = false;
			// Remove from hierarcy if it was ever added
			if (_lastBounds.HasValue) {
				// The stored bounds are passed because the renderables index needs the same bounds
				// used when the item was added.
				Node.Root.Renderables.Remove(this, _lastBounds.Value);
				// Cleared so a later rebound does not try to remove it from a root it no longer
				// belongs to.
				_lastBounds = null;
			}
		}

		/// <summary>
		/// Re-registers through the rebound, which checks IsEnabled.
		/// </summary>
		private void OnEnabled(object sender, System.EventArgs e) {
			// If was in hierarchy, add it
			SetNeedsReBound();
		}
		/// <summary>
		/// The rebound removes the entry because IsEnabled is now false.
		/// </summary>
		private void OnDisabled(object sender, System.EventArgs e) {
			// Remove from hierarchy if it was in (this is taken care of through SetNeedsReBound),
			SetNeedsReBound();
		}

		/// <summary>
		/// Sets the fact that this component need rebounding, so it's in the scene's hierarchy,
		/// since to many parents only could have been rebounded, and the rot cause of the change is allowed
		/// to be rebounded first.
		/// </summary>
		protected void SetNeedsReBound() {
			// Only one rebound is queued per pre-draw, and nothing is queued without a root. A
			// change made before attach is picked up by OnParented instead.
			if ((Node != null) && (Node.Root != null) && !_needsReBound) {
				_needsReBound = true;
				// Goes through the root's pre-draw queue, so registration is updated before the
				// scene chooses what to draw.
				AddOneTimePreSceneDrawCallback(ReBoundCallback);
			}
		}

		/// <summary>
		/// Assigns a draw callback only used for rebounding this renderable, before drawing.
		/// </summary>
		private void ReBoundCallback(Display dis, Clock clock, Viewport viewport, CameraC camera, SceneRoot root, Rect viewRect) {
			ReBound();
		}

		/// <summary>
		/// Actual rebounding method rebounding renderable component. Can be used internally
		/// before a scene render call can ever commence.
		/// </summary>
		private void ReBound() {
			// OnUnparenting clears the flag, so a callback still queued after unparenting does
			// nothing.
			if (_needsReBound) {
				// Remove old bounds if ever added.
				if (_lastBounds.HasValue) {
					// Removed with the old bounds first, since GetRenderBounds may now return
					// different bounds.
					Node.Root.Renderables.Remove(this, _lastBounds.Value);
				}
				// Add it if it should be visible.
				if (_visible && IsEnabled) {
					Rect modelBounds = GetRenderBounds();
					Node.Root.Renderables.Add(this, modelBounds);
					// Saved so the next removal uses exactly the bounds this entry was added with.
					_lastBounds = modelBounds;
				}
				else {
					_lastBounds = null;
				}
				_needsReBound = false;
			}
		}

		#region Variable displaystate callbacks
		private void OnVisibleChanged(object sender, EventArgs e) {
			// The value is cast directly, so VisibleP must hold a bool.
			bool newValue = (bool)Node.Properties.Get<VisibleP>(true);
			// Only a real change triggers a rebound, so repeated outdated signals cost nothing.
			if (newValue != _visible) {
				_visible = newValue;
				SetNeedsReBound();
			}
		}
		private void OnRenderSortChanged(object sender, EventArgs e) {
			// No rebound is needed; the sort only affects draw ordering.
			_sort = (int)Node.Properties.Get<RenderSortP>(true);
		}
		private void OnTargetBlendModeChanged(object sender, EventArgs e) {
			_targetBlendMode = (TargetBlendMode)Node.Properties.Get<TargetBlendModeP>(true);
		}
		private void OnColorWritingEnableChanged(object sender, EventArgs e) {
			_colorWritingEnable = (bool)Node.Properties.Get<ColorWritingEnableP>(true);
		}
		private void OnDepthWritingEnableChanged(object sender, EventArgs e) {
			_depthWritingEnable = (bool)Node.Properties.Get<DepthWritingEnableP>(true);
		}
		private void OnDepthTestingEnableChanged(object sender, EventArgs e) {
			_depthTestingEnable = (bool)Node.Properties.Get<DepthTestingEnableP>(true);
		}
		private void OnStencilWritingEnableChanged(object sender, EventArgs e) {
			_stencilWritingEnable = (bool)Node.Properties.Get<StencilWritingEnableP>(true);
		}
		private void OnStencilTestingEnableChanged(object sender, EventArgs e) {
			_stencilTestingEnable = (bool)Node.Properties.Get<StencilTestingEnableP>(true);
		}
		private void OnStencilReferenceChanged(object sender, EventArgs e) {
			// A direct cast, so StencilReferenceP must hold a byte and not an int.
			_stencilReference = (byte)Node.Properties.Get<StencilReferenceP>(true);
		}
		private void OnStencilComparisonChanged(object sender, EventArgs e) {
			_stencilComparison = (StencilComparison)Node.Properties.Get<StencilComparisonP>(true);
		}
		private void OnStencilWriteMaskChanged(object sender, EventArgs e) {
			_stencilWriteMask = (byte)Node.Properties.Get<StencilWriteMaskP>(true);
		}
		private void OnStencilTestMaskChanged(object sender, EventArgs e) {
			_stencilTestMask = (byte)Node.Properties.Get<StencilTestMaskP>(true);
		}
		#endregion
		#endregion

	}

}
