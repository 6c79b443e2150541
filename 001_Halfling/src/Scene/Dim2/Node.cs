using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry.Dim2;
using Halfling.Geometry;

namespace Halfling.Scene.Dim2
{
    public class Node
    {
        /*
         * Transform variables
         */
        private Vector p_location = new Vector(0.0, 0.0);
        private Direction p_orientation = new Direction(0.0);
        private Vector p_scale = new Vector(1.0, 1.0);

        // Transform members
        private Matrix _cachedLocalTransform;
        private Matrix _cachedWorldTransform;

        /*
         * Other members
         */
        private readonly Dictionary<Type, PropertyWrapper> _properties =
            new Dictionary<Type, PropertyWrapper>();
        private readonly Dictionary<Type, PropertyWrapper> _cachedInheritedProperties =
            new Dictionary<Type, PropertyWrapper>();
        /// <summary>
        /// Holds several handlers per property type. They are called in the order the
        /// MultiDictionary returns them.
        /// </summary>
        private readonly MultiDictionary<Type, EventHandler<PropertyEventArgs>> _propertyOutdatedHandlers =
            new MultiDictionary<Type, EventHandler<PropertyEventArgs>>(false);

        private readonly List<Node> _children = new List<Node>();
        private readonly Dictionary<Type, Component> _components =
            new Dictionary<Type, Component>();

        // Parent
        private Node _parent = null;

        // Used for assigning the root scene node to all nodes
        private SceneRoot _root = null;

        // Node.Properties field
        private readonly NodeProperties _nodeProperties;

        // Node.Children field
        private readonly NodeChildren _nodeChildren;
        private EventHandler<NodeEventArgs> _childAddedEvent;
        private EventHandler<NodeEventArgs> _childRemovedEvent;

        // Node.Components field
        private readonly NodeComponents _nodeComponents;
        private EventHandler<ComponentEventArgs> _componentAddedEvent;
        private EventHandler<ComponentEventArgs> _componentRemovedEvent;

        // Parented/Unparented events
        public event EventHandler<NodeEventArgs> Parenting;
        public event EventHandler<NodeEventArgs> Parented;
        public event EventHandler<NodeEventArgs> Unparenting;
        public event EventHandler<NodeEventArgs> Unparented;

        /// <summary>
        /// Gets or sets this node's name. A node constructed without a name
        /// has its name set to "unnamed node".
        /// </summary>
        /// <value>The name of this node.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets this node's parent. A value of null indicates that this
        /// node has no parent. When a node has a non-null parent, it is still
        /// possible that the node is not attached to the scene if its ancestors
        /// are not attached to the scene root. A node without a parent, or a
        /// node that is in a hierarchy that ends in an orphan node, is not known
        /// to the scene and will not be rendered or updated.
        /// </summary>
        /// <value>This node's parent.</value>
        public Node Parent
        {
            // The parent link is changed only through the parent's Children list. That keeps the
            // list, the link, the root and the events consistent.
            get { return _parent; }
            set
            {
                // The node is detached from its old parent first, because Insert throws while the
                // node still has a parent.
                if (_parent != null)
                {
                    _parent.Children.Remove(this);
                }

                if (value != null)
                {
                    value.Children.Add(this);
                }
            }
        }

        /// <summary>
        /// Gets the root scene node to which this node is attached.
        /// If null, this node is not attached to any scene root.
        /// </summary>
        /// <value>The scene root to which this node is attached.</value>
        public SceneRoot Root { get { return _root; } }
        
        /// <summary>
        /// Gets the node's Properties field, which allows for getting and setting
        /// node properties.
        /// </summary>
        /// <value>The node's Properties field.</value>
        public NodeProperties Properties { get { return _nodeProperties; } }

        /// <summary>
        /// Gets the node's Children field, which allows for manipulation of
        /// the node's children list.
        /// </summary>
        /// <value>The node's Children field.</value>
        public NodeChildren Children { get { return _nodeChildren; } }

