using System;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// A child class of RenderableComponent (which is a child class of Component) used to draw 2-dimensional 
    /// graphical images.
    /// </summary>
    public class SpriteC : RenderableComponent
    {
        /// <summary>
        /// _quad is a value whose vertices are written field by field in the handlers; Draw sends
        /// whatever they last wrote.
        /// </summary>
        private Quad _quad;
        /// <summary>
        /// Corners are kept in world space after the transform so GetRenderBounds can bound them
        /// without recomputing.
        /// </summary>
        private Vector _p1; private Vector _p2; private Vector _p3; private Vector _p4;
        /// <summary>
        /// Owned render state, filled piecemeal by the handlers and applied wholesale by Draw.
        /// </summary>
        private readonly RenderStateProperties _props = new RenderStateProperties();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpriteC()
        {
            // Position depends on both the world matrix and the size, so either change recomputes
            // all four corners; this runs before the scene draw so bounds are current for culling.
            AddPropertiesOutdatedPreSceneDrawHandler(new[] { typeof(Matrix), typeof(SizeP) }, OnPointsChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(ColorP), OnColorChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(DepthP), OnDepthChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(NormalP), OnNormalChanged, true);
            // Texture and source share one handler because the texture coordinates depend on both;
            // passing true runs it once now so the quad starts filled.
            AddPropertiesOutdatedPreDrawHandler(new[] { typeof(TextureP), typeof(SourceP) }, OnTextureOrSourceChanged, true);
            AddPropertiesOutdatedPreDrawHandler(new[] { typeof(Texture2P), typeof(Source2P) }, OnTexture2OrSource2Changed, true);
            AddPropertyOutdatedPreDrawHandler(typeof(TextureFunctionP), OnTextureFunctionChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(TextureAlphaFunctionP), OnTextureAlphaFunctionChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(ColorFunctionP), OnColorFunctionChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(ColorAlphaFunctionP), OnColorAlphaFunctionChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(BlendFactorP), OnBlendFactorChanged, true);
            AddPropertyOutdatedPreDrawHandler(typeof(TextureModeP), OnTextureModeChanged, true);
        }

        /// <summary>
        /// Sets the node's properties to those of the specified IRenderStateProperties object's properties. This
        /// will set the node's TextureP, Texture2P, TextureFunctionP, TextureAlphaFunctionP, TextureAlphaFunctionP,
        /// ColorFunctionP, ColorAlphaFunction, BlendFactorP, and TextureModeP.
        /// </summary>
        /// <param name="props">The IRenderStateProperties object.</param>
        /// <param name="priority">The priority at which to set the node's properties.</param>
        public void SetNodePropertiesToRSP(IRenderStateProperties props, int priority = 0)
        {
            // The instance overloads need an attached node; the static overloads take one
            // explicitly.
            if (Node == null)
                throw new InvalidOperationException("The component is not attached to a node.");
            SetNodePropertiesToRSP(Node, props, priority);
        }

        /// <summary>
        /// Sets the node's properties to those of the specified Sprite object's properties. This will set the node's
        /// TextureP, Texture2P, TextureFunctionP, TextureAlphaFunctionP, TextureAlphaFunctionP, ColorFunctionP,
        /// ColorAlphaFunction, BlendFactorP, TextureModeP, ColorP, SizeP, SourceP, and Source2P.
        /// </summary>
        /// <param name="sprite">The Sprite object.</param>
        /// <param name="priority">The priority at which to set the node's properties.</param>
        public void SetNodePropertiesToSprite(ISprite sprite, int priority = 0)
        {
            if (Node == null)
                throw new InvalidOperationException("The component is not attached to a node.");
            SetNodePropertiesToSprite(Node, sprite, priority);
        }

        /// <summary>
        /// Sets the node's properties to those of the specified IRenderStateProperties object's properties. This
        /// will set the node's TextureP, Texture2P, TextureFunctionP, TextureAlphaFunctionP, TextureAlphaFunctionP,
        /// ColorFunctionP, ColorAlphaFunction, BlendFactorP, and TextureModeP.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="props">The IRenderStateProperties object.</param>
        /// <param name="priority">The priority at which to set the node's properties.</param>
        public static void SetNodePropertiesToRSP(Node node, IRenderStateProperties props, int priority = 0)
        {
            if (node == null) throw new ArgumentNullException("node");
            // A null props resets every render-state property to fixed defaults instead of leaving
            // earlier values in place.
            if (props != null)
            {
                node.Properties.Set<TextureP>((Texture)props.Texture, priority);
                node.Properties.Set<Texture2P>((Texture)props.Texture2, priority);
                node.Properties.Set<TextureFunctionP>((TextureFunction)props.TextureFunction, priority);
                node.Properties.Set<TextureAlphaFunctionP>((TextureFunction)props.TextureAlphaFunction, priority);
                node.Properties.Set<ColorFunctionP>((ColorFunction)props.ColorFunction, priority);
                node.Properties.Set<ColorAlphaFunctionP>((ColorFunction)props.ColorAlphaFunction, priority);
                node.Properties.Set<BlendFactorP>((IntColor)props.BlendFactor, priority);
                node.Properties.Set<TextureModeP>((TextureMode)props.TextureMode, priority);
            }
            else
            {
                node.Properties.Set<TextureP>(null, priority);
                node.Properties.Set<Texture2P>(null, priority);
                // Defaults: no textures, texture functions take the texture, colour functions
                // multiply, blend factor is a default IntColor, point sampling.
                node.Properties.Set<TextureFunctionP>(TextureFunction.Texture, priority);
                node.Properties.Set<TextureAlphaFunctionP>(TextureFunction.Texture, priority);
                node.Properties.Set<ColorFunctionP>(ColorFunction.Multiply, priority);
                node.Properties.Set<ColorAlphaFunctionP>(ColorFunction.Multiply, priority);
                node.Properties.Set<BlendFactorP>(new IntColor(), priority);
                node.Properties.Set<TextureModeP>(TextureMode.Point, priority);
            }
        }

        /// <summary>
        /// Sets the node's properties to those of the specified Sprite object's properties. This will set the node's
        /// TextureP, Texture2P, TextureFunctionP, TextureAlphaFunctionP, TextureAlphaFunctionP, ColorFunctionP,
        /// ColorAlphaFunction, BlendFactorP, TextureModeP, ColorP, SizeP, SourceP, and Source2P.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="sprite">The Sprite object.</param>
        /// <param name="priority">The priority at which to set the node's properties.</param>
        public static void SetNodePropertiesToSprite(Node node, ISprite sprite, int priority = 0)
        {
            if (node == null) throw new ArgumentNullException("node");
            // Render-state properties are set first through the shared overload, so a null sprite
            // also resets them to defaults.
            SetNodePropertiesToRSP(node, sprite, priority);
            if (sprite != null)
            {
                node.Properties.Set<ColorP>((IntColor)sprite.Color, priority);
                node.Properties.Set<SizeP>((Vector)sprite.Size, priority);
                node.Properties.Set<SourceP>((Rect)sprite.Source, priority);
                node.Properties.Set<Source2P>((Rect)sprite.Source2, priority);
            }
            else
            {
                // Null sprite defaults: opaque white colour, a 1 by 1 size, and zero source rects
                // for both textures.
                node.Properties.Set<ColorP>(new IntColor(255, 255, 255), priority);
                node.Properties.Set<SizeP>(new Vector(1d, 1d), priority);
                node.Properties.Set<SourceP>(Rect.Zero, priority);
                node.Properties.Set<Source2P>(Rect.Zero, priority);
            }
        }

        /// <summary>
        /// Draws the SpriteC.
        /// </summary>
        /// <param name="dis">The Display used for rendering.</param>
        /// <param name="clock">The render clock.</param>
        /// <param name="viewport">The viewport being drawn.</param>
        /// <param name="camera">The active camera.</param>
        /// <param name="root">The scene root.</param>
        /// <param name="viewRect">The Rect representing the portion of 2D space visible to the scene.</param>
        protected override void Draw(Display dis, Clock clock, Viewport viewport, CameraC camera, SceneRoot root, Rect viewRect)
        {
            // State is applied before the quad is drawn so the quad uses this sprite's textures
            // and functions.
            dis.State.SetTo(_props);
            dis.Draw(ref _quad);
        }

        private void OnPointsChanged(object sender, EventArgs e)
        {
            var size = (Vector)Node.Properties.Get<SizeP>(true);
            // The quad is centred on the node's origin; for size (4, 2) the local corners are
            // (-2,-1), (2,-1), (-2,1), (2,1) before the world transform.
            double hw = size.X / 2, hh = size.Y / 2;
            var mat = Node.WorldTransform;
            // Corner order is top-left, top-right, bottom-left, bottom-right in local terms,
            // matching the texture-coordinate order in the texture handlers.
            _p1 = mat.Transform(new Vector(-hw, -hh));
            _p2 = mat.Transform(new Vector(hw, -hh));
            _p3 = mat.Transform(new Vector(-hw, hh));
            _p4 = mat.Transform(new Vector(hw, hh));
            _quad.V1.Pos = _p1;
            _quad.V2.Pos = _p2;
            _quad.V3.Pos = _p3;
            _quad.V4.Pos = _p4;
            OnDepthChanged(sender, e);
            // Moving or resizing changes the bounds, so the cached render bounds are flagged for
            // recomputation.
            SetNeedsReBound();
        }

        private void OnColorChanged(object sender, EventArgs e)
        {
            var val = (IntColor)Node.Properties.Get<ColorP>(true);
            _quad.V1.Col = val;
            _quad.V2.Col = val;
            _quad.V3.Col = val;
            _quad.V4.Col = val;
        }

        private void OnDepthChanged(object sender, EventArgs e)
        {
            float val = (float)Node.Properties.Get<DepthP>(true);
            // Only Z is overwritten; X and Y come from OnPointsChanged, so depth and position can
            // change independently.
            _quad.V1.Pos.Z = val;
            _quad.V2.Pos.Z = val;
            _quad.V3.Pos.Z = val;
            _quad.V4.Pos.Z = val;
        }

        private void OnNormalChanged(object sender, EventArgs e)
        {
            var val = (Vec3)Node.Properties.Get<NormalP>(true);
            _quad.V1.Norm = val;
            _quad.V2.Norm = val;
            _quad.V3.Norm = val;
            _quad.V4.Norm = val;
        }

        private void OnTextureOrSourceChanged(object sender, EventArgs e)
        {
            var tex = (Texture)Node.Properties.Get<TextureP>(true);
            var src = Node.Properties.Get<SourceP>(true);
            Rect rect;
            // The full texture's source rect is used only when the source asks for it and a
            // texture exists; otherwise the stored rect is used even with no texture.
            if (src.UseFullTexture && tex != null)
                rect = tex.SourceRect;
            else rect = src.Value;
            // Each vertex takes the rect corner matching its position, so the image is not flipped
            // or rotated.
            _quad.V1.Tex = rect.TopLeft;
            _quad.V2.Tex = rect.TopRight;
            _quad.V3.Tex = rect.BottomLeft;
            _quad.V4.Tex = rect.BottomRight;
            _props.Texture = tex;
        }

        private void OnTexture2OrSource2Changed(object sender, EventArgs e)
        {
            var tex = (Texture)Node.Properties.Get<Texture2P>(true);
            // Same rule as the first texture, but feeding the second coordinate set and Texture2.
            var src = (Source2P)Node.Properties.Get<Source2P>(true);
            Rect rect;
            if (src.UseFullTexture && tex != null)
                rect = tex.SourceRect;
            else rect = src.Value;
            _quad.V1.Tex2 = rect.TopLeft;
            _quad.V2.Tex2 = rect.TopRight;
            _quad.V3.Tex2 = rect.BottomLeft;
            _quad.V4.Tex2 = rect.BottomRight;
            _props.Texture2 = tex;
        }

        private void OnTextureFunctionChanged(object sender, EventArgs e)
        {
            _props.TextureFunction = (TextureFunction)Node.Properties.Get<TextureFunctionP>(true);
        }

        private void OnTextureAlphaFunctionChanged(object sender, EventArgs e)
        {
            _props.TextureAlphaFunction = (TextureFunction)Node.Properties.Get<TextureAlphaFunctionP>(true);
        }

        private void OnColorFunctionChanged(object sender, EventArgs e)
        {
            _props.ColorFunction = (ColorFunction)Node.Properties.Get<ColorFunctionP>(true);
        }

        private void OnColorAlphaFunctionChanged(object sender, EventArgs e)
        {
            _props.ColorAlphaFunction = (ColorFunction)Node.Properties.Get<ColorAlphaFunctionP>(true);
        }

        private void OnBlendFactorChanged(object sender, EventArgs e)
        {
            _props.BlendFactor = (IntColor)Node.Properties.Get<BlendFactorP>(true);
        }

        private void OnTextureModeChanged(object sender, EventArgs e)
        {
            _props.TextureMode = (TextureMode)Node.Properties.Get<TextureModeP>(true);
        }

        /// <summary>
        /// Gets the bounds of the SpriteC.
        /// </summary>
        /// <returns>The bounds.</returns>
        protected override Rect GetRenderBounds()
        {
            // Bounds come from the transformed corners, so a rotated sprite gets the axis-aligned
            // box around its rotated quad.
            return Rect.BoundPoints(_p1, _p2, _p3, _p4);
        }
    }
}
