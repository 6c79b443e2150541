namespace Halfling.Graphics
{
    /// <summary>
    /// A line between two vertices, drawn by <see cref="Display.Draw(ref Seg)"/>.
    /// </summary>
    public struct Seg
    {
        public Vert V1;
        public Vert V2;
    }
}
