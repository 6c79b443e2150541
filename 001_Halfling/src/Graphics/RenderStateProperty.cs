namespace Halfling.Graphics
{
    /// <summary>
    /// Names each <see cref="RenderState"/> property whose change a <see cref="Display"/> is told
    /// about through OnStateChanged. Lights are reported separately, through OnLightChanged.
    /// </summary>
    public enum RenderStateProperty
    {
        Texture,
        Texture2,
        TextureFunction,
        TextureAlphaFunction,
        ColorFunction,
        ColorAlphaFunction,
        BlendFactor,
        TextureMode,
        LightEnable,
        AmbientLightColor,
        WorldTransform,
        ViewTransform,
        ProjectionTransform,
        Clipper,
        RenderTarget,
        TargetBlendMode,
        ColorWritingEnable,
        DepthWritingEnable,
        DepthTestingEnable,
        StencilWritingEnable,
        StencilTestingEnable,
        StencilReference,
        StencilComparison,
        StencilWriteMask,
        StencilTestMask,
    }
}
