namespace Halfling.Graphics
{
    /// <summary>
    /// The texture settings of a render state, which <see cref="RenderState.SetTo"/> copies.
    /// </summary>
    public interface IRenderStateProperties
    {
        Texture Texture { get; }
        Texture Texture2 { get; }
        TextureFunction TextureFunction { get; }
        TextureFunction TextureAlphaFunction { get; }
        ColorFunction ColorFunction { get; }
        ColorFunction ColorAlphaFunction { get; }
        IntColor BlendFactor { get; }
        TextureMode TextureMode { get; }
    }
}
