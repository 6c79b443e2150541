using Tao.OpenGl;

namespace Halfling.Graphics
{
    /// <summary>
    /// A series of OpenGL calls recorded once and replayed by <see cref="Run"/>. The list belongs
    /// to the context current when it was made.
    /// </summary>
    internal sealed class GLDisplayList
    {
        private readonly int _list;

        /// <summary>
        /// Records the calls <paramref name="calls"/> makes, without running them.
        /// </summary>
        public GLDisplayList(GLDisplayListDelegate calls)
        {
            _list = Gl.glGenLists(1);
            Gl.glNewList(_list, Gl.GL_COMPILE);
            calls();
            Gl.glEndList();
        }

        public void Run()
        {
            Gl.glCallList(_list);
        }
    }
}
