using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Called as part of drawing a scene root through a camera; viewRect is the part of the
    /// world the camera sees.
    /// </summary>
    public delegate void DrawCallback(Display dis, Clock clock, Viewport viewport, CameraC camera, SceneRoot root,
        Rect viewRect);

    /// <summary>
    /// Called as part of updating a scene root.
    /// </summary>
    public delegate void UpdateCallback(Clock clock, SceneRoot root);
}
