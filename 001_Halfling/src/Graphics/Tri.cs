namespace Halfling.Graphics
{
    /// <summary>
    /// A triangle, drawn by <see cref="Display.Draw(ref Tri)"/>. Seen on the screen, V1, V2 and
    /// V3 go clockwise on the visible side.
    /// </summary>
    public struct Tri
    {
        public Vert V1;
        public Vert V2;
        public Vert V3;
    }
}
