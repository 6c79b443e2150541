using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Something a scene root draws when its bounds meet the camera's view.
    /// </summary>
    public interface IRenderableSceneObject
    {
        void Draw(Display dis, Clock clock, Viewport viewport, CameraC camera, SceneRoot root, Rect viewRect);

        /// <summary>
        /// Less than zero if this draws before obj, zero if the order does not matter.
        /// </summary>
        int CompareDrawOrderTo(IRenderableSceneObject obj);
    }
}