        /// <summary>
        /// Gets this node's direct and indirect children as a flat list.
        /// </summary>
        /// <value>A list of all descendents of this node.</value>
        public IEnumerable<Node> AllDescendents
        {
            get
            {
                // Walks the tree depth first, yielding each child before its descendants. Changing
                // any child list while enumerating makes List throw.
                foreach (Node child in _children)
                {
                    yield return child;

                    foreach (Node node in child.AllDescendents)
                    {
                        yield return node;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the node's Components field.
        /// </summary>
        /// <value>The node's Components field.</value>
        public NodeComponents Components { get { return _nodeComponents; } }

        /// <summary>
        /// Gets and sets this node's relative location from its parent.
        /// </summary>
        /// <value>This node's location.</value>
        public Vector Location
        {
            get { return p_location; }
            set
            {
                // Setting the same value is a no-op, so it does not invalidate any cache.
                if (value != p_location)
                {
                    p_location = value;
                    DoLocalTransformChanged();
                }
            }
        }

        /// <summary>
        /// Gets and sets this node's x-coordinate relative to its parent.
        /// </summary>
        public double X
        {
            get { return Location.X; }
            set { Location = new Vector(value, Location.Y); }
        }

        /// <summary>
        /// Gets and sets this node's y-coordinate relative to its parent.
        /// </summary>
        public double Y
        {
            get { return Location.Y; }
            set { Location = new Vector(Location.X, value); }
        }

        /// <summary>
        /// Gets and sets this node's orientation relative to its parent.
        /// </summary>
        /// <value>This node's orientation.</value>
        public Direction Orientation
        {
            get { return p_orientation; }
            set
            {
                if (value != p_orientation)
                {
                    p_orientation = value;
                    DoLocalTransformChanged();
                }
            }
        }

        /// <summary>
        /// Gets and sets the scale of this node relative to its parent.
        /// </summary>
        public Vector Scale
        {
            get { return p_scale; }
            set
            {
                if (value != p_scale)
                {
                    p_scale = value;
                    DoLocalTransformChanged();
                }
            }
        }

        /// <summary>
        /// Gets and sets the horizontal scale of this node relative to its parent.
        /// </summary>
        public double Width
        {
            get { return Scale.X; }
            set { Scale = new Vector(value, Scale.Y); }
        }

        /// <summary>
        /// Gets and sets the vertical scale of this node relative to its parent.
        /// </summary>
        public double Height
        {
            get { return Scale.Y; }
            set { Scale = new Vector(Scale.X, value); }
        }

        /// <summary>
        /// Gets and sets the scale of this node relative to its parent, where
        /// the horizontal and vertical scaling are the same. An exception will
        /// be thrown if the horizontal and vertical scaling are not the same.
        /// </summary>
        /// <value>This node's uniform scaling.</value>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when getting UniformScale but scaling is not uniform.</exception>
        public double UniformScale
        {
            get
            {
                Vector scale = Scale;

                // An exact floating-point comparison, so values that differ only by rounding count
                // as non-uniform.
                if (scale.X != scale.Y)
                {
                    throw new InvalidOperationException(
                        "Cannot get the uniform scale because the scale is not uniform.");
                }

                return scale.X;
            }
            set
            {
                Scale = new Vector(value, value);
            }
        }

        /// <summary>
        /// Gets the transformation matrix of this node that when multiplied with
        /// a vector, yields the vector expressed relative to the parent node.
        /// </summary>
        /// <example>
        /// The parent node's location/orientation/scale is considered the identity
        /// case, and therefore the points, vectors, and directions given to the
        /// transformation methods are expected to be in the parent's coordinate
        /// space. Using LocalTransform, it is easy to move points, vectors, and
        /// directions to child coordinate spaces. First, concatenate the
        /// LocalTransform of every node, from the root node down to the desired child
        /// node, where each successive transformation is pre-multiplied such that
        /// it is applied before the previous:
        /// <code>
        /// Matrix localToWorld = childNode.LocalTransform * ... * parentNode.LocalTransform;
        /// Matrix worldToLocal = Matrix.Inverse(localToWorld);
        /// Vector worldPoint = localToWorld.Transform(localPoint);
        /// Vector localPoint2 = worldToLocal.Transform(worldPoint);</code>
        /// </example>
        /// <value>This node's transformation matrix.</value>
        public Matrix LocalTransform
        {
            get
            {
                if (_cachedLocalTransform == null)
                {
                    // The orientation is narrowed to float for the matrix builder, so very small
                    // angle differences can be lost in the cached matrix.
                    _cachedLocalTransform = Matrix.Transformation(
                        Scale, (float)(double)Orientation, Location);
                }

                return _cachedLocalTransform;
            }
        }

        /// <summary>
        /// Gets the transformation matrix of this node that when multiplied with
        /// a vector, yields the vector expressed relative to the scene root node.
        /// </summary>
        /// <value>The transformation matrix of this node relative to the scene.</value>
        public Matrix WorldTransform
        {
            get
            {
                if (_cachedWorldTransform == null)
                {
                    _cachedWorldTransform = LocalTransform;

                    if (Parent != null)
                    {
                        // The parent's world matrix is on the left, so local coordinates pass
                        // through this node's local transform and then through each ancestor's.
                        _cachedWorldTransform = Parent.WorldTransform * _cachedWorldTransform;
                    }
                }

                return _cachedWorldTransform;
            }
        }

        /// <summary>
        /// This is a special node that is always empty and representes the identity
        /// node (no translation, no rotation, no scale). It is used by methods such as
        /// <c>SetLocation()</c> to determine the location/orientation/scale of a node
        /// without an explicit parent available in the scene graph.
        /// </summary>
        private static readonly Node EMPTY_NODE = new Node("unnamed node");

        /// <summary>
        /// Constructs a new node with a specific name.
        /// </summary>
        /// <param name="name">The name of this node. Optional.</param>
        public Node(string name = "unnamed node")
        {
            Name = name;

            _nodeProperties = new NodeProperties(this);
            _nodeChildren = new NodeChildren(this);
            _nodeComponents = new NodeComponents(this);

            Parented += OnParented;
            Unparented += OnUnparented;

            // A scene root is its own root. Other nodes get one only when they are attached under
            // a root.
            if (this is SceneRoot)
            {
                _root = (SceneRoot)this;
            }
        }

        /// <summary>
        /// Gets this node's relative position to some other node.
        /// </summary>
        /// <returns>A vector representing the relative position.</returns>
        /// <param name="relativeTo">The relative node. If no node is specified,
        /// this method is equivalent to querying the <c>Location</c> field.</param>
        public Vector GetLocation(Node relativeTo = null)
        {
            if (relativeTo != null)
            {
                return relativeTo.TransformPointFrom(Vector.Zero, this);
            }

            return Location;
        }

        /// <summary>
        /// Gets this node's x-coordinate relative to the given node.
        /// </summary>
        /// <returns>The x-coordinate of this node's location.</returns>
        /// <param name="relativeTo">The relative node. Pass null to indicate
        /// that this node's x-coordinate relative to its parent node is desired.</param>
        public double GetX(Node relativeTo = null)
        {
            return GetLocation(relativeTo).X;
        }

        /// <summary>
        /// Gets this node's y-coordinate relative to the given node.
        /// </summary>
        /// <returns>The y-coordinate of this node's location.</returns>
        /// <param name="relativeTo">The relative node. Pass null to indicate
        /// that this node's y-coordinate relative to its parent node is desired.</param>
        public double GetY(Node relativeTo = null)
        {
            return GetLocation(relativeTo).Y;
        }

        /// <summary>
        /// Gets this node's relative rotation to some other node.
        /// </summary>
        /// <returns>A direction representing the relative rotation.</returns>
        /// <param name="relativeTo">The relative node. If no node is specified,
        /// this method is equivalent to querying the <c>Orientation</c> field.</param>
        public Direction GetOrientation(Node relativeTo = null)
        {
            if (relativeTo != null)
            {
                return relativeTo.TransformOrientationFrom(new Direction(0.0), this);
            }

            return Orientation;
        }

        /// <summary>
        /// Gets this node's relative scaling to some other node.
        /// </summary>
        /// <returns>A vector representing the relative scale.</returns>
        /// <param name="relativeTo">The relative node. If no node is specified,
        /// this method is equivalent to querying the <c>Scale</c> field.</param>
        public Vector GetScale(Node relativeTo = null)
        {
            if (relativeTo != null)
            {
                return relativeTo.TransformScaleFrom(new Vector(1.0, 1.0), this);
            }

            return Scale;
        }

        /// <summary>
        /// Gets this node's width <strong>relative to its parent node</strong>.
        /// </summary>
        /// <returns>This node's width.</returns>
        /// <param name="relativeTo">The node relative to which to measure the
        /// width. Optional. If no node is specified, the width is measured
        /// relative to this node's direct parent.</param>
        public double GetWidth(Node relativeTo = null)
        {
            return GetScale(relativeTo).X;
        }

        /// <summary>
        /// Gets this node's height <strong>relative to its parent node</strong>.
        /// </summary>
        /// <returns>This node's height.</returns>
        /// <param name="relativeTo">The node relative to which to measure the
        /// height. Optional. If no node is specified, the height is measured
        /// relative to this node's direct parent.</param>
        public double GetHeight(Node relativeTo = null)
        {
            return GetScale(relativeTo).Y;
        }

        /// <summary>
        /// Sets the location of this node relative to some other node.
        /// </summary>
        /// <param name="location">The new location of the node.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// location. Optional. If no node is specified, then the location
        /// is set relative to this node's direct parent.</param>
        public void SetLocation(Vector location, Node relativeTo = null)
        {
            if (relativeTo != null)
            {
                Location = (Parent ?? EMPTY_NODE).TransformPointFrom(location, relativeTo);
            }
            else
            {
                Location = location;
            }
        }

        /// <summary>
        /// Sets the location of this node relative to some other node.
        /// </summary>
        /// <param name="x">The new x-coordinate of the node's location.</param>
        /// <param name="y">The new y-coordinate of the node's location.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// location. Optional. If no node is specified, then the location
        /// is set relative to this node's direct parent.</param>
        public void SetLocation(double x, double y, Node relativeTo = null)
        {
            SetLocation(new Vector(x, y), relativeTo);
        }

        /// <summary>
        /// Sets the x-coordinate of this node relative to some other node.
        /// </summary>
        /// <param name="x">The new x-coordinate of the node's location.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// location. Optional. If no node is specified, then the location
        /// is set relative to this node's direct parent.</param>
        public void SetX(double x, Node relativeTo = null)
        {
            // The other coordinate is read relative to the same node, so only x changes in that
            // frame.
            SetLocation(x, GetY(relativeTo), relativeTo);
        }

        /// <summary>
        /// Sets the y-coordinate of this node relative to some other node.
        /// </summary>
        /// <param name="y">The new y-coordinate of the node's location.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// location. Optional. If no node is specified, then the location
        /// is set relative to this node's direct parent.</param>
        public void SetY(double y, Node relativeTo = null)
        {
            SetLocation(GetX(relativeTo), y, relativeTo);
        }

        /// <summary>
        /// Sets the orientation of this node relative to some other node.
        /// </summary>
        /// <param name="orientation">The new orientation of the node.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// orientation. Optional. If no node is specified, then the orientation
        /// is set relative to this node's direct parent.</param>
        public void SetOrientation(Direction orientation, Node relativeTo = null)
        {
            if (relativeTo != null)
            {
                Orientation = (Parent ?? EMPTY_NODE).TransformOrientationFrom(orientation, relativeTo);
            }
            else
            {
                Orientation = orientation;
            }
        }

        /// <summary>
        /// Sets the scale of this node relative to some other node.
        /// </summary>
        /// <param name="scale">The new scale of the node.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// scale. Optional. If no node is specified, then the scale
        /// is set relative to this node's direct parent.</param>
        public void SetScale(Vector scale, Node relativeTo = null)
        {
            if (relativeTo != null)
            {
                Scale = (Parent ?? EMPTY_NODE).TransformScaleFrom(scale, relativeTo);
            }
            else
            {
                Scale = scale;
            }
        }

        /// <summary>
        /// Sets the scale of this node relative to some other node.
        /// </summary>
        /// <param name="width">The new width of the node.</param>
        /// <param name="height">The new height of the node.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// scale. Optional. If no node is specified, then the scale
        /// is set relative to this node's direct parent.</param>
        public void SetScale(double width, double height, Node relativeTo = null)
        {
            SetScale(new Vector(width, height), relativeTo);
        }

        /// <summary>
        /// Sets the width of this node relative to some other node.
        /// </summary>
        /// <param name="width">The new width of the node.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// width. Optional. If no node is specified, then the width
        /// is set relative to this node's direct parent.</param>
        public void SetWidth(double width, Node relativeTo = null)
        {
            SetScale(width, GetHeight(relativeTo), relativeTo);
        }

        /// <summary>
        /// Sets the height of this node relative to some other node.
        /// </summary>
        /// <param name="height">The new height of the node.</param>
        /// <param name="relativeTo">The node relative to which to measure the
        /// height. Optional. If no node is specified, then the height
        /// is set relative to this node's direct parent.</param>
        public void SetHeight(double height, Node relativeTo = null)
        {
            SetScale(GetWidth(relativeTo), height, relativeTo);
        }

        /// <summary>
        /// Orients this node so that it is facing another node.
        /// </summary>
        /// <param name="node">The node at which to look.</param>
        /// <param name="offset">An optional offset.</param>
        public void LookAt(Node node, Angle offset = default(Angle))
        {
            // The target is measured in this node's parent space, the same space as Location, so
            // the direction is taken between two points in one space. The offset argument is not
            // used.
            Vector toNode = node.GetLocation(Parent ?? EMPTY_NODE);

            Orientation = Location.DirectionTo(toNode);
        }

        /// <summary>
        /// Given a node in the scene, transforms the specified point from that node's
        /// local space into this node's local space.
        /// </summary>
        /// <returns>The transformed point.</returns>
        /// <param name="point">The point to transform.</param>
        /// <param name="node">The node from which the point is being transformed.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Node is null.</exception>
        public Vector TransformPointFrom(Vector point, Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node != this)
            {
                // Goes through world space: the point leaves the other node's space through its
                // world matrix and enters this node's space through the inverse of ours. This
                // relies on both nodes sharing the same top-level space.
                return WorldTransform.Untransform(node.WorldTransform.Transform(point));
            }

            return point;
        }

        /// <summary>
        /// Given a node in the scene, transforms the specified orientation from that node's
        /// local space into this node's local space.
        /// </summary>
        /// <returns>The transformed orientation.</returns>
        /// <param name="orientation">The orientation to transform.</param>
        /// <param name="node">The node from which the orientation is being transformed.
        /// The node <strong>need not</strong> be in the same scene.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Either orientation or node is null.</exception>
        public Direction TransformOrientationFrom(Direction orientation, Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node != this)
            {
                // Rotations combine by adding angles along each node's chain of ancestors. For
                // example, a 30-degree total on the source node and a 10-degree total here turn 0
                // into 20.
                return orientation + node.GetCumulativeRotation() - GetCumulativeRotation();
            }

            return orientation;
        }

        /// <summary>
        /// Given a node in the scene, transforms the specified scaling from that node's
        /// local space into this node's local space.
        /// </summary>
        /// <returns>The transformed scaling.</returns>
        /// <param name="scale">The scale to transform.</param>
        /// <param name="node">The node from which the scaling is being transformed.
        /// The node <strong>need not</strong> be in the same scene.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Either scale or node or null.</exception>
        public Vector TransformScaleFrom(Vector scale, Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node != this)
            {
                // The given scale is first expressed in the source node's accumulated scale, then
                // divided by this node's accumulated scale. For example, a scale of (2,2) from a
                // node with an accumulated (3,3), read from a node with an accumulated (6,6),
                // gives (1,1) before the rotation step.
                Vector cumulScaleOtherParent =
                    Vector.ComponentMultiply(scale, node.GetCumulativeScaling());
                Vector cumulScaleOurParent =
                    Vector.ComponentMultiply(
                        cumulScaleOtherParent,
                        1.0 / GetCumulativeScaling());
                double relRotation =
                    (double)TransformOrientationFrom(new Direction(0.0), node);
                Vector cumulScaleOurParentRot =
                    cumulScaleOurParent.Rotate(relRotation);
                Vector localScaleRefToOurParentRot =
                    new Vector(1.0, 1.0).Rotate(relRotation);

                return Vector.ComponentMultiply(
                    cumulScaleOurParentRot,
                    localScaleRefToOurParentRot);
            }

            return scale;
        }

        #region Object Overrides

        /// <summary>
        /// Gets a string representation of this node.
        /// </summary>
        /// <returns>A string representation of this node.</returns>
        public override string ToString()
        {
            return "{" + Name + "}";
        }

        #endregion

        #region Private/Protected Funcs

        private void DoCachedPropertyOutdated(Type propertyType, int priority)
        {
            if (_cachedInheritedProperties.ContainsKey(propertyType))
            {
                int cachedPriority = _cachedInheritedProperties[propertyType].Priority;
                bool localIsCached =
                    _properties.ContainsKey(propertyType) &&
                    _properties[propertyType] == _cachedInheritedProperties[propertyType];

                // Only clears the cache if the change could affect the cached winner. When this
                // node's own current value is the cached one, an equal priority elsewhere cannot
                // displace it, because ties keep the value already chosen, so a strictly greater
                // priority is needed. Otherwise an equal priority is enough. For example, with a cached
                // priority of 2 held locally, a change at priority 2 is ignored, while a change at
                // 3 clears the cache.
                if ((localIsCached && priority > cachedPriority) ||
                    (!localIsCached && priority >= cachedPriority))
                {
                    // The cache entry is removed before callbacks run, so a handler that calls Get
                    // with inherit rebuilds the value from current data.
                    _cachedInheritedProperties.Remove(propertyType);
                    InvokePropertyOutdatedCallbacks(propertyType);

                    foreach (Node child in _children)
                    {
                        // Recurses only below nodes whose cache was cleared. A child's cached
                        // value came from this node, so a node with no cached entry has no
                        // descendants that derived one from it.
                        child.DoCachedPropertyOutdated(propertyType, priority);
                    }
                }
            }
        }

        protected void InvokePropertyOutdatedCallbacks(Type propertyType)
        {
            if (_propertyOutdatedHandlers.ContainsKey(propertyType))
            {
                foreach (EventHandler<PropertyEventArgs> handler in
                    _propertyOutdatedHandlers[propertyType])
                {
                    handler(this, new PropertyEventArgs(propertyType));
                }
            }
        }

        private void SetRootRecursive(SceneRoot root)
        {
            // Stops descending as soon as a subtree already has the right root.
            if (_root != root)
            {
                _root = root;

                for (int i = 0; i < _children.Count; ++i)
                {
                    _children[i].SetRootRecursive(root);
                }
            }
        }

        private double GetCumulativeRotation()
        {
            double a = (double)Orientation;

            if (Parent != null)
            {
                a += Parent.GetCumulativeRotation();
            }

            return a;
        }

        private Vector GetCumulativeScaling()
        {
            Vector v = Scale;

            if (Parent != null)
            {
                v = Vector.ComponentMultiply(v, Parent.GetCumulativeScaling());
            }

            return v;
        }

        #endregion

        #region Event Handlers

        private void OnParented(object sender, EventArgs e)
        {
            DoWorldTransformChanged();
        }

        private void OnUnparented(object sender, EventArgs e)
        {
            DoWorldTransformChanged();
        }

        #endregion

        #region Transform Operations

        private void DoLocalTransformChanged()
        {
            // Exits early when nothing is cached. Nothing was built from a missing matrix, so
            // there is nothing below to invalidate.
            if (_cachedLocalTransform != null)
            {
                _cachedLocalTransform = null;
                DoWorldTransformChanged();
            }
        }

        private void DoWorldTransformChanged()
        {
            // A node whose world matrix is not cached has children that have not cached theirs
            // either, since a child's world matrix is built from its parent's. That makes it safe
            // to stop the recursion here.
            if (_cachedWorldTransform != null)
            {
                _cachedWorldTransform = null;
                // Matrix is used as the property key for transform change notifications, so
                // handlers registered for typeof(Matrix) hear about world transform changes.
                InvokePropertyOutdatedCallbacks(typeof(Matrix));

                foreach (Node child in Children)
                {
                    child.DoWorldTransformChanged();
                }
            }
        }

        #endregion

        #region Labelled Event Invokers
        private void InvokeParenting(Node parent)
        {
            if (Parenting != null)
            {
                Parenting(this, new NodeEventArgs(parent));
            }
        }

        private void InvokeParented(Node parent)
        {
            if (Parented != null)
            {
                Parented(this, new NodeEventArgs(parent));
            }
        }

        private void InvokeUnparenting(Node parent)
        {
            if (Unparenting != null)
            {
                Unparenting(this, new NodeEventArgs(parent));
            }
        }

        private void InvokeUnparented(Node parent)
        {
            if (Unparented != null)
            {
                Unparented(this, new NodeEventArgs(parent));
            }
        }

        private void InvokeChildAdded(Node child)
        {
            if (_childAddedEvent != null)
            {
                _childAddedEvent(this, new NodeEventArgs(child));
            }
        }

        private void InvokeChildRemoved(Node child)
        {
            if (_childRemovedEvent != null)
            {
                _childRemovedEvent(this, new NodeEventArgs(child));
            }
        }

        private void InvokeComponentAdded(Component component)
        {
            if (_componentAddedEvent != null)
            {
                _componentAddedEvent(this, new ComponentEventArgs(component));
            }
        }

        private void InvokeComponentRemoved(Component component)
        {
            if (_componentRemovedEvent != null)
            {
                _componentRemovedEvent(this, new ComponentEventArgs(component));
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Pairs a property value with the priority it was set at. The same pair type is used for
        /// both local and cached inherited entries.
        /// </summary>
        private class PropertyWrapper : IEquatable<PropertyWrapper>
        {
            public readonly Property Property;
            public readonly int Priority;

            public PropertyWrapper(Property property, int priority)
            {
                Property = property;
                Priority = priority;
            }

            public override bool Equals(object obj)
            {
                return
                    obj is PropertyWrapper &&
                    Equals((PropertyWrapper)obj);
            }

            public bool Equals(PropertyWrapper wrapper)
            {
                if (wrapper == null)
                {
                    return false;
                }

                return
                    Property.Equals(wrapper.Property) &&
                    Priority == wrapper.Priority;
            }

            public override int GetHashCode()
            {
                return
                    Property.GetHashCode()^
                    Priority.GetHashCode();
            }

            public static bool operator == (PropertyWrapper pw1, PropertyWrapper pw2)
            {
                // Casting to object avoids calling this operator again while checking for null.
                if (((object)pw1) == null)
                {
                    return ((object)pw2) == null;
                }

                return pw1.Equals(pw2);
            }

            public static bool operator != (PropertyWrapper pw1, PropertyWrapper pw2)
            {
                return !(pw1 == pw2);
            }
        }

        /// <summary>
        /// Class for managing a node's properties.
        /// </summary>
        public class NodeProperties
        {
            private readonly Node _node;

            // Constructor

            public NodeProperties(Node node)
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }

                _node = node;
            }

            // Setting

            /// <summary>
            /// Sets a property value, or clears the property if the value is set to null.
            /// Properties are inherited during rendering if the property type is of
            /// an inheritable type, such as a Render action (an action which is performed
            /// during rendering, such as rendering a mesh).
            /// </summary>
            /// <typeparam name="TProperty">
            /// The type of the property; must match the type of the property value
            /// when the property value is non-null.
            /// </typeparam>
            /// <param name="property">The property to set.</param>
            /// <param name="priority">
            /// An optional argument that is used to determine what value is ultimately
            /// inherited when a child node is asked for the value of a property.
            /// The default priority is zero. The value of the property used will
            /// be the value with the highest priority, with ties being broken
            /// by the first value set in a call to <c>Set()</c>.
            /// </param>
            public void Set<TProperty>(TProperty property, int priority = 0)
                where TProperty : Property
            {
                Set(typeof(TProperty), property, priority);
            }

            /// <summary>
            /// Acts similar to <c>Set<TProperty>()</c> except the type of the property
            /// is inferred from the <c>property</c> argument.
            /// </summary>
            /// <param name="property">The property to set.</param>
            /// <param name="priority">
            /// An optional argument that is used to determine what value is ultimately
            /// inherited when a child node is asked for the value of a property.
            /// The default priority is zero. The value of the property used will
            /// be the value with the highest priority, with ties being broken
            /// by the first value set in a call to <c>Set()</c>.
            /// </param>
            public void Set(Property property, int priority = 0)
            {
                Set(property.GetType(), property, priority);
            }

            /// <summary>
            /// Sets a property value, or clears the property if the value is set to null.
            /// Properties are inherited during rendering if the property type is of
            /// an inheritable type, such as a Render action (an action which is performed
            /// during rendering, such as rendering a mesh).
            /// </summary>
            /// <param name="propertyType">
            /// The type of property. When <c>propertyValue</c> is non-null, then
            /// the types of <c>propertyType</c> and <c>propertyValue</c> must match
            /// exactly or an exception is thrown.
            /// </param>
            /// <param name="propertyValue">
            /// The property value to set. When non-null, the type of the property
            /// value must match the type of the the <c>propertyType</c>.
            /// A value of null indicates that the property with type
            /// <c>propertyType</c> should be cleared/removed.
            /// </param>
            /// <param name="priority">
            /// An optional argument that is used to determine what value is ultimately
            /// inherited when a child node is asked for the value of a property.
            /// The default priority is zero. The value of the property used will
            /// be the value with the highest priority, with ties being broken
            /// by the first value set in a call to <c>Set()</c>.
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// <c>propertyType</c> is null.</exception>
            /// <exception cref="ArgumentException">
            /// <c>propertyValue</c> is non-null but its type does not match
            /// <c>propertyType</c>.</exception>
            public void Set(Type propertyType, Property propertyValue, int priority = 0)
            {
                if (propertyType == null)
                {
                    throw new ArgumentNullException("propertyType");
                }

                if (propertyValue != null)
                {
                    // An exact type match is required, so a subclass instance cannot be stored
                    // under its base type's key.
                    if (propertyValue.GetType() != propertyType)
                    {
                        throw new ArgumentException(
                            "The type of propertyValue does not match propertyType.");
                    }

                    PropertyWrapper newProp = new PropertyWrapper(propertyValue, priority);

                    if (_node._properties.ContainsKey(propertyType))
                    {
                        PropertyWrapper currentProp = _node._properties[propertyType];

                        // Equality compares both the property value and the priority, so setting
                        // an identical pair does nothing and raises no callbacks.
                        if (currentProp != newProp)
                        {
                            _node._properties[propertyType] = newProp;
                            // Passes the higher of the old and new priorities, so descendants
                            // whose cached winner came from the old value are also cleared when
                            // the priority is lowered.
                            _node.DoCachedPropertyOutdated(
                                propertyType,
                                Math.Max(currentProp.Priority, newProp.Priority));
                        }
                    }
                    else
                    {
                        _node._properties[propertyType] = newProp;
                        _node.DoCachedPropertyOutdated(propertyType, newProp.Priority);
                    }
                }
                else
                {
                    if (_node._properties.ContainsKey(propertyType))
                    {
                        int oldPriority = _node._properties[propertyType].Priority;
                        _node._properties.Remove(propertyType);
                        _node.DoCachedPropertyOutdated(
                            propertyType,
                            oldPriority);
                    }
                }
            }

            // Getting

            /// <summary>
            /// Gets the value of a property or null if the node has no value set for
            /// the requested property.
            /// </summary>
            /// <typeparam name="TProperty">The property type to query.</typeparam>
            /// <param name="inherit">
            /// A value indicating whether to inherit the property value from the parent
            /// nodes if this node has no such property value set or if this node has
            /// a value set but it has a lower priority than a parent's value.
            /// </param>
            public TProperty Get<TProperty>(bool inherit = false) where TProperty : Property
            {
                return (TProperty)Get(typeof(TProperty), inherit);
            }

            /// <summary>
            /// Gets the value of a property or null if the node has no value set for
            /// the requested property.
            /// </summary>
            /// <param name="propertyType">The property type to query.</param>
            /// <param name="inherit">
            /// A value indicating whether to inherit the property value from the parent
            /// nodes if this node has no such property value set or if this node has
            /// a value set but it has a lower priority than a parent's value.
            /// </param>
            /// <returns>
            /// The value of the specified property, or null if the node has no
            /// value set for the requested property.
            /// </returns>
            /// <exception cref="ArgumentNullException">
            /// <c>propertyType</c> is null.</exception>
            public Property Get(Type propertyType, bool inherit = false)
            {
                int priority;
                return Get(propertyType, out priority, inherit);
            }

            /// <summary>
            /// Gets the value of a property or null if the node has no value set for
            /// the requested property.
            /// </summary>
            /// <param name="propertyType">The property type to query.</param>
            /// <param name="inherit">
            /// A value indicating whether to inherit the property value from the parent
            /// nodes if this node has no such property value set or if this node has
            /// a value set but it has a lower priority than a parent's value.
            /// </param>
            /// <param name="priority">
            /// An out-value to receive the priority of the property returned.
            /// </param>
            /// <returns>
            /// The value of the specified property, or null if the node has no
            /// value set for the requested property
            /// </returns>
            /// <exception cref="ArgumentNullException">
            /// <c>propertyType</c> is null.</exception>
            public Property Get(Type propertyType, out int priority, bool inherit = false)
            {
                if (propertyType == null)
                {
                    throw new ArgumentNullException("propertyType");
                }

                if (inherit)
                {
                    if (_node._cachedInheritedProperties.ContainsKey(propertyType))
                    {
                        PropertyWrapper wrapper = _node._cachedInheritedProperties[propertyType];
                        priority = wrapper.Priority;
                        return wrapper.Property;
                    }

                    int parentPriority = 0;
                    Property parentProperty = null;

                    if (_node._parent != null)
                    {
                        // Recursing with inherit true fills each ancestor's cache on the way up,
                        // so later lookups below those ancestors stop at the first cached node.
                        parentProperty = _node._parent.Properties.Get(
                            propertyType,
                            out parentPriority,
                            true);
                    }

                    int localPriority;
                    Property localProperty = Get(propertyType, out localPriority, false);

                    PropertyWrapper propWrapper;

                    if (parentProperty != null)
                    {
                        // The parent wins only with a strictly greater priority, so on a tie the
                        // node's own value is used.
                        if (localProperty == null || parentPriority > localPriority)
                        {
                            propWrapper = new PropertyWrapper(parentProperty, parentPriority);
                        }
                        else
                        {
                            propWrapper = new PropertyWrapper(localProperty, localPriority);
                        }
                    }
                    else if (localProperty != null)
                    {
                        propWrapper = new PropertyWrapper(localProperty, localPriority);
                    }
                    else
                    {
                        // Both the parent and the local property is null, meaning
                        // neither node has the property set, so we need to grab
                        // the default value

                        System.Reflection.FieldInfo defaultField =
                            propertyType.GetField(
                                "Default",
                                System.Reflection.BindingFlags.Static |
                                System.Reflection.BindingFlags.Public);

                        if (defaultField == null)
                        {
                            throw new Exception(
                                "The property '" + propertyType.FullName + "' has no" +
                                " Default field.");
                        }

                        if (defaultField.FieldType != propertyType)
                        {
                            throw new Exception(
                                "The Default field property '" + propertyType.FullName + "'" +
                                " is not of the same type as the property.");
                        }

                        // A default found through reflection gets Int32.MinValue as its priority,
                        // so any value set explicitly anywhere above it in the chain outranks it.
                        propWrapper = new PropertyWrapper(
                            (Property)defaultField.GetValue(null),
                            Int32.MinValue);
                    }

                    // Add throws on a duplicate key. It is safe here because the cache was checked
                    // for this key at the start, and the recursion above only fills ancestors'
                    // caches.
                    _node._cachedInheritedProperties.Add(propertyType, propWrapper);

                    priority = propWrapper.Priority;
                    return propWrapper.Property;
                }
                else
                {
                    if (_node._properties.ContainsKey(propertyType))
                    {
                        PropertyWrapper propWrapper = _node._properties[propertyType];
                        priority = propWrapper.Priority;
                        return propWrapper.Property;
                    }

                    // An unset property reports priority zero along with a null value.
                    priority = 0;
                    return null;
                }
            }

            public void Clear()
            {
                while (_node._properties.Count > 0)
                {
                    // Goes through Set with null rather than clearing the dictionary, so each
                    // removal invalidates descendant caches and raises outdated callbacks.
                    Set(_node._properties.Keys.First(), null);
                }
            }

            public void AddOutdatedHandler(
                Type propertyType,
                EventHandler<PropertyEventArgs> callback)
            {
                if (propertyType == null)
                {
                    throw new ArgumentNullException("propertyType");
                }

                if (callback == null)
                {
                    throw new ArgumentNullException("callback");
                }

                _node._propertyOutdatedHandlers.Add(propertyType, callback);
            }

            public bool RemoveOutdatedHandler(
                Type propertyType,
                EventHandler<PropertyEventArgs> callback)
            {
                if (propertyType == null)
                {
                    throw new ArgumentNullException("propertyType");
                }

                return _node._propertyOutdatedHandlers.Remove(propertyType, callback);
            }
        }

        /// <summary>
        /// Class for managing a node's children.
        /// </summary>
        public class NodeChildren : ListBase<Node>
        {
            private readonly Node _node;

            // Added/Removed events

            public event EventHandler<NodeEventArgs> Added
            {
                add { _node._childAddedEvent += value; }
                remove { _node._childAddedEvent -= value; }
            }

            public event EventHandler<NodeEventArgs> Removed
            {
                add { _node._childRemovedEvent += value; }
                remove { _node._childRemovedEvent -= value; }
            }

            // Constructor

            public NodeChildren(Node node)
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }

                _node = node;
            }

