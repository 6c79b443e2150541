/*
 * Keeps the node's collision shape, transformed into world space, registered in the scene root's
 * collision search container while the component is attached, parented and enabled. It also caches
 * the collision mask for colliders to test against. Removal happens at once on unparenting, on
 * disabling, or when the transform or shape changes. Adding waits for a one-time pre-scene-update
 * callback.
 */
namespace Halfling.Scene.Dim2 {
	
	using Halfling.Scene;
	using Halfling.Collections;
	using Halfling.Geometry.Dim2;
	using Halfling.Geometry.Dim3;

	public class CollideeC : Component {

		private bool _needsReAdd;
		private Geometry.Dim2.IBounded2DShape _transformedShape;

		public uint CachedCollisionMask {
			get;
			private set;
		}

		public CollideeC() {
			Attached += OnAttached;
			Detaching += OnDetaching;
			Enabled += OnEnabled;
			Disabled += OnDisabled;
			AddPropertiesOutdatedPreSceneUpdateHandler(new System.Type[] { typeof(Geometry.Dim2.Matrix), typeof(ShapeP) }, OnTransformOrShapeChanged, true);
			AddPropertyOutdatedHandler(typeof(CollisionMaskP), OnCollisionMaskChanged);
		}

		private void OnAttached(object sender, System.EventArgs e) {
			Node.Parented += OnParented;
			Node.Unparenting += OnUnparenting;
			// If the node already has a parent when the component attaches, the Parented event has
			// already passed, so the handler is called directly to schedule the add.
			if(Node.Parent != null) {
				OnParented(sender, e);
			}
		}

		private void OnDetaching(object sender, System.EventArgs e) {
			Node.Parented -= OnParented;
			Node.Unparenting -= OnUnparenting;
			if(Node.Parent != null) {
				OnUnparenting(sender, e);
			}
		}

		private void OnParented(object sender, System.EventArgs e) {
			SetNeedsReAdd();
		}

		private void OnUnparenting(object sender, System.EventArgs e) {
			RemoveFromSearchContainer();
		}

		private void OnEnabled(object sender, System.EventArgs e) {
			SetNeedsReAdd();
		}

		private void OnDisabled(object sender, System.EventArgs e) {
			RemoveFromSearchContainer();
		}

		private void OnTransformOrShapeChanged(object sender, System.EventArgs e) {
			// Removal runs before the shape is recomputed, so the container is given the same
			// shape object that was used when adding.
			RemoveFromSearchContainer();
			var transform = Node.WorldTransform;
			var shape = Node.Properties.Get<ShapeP>(true).Value;
			_transformedShape = (Geometry.Dim2.IBounded2DShape)transform.Transform(shape);
			SetNeedsReAdd();
		}

		private void OnCollisionMaskChanged(object sender, System.EventArgs e) {
			CachedCollisionMask = (uint)Node.Properties.Get<CollisionMaskP>(true);
		}

		protected void SetNeedsReAdd() {
			// The flag merges several changes before the next scene update into one scheduled
			// callback. Without a root there is no container, so nothing is scheduled.
			if(Node != null && Node.Root != null && _needsReAdd == false) {
				_needsReAdd = true;
				AddOneTimePreSceneUpdateCallback(ReAddCallback);
			}
		}

		private void ReAddCallback(Timing.Clock clock, SceneRoot root) {
			ReAdd();
		}

		private void ReAdd() {
			// If the component was disabled after scheduling, nothing is added. The flag is still
			// cleared, so later changes can schedule again.
			if(_needsReAdd) {
				if(IsEnabled) {
					AddToSearchContainer();
				}
				_needsReAdd = false;
			}
		}

		private void AddToSearchContainer() {
			if(_transformedShape != null) {
				Node.Root.CollisionSearchContainer.Add(this, _transformedShape);
			}
		}

		private void RemoveFromSearchContainer() {
			if(_transformedShape != null && Node.Root != null) {
				Node.Root.CollisionSearchContainer.Remove(this, _transformedShape);
			}
		}

	}

}
