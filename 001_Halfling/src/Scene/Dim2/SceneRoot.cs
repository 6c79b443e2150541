using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry.Containers;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// The top node of a scene. Components of the nodes below it register here: renderables by
    /// their world bounds, updateables, and collidees by their world shape. Update and Draw first
    /// run the one-time callbacks queued since the last call, then the objects in their order.
    /// </summary>
    public class SceneRoot : Node
    {
        private readonly GeoTree<IRenderableSceneObject, Rect> _renderables = new GeoTree<IRenderableSceneObject, Rect>();
        private readonly List<IUpdateableSceneObject> _updateables = new List<IUpdateableSceneObject>();
        private readonly GeoTree<CollideeC, IBounded2DShape> _collisionSearchContainer = new GeoTree<CollideeC, IBounded2DShape>();
        private readonly Queue<DrawCallback> _preDrawCallbacks = new Queue<DrawCallback>();
        private readonly Queue<UpdateCallback> _preUpdateCallbacks = new Queue<UpdateCallback>();

        public SceneRoot(string name = "scene root")
            : base(name)
        {
        }

        /// <summary>
        /// Renderables by their bounds in world space.
        /// </summary>
        public IContainer<IRenderableSceneObject, Rect> Renderables
        {
            get { return _renderables; }
        }

        public ICollection<IUpdateableSceneObject> Updateables
        {
            get { return _updateables; }
        }

        /// <summary>
        /// Collidees by their shape in world space.
        /// </summary>
        public IContainer<CollideeC, IBounded2DShape> CollisionSearchContainer
        {
            get { return _collisionSearchContainer; }
        }

        /// <summary>
        /// Queues a callback to run once at the start of the next Draw.
        /// </summary>
        public void AddOneTimePreDrawCallback(DrawCallback callback)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            _preDrawCallbacks.Enqueue(callback);
        }

        /// <summary>
        /// Queues a callback to run once at the start of the next Update.
        /// </summary>
        public void AddOneTimePreUpdateCallback(UpdateCallback callback)
        {
            if (callback == null) throw new ArgumentNullException("callback");
            _preUpdateCallbacks.Enqueue(callback);
        }

        /// <summary>
        /// Runs the queued one-time callbacks (also those they queue), then updates every
        /// updateable in update order; equal ones keep the order they were added in.
        /// </summary>
        public void Update(Clock clock)
        {
            while (_preUpdateCallbacks.Count > 0)
            {
                _preUpdateCallbacks.Dequeue()(clock, this);
            }
            // A copy, so an update may add or remove updateables.
            var ordered = _updateables.OrderBy(u => u, Comparer<IUpdateableSceneObject>.Create((a, b) => a.CompareUpdateOrderTo(b))).ToList();
            foreach (var updateable in ordered)
            {
                updateable.Update(clock, this);
            }
        }

        /// <summary>
        /// Draws the part of the scene the camera sees into the viewport: runs the queued one-time
        /// callbacks, then draws the renderables whose bounds meet the view, in draw order.
        /// </summary>
        public void Draw(Display dis, Clock clock, Viewport viewport, CameraC camera)
        {
            if (dis == null) throw new ArgumentNullException("dis");
            if (camera == null) throw new ArgumentNullException("camera");
            if (camera.Node == null) throw new InvalidOperationException("The camera is not attached to a node.");

            Rect viewRect = GetViewRect(camera);
            while (_preDrawCallbacks.Count > 0)
            {
                _preDrawCallbacks.Dequeue()(dis, clock, viewport, camera, this, viewRect);
            }

            var visible = _renderables.FindIntersectsWith(viewRect).GetObjects()
                .OrderBy(r => r, Comparer<IRenderableSceneObject>.Create((a, b) => a.CompareDrawOrderTo(b))).ToList();

            using (dis.PushState())
            {
                if (viewport != null)
                {
                    dis.State.Clipper = viewport.Area;
                    dis.State.ProjectionTransform = viewport.GetProjection(dis.RenderTargetSize);
                }
                dis.State.ViewTransform = camera.CameraTransform;
                foreach (var renderable in visible)
                {
                    renderable.Draw(dis, clock, viewport, camera, this, viewRect);
                }
            }
        }

        /// <summary>
        /// The world rect the camera sees: its lens, centred on the camera node, through the
        /// node's world transform.
        /// </summary>
        private static Rect GetViewRect(CameraC camera)
        {
            Vector half = camera.Node.Properties.Get<CameraLensSizeP>(true).Value / 2;
            Matrix world = camera.Node.WorldTransform;
            return Rect.BoundPoints(
                world.Transform(new Vector(-half.X, -half.Y)),
                world.Transform(new Vector(half.X, -half.Y)),
                world.Transform(new Vector(-half.X, half.Y)),
                world.Transform(new Vector(half.X, half.Y)));
        }
    }
}