            // Count

            /// <summary>
            /// Gets the child node count of a node.
            /// </summary>
            /// <value>The child node count.</value>
            public override int Count { get { return _node._children.Count; } }

            // Indexing

            /// <summary>
            /// Gets or sets the child node at a particular child list index.
            /// </summary>
            /// <param name="index">The index in the node's list of children.</param>
            /// <returns>The child node at the specified index.</returns>
            public override Node this[int index]
            {
                get { return _node._children[index]; }
                set
                {
                    // The old child is removed before the new one goes in, so both run the full
                    // detach and attach steps. Assigning the same node back reattaches it.
                    RemoveAt(index);
                    Insert(index, value);
                }
            }

            // Clear

            public override void Clear()
            {
                while (Count > 0)
                {
                    // Removes from the end, so no elements shift while the list is emptied.
                    RemoveAt(Count - 1);
                }
            }

            public override void Insert(int index, Node child)
            {
                if (child == null)
                {
                    throw new ArgumentNullException("child");
                }

                if (child._parent != null)
                {
                    throw new InvalidOperationException(
                        "The specified child must first be removed from its parent " +
                        "before being added to a new parent.");
                }

                // Order matters: Parenting fires before the child is in the list, then the list,
                // parent link and root are updated, and only then Parented fires, whose handler
                // clears the cached world transform so it is rebuilt against the new parent.
                child.InvokeParenting(_node);
                _node._children.Insert(index, child);
                child._parent = _node;
                child.SetRootRecursive(_node._root);
                child.InvokeParented(_node);
                _node.InvokeChildAdded(child);

                // Cause property cache outdated callbacks to trigger
                foreach (Type propertyType in child._cachedInheritedProperties.Keys.ToList())
                {
                    // The new parent's chain may hold any value at any priority, so the child
                    // drops every inherited value it cached while it sat elsewhere and its
                    // handlers are told the value may have changed.
                    child.DoCachedPropertyOutdated(propertyType, Int32.MaxValue);
                }
            }

