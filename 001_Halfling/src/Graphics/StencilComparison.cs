namespace Halfling.Graphics
{
    /// <summary>
    /// The stencil test: a pixel passes when the reference value compares this way with the
    /// stored stencil value (both masked by the test mask).
    /// </summary>
    public enum StencilComparison
    {
        Equal,
        Less,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
    }
}
