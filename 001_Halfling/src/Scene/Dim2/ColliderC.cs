namespace Halfling.Scene.Dim2 {

	using Halfling.Scene;
	using Halfling.Collections;
	using Halfling.Geometry.Dim2;
	using Halfling.Geometry.Dim3;

	public class ColliderC : UpdateableComponent {

		private Geometry.Dim2.IBounded2DShape _transformedShape;
		private uint _collisionMask;

		/// <summary>
		/// Raised when isColliding is true but it wasn't last update.
		/// </summary>
		public event System.EventHandler<CollisionEventArgs> CollisionEntered;

		/// <summary>
		/// Raised when isColliding is true and it was last update.
		/// </summary>
		public event System.EventHandler<CollisionEventArgs> CollisionContinued;

		/// <summary>
		/// Raised when isColliding is false but it was last update.
		/// </summary>
		public event System.EventHandler<CollisionEventArgs> CollisionLeft;

		private readonly System.Collections.Generic.HashSet<CollideeC> _prevCollisions = new System.Collections.Generic.HashSet<CollideeC>();
		private readonly System.Collections.Generic.HashSet<CollideeC> _marked = new System.Collections.Generic.HashSet<CollideeC>();

		public ColliderC() {
			AddPropertiesOutdatedPreUpdateHandler(new System.Type[] { typeof(Geometry.Dim2.Matrix), typeof(ShapeP) }, OnTransformOrShapeChanged, true);
			AddPropertyOutdatedPreUpdateHandler(typeof(CollisionMaskP), OnCollisionMaskChanged, true);
		}

		protected override void Update(Timing.Clock clock, SceneRoot root) {
			// Mark all previous collisions as not verified
			foreach(var collidee in _prevCollisions) {
				_marked.Add(collidee);
			}
			// Search for current collisions
			foreach(var collidee in Node.Root.CollisionSearchContainer.FindIntersectsWith(_transformedShape).GetObjects<CollideeC, Geometry.Dim2.IBounded2DShape>()) {
				// Matches against the collider's own node are ignored. The two masks must share at
				// least one bit, so 0b0101 and 0b0100 match but 0b0101 and 0b1010 do not.
				if(collidee.Node != Node && ((collidee.CachedCollisionMask & _collisionMask) != 0)) {
					_marked.Remove(collidee);
					if(_prevCollisions.Contains(collidee)) {
						// Was last update
						InvokeCollisionContinued(this, collidee);
					} else {
						// Wasn't last update
						InvokeCollisionEntered(this, collidee);
						_prevCollisions.Add(collidee);
					}
				}
			}
			// Handle colliders from last update that are no longer colliding
			foreach(var collidee in _marked) {
				_prevCollisions.Remove(collidee);
				InvokeCollisionLeft(this, collidee);
			}
			_marked.Clear();
		}

		private void OnTransformOrShapeChanged(object sender, System.EventArgs e) {
			var transform = Node.WorldTransform;
			var shape = Node.Properties.Get<ShapeP>(true).Value;
			_transformedShape = (Geometry.Dim2.IBounded2DShape)transform.Transform(shape);
		}

		private void OnCollisionMaskChanged(object sender, System.EventArgs e) {
			_collisionMask = (uint)Node.Properties.Get<CollisionMaskP>(true);
		}

		private void InvokeCollisionEntered(ColliderC collider, CollideeC collidee) {
			var handler = CollisionEntered;
			if(handler != null) {
				handler(this, new CollisionEventArgs(collider, collidee));
			}
		}

		private void InvokeCollisionContinued(ColliderC collider, CollideeC collidee) {
			var handler = CollisionContinued;
			if(handler != null) {
				handler(this, new CollisionEventArgs(collider, collidee));
			}
		}

		private void InvokeCollisionLeft(ColliderC collider, CollideeC collidee) {
			var handler = CollisionLeft;
			if(handler != null) {
				handler(this, new CollisionEventArgs(collider, collidee));
			}
		}

	}

}