            public override void RemoveAt(int index)
            {
                Node node = _node._children[index];

                // Mirrors Insert: Unparenting fires while the node is still attached, then it is
                // detached and its root cleared before Unparented fires and the world transform
                // cache is dropped.
                node.InvokeUnparenting(_node);
                _node._children.RemoveAt(index);
                node._parent = null;
                node.SetRootRecursive(null);
                node.InvokeUnparented(_node);
                _node.InvokeChildRemoved(node);

                // Cause property cache outdated callbacks to trigger
                foreach (var p in _node._cachedInheritedProperties)
                {
                    // Same replay on the removed node, so it stops holding values it inherited
                    // from this parent.
                    node.DoCachedPropertyOutdated(p.Key, p.Value.Priority);
                }
            }
        }

        /// <summary>
        /// Class for managing a node's components.
        /// </summary>
        public class NodeComponents : CollectionBase<Component>
        {
            private readonly Node _node;

            // Added/Removed events

            public event EventHandler<ComponentEventArgs> Added
            {
                add { _node._componentAddedEvent += value; }
                remove { _node._componentAddedEvent -= value; }
            }

            public event EventHandler<ComponentEventArgs> Removed
            {
                add { _node._componentRemovedEvent += value; }
                remove { _node._componentRemovedEvent -= value; }
            }

