namespace Halfling.Graphics
{
    /// <summary>
    /// Something that draws itself on a <see cref="Display"/>.
    /// </summary>
    public interface IRenderable
    {
        void Draw(Display dis);
    }
}
