using System;
using Halfling.Geometry.Dim2;
using Halfling.Timing;

namespace Halfling.Scene.Dim2 {

	/// <summary>
	/// EventArgs class with a Node assigned.
	/// </summary>
	public class NodeEventArgs : EventArgs {
		/// <summary>
		/// Node involved in a scene event.
		/// </summary>
		public Node Node { get; private set; }

		/// <summary>
		/// Creates a new NodeEventArgs instance.
		/// </summary>
		/// <param name="node">Node of the event.</param>
		public NodeEventArgs(Node node) {
			// Stored as given; null is accepted.
			Node = node;
		}
	}

	/// <summary>
	/// EventArgs for Property handling callbacks.
	/// </summary>
	public class PropertyEventArgs : EventArgs {
		/// <summary>
		/// Type of property in question.
		/// </summary>
		public Type PropertyType { get; private set; }

		/// <summary>
		/// Creates a new PropertyEventArgs instance.
		/// </summary>
		/// <param name="propertyType">Type of property that triggered event.</param>
		public PropertyEventArgs(Type propertyType) {
			// Stored as given; null is accepted.
			PropertyType = propertyType;
		}
	}

	/// <summary>
	/// EventArgs for Component notification callbacks.
	/// </summary>
	public class ComponentEventArgs : EventArgs {
		/// <summary>
		/// Component that triggered event.
		/// </summary>
		public Component Component { get; private set; }

		/// <summary>
		/// Creates a new ComponentEventArgs instance.
		/// </summary>
		/// <param name="component">Component in question.</param>
		public ComponentEventArgs(Component component) {
			// Stored as given; null is accepted.
			Component = component;
		}
	}

	/// <summary>
	/// EventArgs for Collision checking events.
	/// </summary>
	public class CollisionEventArgs : EventArgs {
		/// <summary>
		/// Collider component in question.
		/// </summary>
		public ColliderC Collider { get; private set; }
		/// <summary>
		/// Collider component potentially colliding or not.
		/// </summary>
		public CollideeC Collidee { get; private set; }

		/// <summary>
		/// Creates a new CollisionEventArgs instance using a collider and a collidee.
		/// </summary>
		/// <param name="collider">Collider component in question.</param>
		/// <param name="collidee">Collider component potentially colliding or not.</param>
		public CollisionEventArgs(ColliderC collider, CollideeC collidee) {
			// Both participants are stored as given, with no null check.
			Collider = collider;
			Collidee = collidee;
		}
	}
}
