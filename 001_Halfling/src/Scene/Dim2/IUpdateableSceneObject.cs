using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Something a scene root updates every time it is updated.
    /// </summary>
    public interface IUpdateableSceneObject
    {
        void Update(Clock clock, SceneRoot root);

        /// <summary>
        /// Less than zero if this updates before obj, zero if the order does not matter.
        /// </summary>
        int CompareUpdateOrderTo(IUpdateableSceneObject obj);
    }
}