            // Constructor

            public NodeComponents(Node node)
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }

                _node = node;
            }

            // Count

            public override int Count { get { return _node._components.Count; } }

            // Adding/removing

            public override void Add(Component component)
            {
                if (component == null)
                {
                    throw new ArgumentNullException("component");
                }

                // A component belongs to one node at a time and is keyed by its exact runtime
                // type, so a node holds at most one component of each type.
                if (component.Node != null)
                {
                    throw new InvalidOperationException(
                        "The specified component is already attached to a node.");
                }

                if (_node._components.ContainsKey(component.GetType()))
                {
                    throw new InvalidOperationException(
                        "The node already contains a component of the same type.");
                }

                // The Attaching notification fires before the component is stored and given its
                // node. Attached fires after.
                component.InvokeAttaching(_node);
                _node._components.Add(component.GetType(), component);
                component.Node = _node;
                component.InvokeAttached(_node);
                _node.InvokeComponentAdded(component);
            }

            public override void Clear()
            {
                while (Count > 0)
                {
                    // Each pass removes one component, so a fresh enumerator is taken every time
                    // and the dictionary is never changed while it is being enumerated.
                    Remove(this.First());
                }
            }

            public override bool Remove(Component component)
            {
                if (component == null)
                {
                    throw new ArgumentNullException("component");
                }

                // Returns false for a component that is not attached to this node, and leaves the
                // dictionary unchanged.
                if (component.Node != _node)
                {
                    return false;
                }

                component.InvokeDetaching(_node);
                component.Node = null;
                _node._components.Remove(component.GetType());
                component.InvokeDetached(_node);
                _node.InvokeComponentRemoved(component);

                return true;
            }

            public override IEnumerator<Component> GetEnumerator()
            {
                return _node._components.Values.GetEnumerator();
            }

            // Getting components

            public Component Get(Type type)
            {
                // A missing type throws KeyNotFoundException from the dictionary, so check Has
                // first.
                return _node._components[type];
            }

            public T Get<T>() where T : Component
            {
                return (T)Get(typeof(T));
            }

            // Has components

            public bool Has(Type type)
            {
                return _node._components.ContainsKey(type);
            }

            public bool Has<T>() where T : Component
            {
                return Has(typeof(T));
            }
        }

        #endregion
    }
}
