using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Halfling.Geometry.Dim2;
using Matrix = Halfling.Geometry.Dim3.Matrix;

namespace Halfling.Graphics
{
    /// <summary>
    /// Every setting of the drawing pipeline: textures and how they combine, transforms, lights,
    /// clipping, blending and the depth and stencil tests.
    /// </summary>
    /// <remarks>
    /// While a state is attached to a <see cref="Display"/> (as its <see cref="Display.State"/>),
    /// each setter that changes a value tells the display at once. A state also records which
    /// groups of settings changed since it was cloned from its <see cref="Parent"/>, so popping a
    /// pushed state only resends those groups.
    /// </remarks>
    public class RenderState
    {
        /// <summary>
        /// The display this state is attached to, or null while detached. Only Display sets it.
        /// </summary>
        internal Display _dis;

        /// <summary>
        /// Counts every change made to this state.
        /// </summary>
        internal int _modCount;

        /// <summary>
        /// The parent's change count when this state was cloned from it. If the parent has not
        /// changed since, only the groups flagged below can differ between the two.
        /// </summary>
        internal int _parentModCount;

        /// <summary>
        /// Set by a change to Texture2, the texture and colour functions, BlendFactor or
        /// TextureMode. A change to Texture sets no flag: Display always compares it.
        /// </summary>
        internal bool _hasAdvancedTextureChanges;

        internal bool _worldTransformChanged;
        internal bool _viewTransformChanged;
        internal bool _projectionTransformChanged;

        /// <summary>
        /// Set by a change to lighting, the clipper, the render target, blending, colour or depth
        /// writing, depth testing or any stencil setting.
        /// </summary>
        internal bool _hasUncommonChanges;

        /// <summary>
        /// Set with _hasUncommonChanges when Lights is replaced.
        /// </summary>
        internal bool _hasLightChanges;

        /// <summary>
        /// Set with _hasUncommonChanges when the clipper changes.
        /// </summary>
        internal bool _clipperChanged;

        /// <summary>
        /// Set with _hasUncommonChanges when a stencil setting changes.
        /// </summary>
        internal bool _hasStencilChanges;

        private static readonly ReadOnlyCollection<Light> NoLights = new ReadOnlyCollection<Light>(new Light[0]);

        private Texture _texture;
        private Texture _texture2;
        private TextureFunction _textureFunction = TextureFunction.Texture;
        private TextureFunction _textureAlphaFunction = TextureFunction.Texture;
        private ColorFunction _colorFunction = ColorFunction.Multiply;
        private ColorFunction _colorAlphaFunction = ColorFunction.Multiply;
        private IntColor _blendFactor;
        private TextureMode _textureMode = TextureMode.Point;
        private Matrix _worldTransform = Matrix.Identity;
        private Matrix _viewTransform = Matrix.Identity;
        private Matrix _projectionTransform = Matrix.Identity;
        private bool _lightEnable;
        private IntColor _ambientLightColor;
        private ReadOnlyCollection<Light> _lights = NoLights;
        private IntRect? _clipper;
        private RenderTarget _renderTarget;
        private TargetBlendMode _targetBlendMode = TargetBlendMode.BlendAlpha;
        private bool _colorWritingEnable = true;
        private bool _depthWritingEnable = true;
        private bool _depthTestingEnable = true;
        private bool _stencilWritingEnable;
        private bool _stencilTestingEnable;
        private int _stencilReference;
        private StencilComparison _stencilComparison = StencilComparison.Greater;
        private int _stencilWriteMask = 255;
        private int _stencilTestMask = 255;

        /// <summary>
        /// Makes a detached state with the defaults: no textures, the first texture multiplied
        /// by the vertex colour, point sampling, identity transforms, no lights, no clipper,
        /// alpha blending, colour and depth writing and depth testing on, stencil off.
        /// </summary>
        public RenderState()
        {
        }

        /// <summary>
        /// Gets the state this one was cloned from, or null.
        /// </summary>
        public RenderState Parent { get; private set; }

        public Texture Texture
        {
            get { return _texture; }
            set
            {
                if (ReferenceEquals(_texture, value))
                    return;
                _texture = value;
                Changed(RenderStateProperty.Texture);
            }
        }

        public Texture Texture2
        {
            get { return _texture2; }
            set
            {
                if (ReferenceEquals(_texture2, value))
                    return;
                _texture2 = value;
                _hasAdvancedTextureChanges = true;
                Changed(RenderStateProperty.Texture2);
            }
        }

        public TextureFunction TextureFunction
        {
            get { return _textureFunction; }
            set
            {
                if (_textureFunction == value)
                    return;
                _textureFunction = value;
                _hasAdvancedTextureChanges = true;
                Changed(RenderStateProperty.TextureFunction);
            }
        }

        public TextureFunction TextureAlphaFunction
        {
            get { return _textureAlphaFunction; }
            set
            {
                if (_textureAlphaFunction == value)
                    return;
                _textureAlphaFunction = value;
                _hasAdvancedTextureChanges = true;
                Changed(RenderStateProperty.TextureAlphaFunction);
            }
        }

        public ColorFunction ColorFunction
        {
            get { return _colorFunction; }
            set
            {
                if (_colorFunction == value)
                    return;
                _colorFunction = value;
                _hasAdvancedTextureChanges = true;
                Changed(RenderStateProperty.ColorFunction);
            }
        }

        public ColorFunction ColorAlphaFunction
        {
            get { return _colorAlphaFunction; }
            set
            {
                if (_colorAlphaFunction == value)
                    return;
                _colorAlphaFunction = value;
                _hasAdvancedTextureChanges = true;
                Changed(RenderStateProperty.ColorAlphaFunction);
            }
        }

        public IntColor BlendFactor
        {
            get { return _blendFactor; }
            set
            {
                if (_blendFactor == value)
                    return;
                _blendFactor = value;
                _hasAdvancedTextureChanges = true;
                Changed(RenderStateProperty.BlendFactor);
            }
        }

        public TextureMode TextureMode
        {
            get { return _textureMode; }
            set
            {
                if (_textureMode == value)
                    return;
                _textureMode = value;
                _hasAdvancedTextureChanges = true;
                Changed(RenderStateProperty.TextureMode);
            }
        }

        public Matrix WorldTransform
        {
            get { return _worldTransform; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (ReferenceEquals(_worldTransform, value))
                    return;
                _worldTransform = value;
                _worldTransformChanged = true;
                Changed(RenderStateProperty.WorldTransform);
            }
        }

        public Matrix ViewTransform
        {
            get { return _viewTransform; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (ReferenceEquals(_viewTransform, value))
                    return;
                _viewTransform = value;
                _viewTransformChanged = true;
                Changed(RenderStateProperty.ViewTransform);
            }
        }

        public Matrix ProjectionTransform
        {
            get { return _projectionTransform; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (ReferenceEquals(_projectionTransform, value))
                    return;
                _projectionTransform = value;
                _projectionTransformChanged = true;
                Changed(RenderStateProperty.ProjectionTransform);
            }
        }

        public bool LightEnable
        {
            get { return _lightEnable; }
            set
            {
                if (_lightEnable == value)
                    return;
                _lightEnable = value;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.LightEnable);
            }
        }

        public IntColor AmbientLightColor
        {
            get { return _ambientLightColor; }
            set
            {
                if (_ambientLightColor == value)
                    return;
                _ambientLightColor = value;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.AmbientLightColor);
            }
        }

        /// <summary>
        /// Gets or sets the lights, read-only; setting copies the given list. While attached, the
        /// list may hold no more than the display's MaxLights, and every index of the new list is
        /// reported, with null for indices only the old list had.
        /// </summary>
        public IList<Light> Lights
        {
            get { return _lights; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (_dis != null && value.Count > _dis.MaxLights)
                    throw new InvalidOperationException("The Display supports no more than " + _dis.MaxLights + " lights.");
                ReadOnlyCollection<Light> oldLights = _lights;
                _lights = new ReadOnlyCollection<Light>(new List<Light>(value));
                _hasLightChanges = true;
                _hasUncommonChanges = true;
                _modCount++;
                if (_dis != null)
                {
                    for (int i = 0; i < _lights.Count; i++)
                        _dis.OnLightChanged(i, _lights[i]);
                    for (int i = _lights.Count; i < oldLights.Count; i++)
                        _dis.OnLightChanged(i, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the screen rectangle drawing is limited to, or null for no limit.
        /// </summary>
        public IntRect? Clipper
        {
            get { return _clipper; }
            set
            {
                if (_clipper == value)
                    return;
                _clipper = value;
                _clipperChanged = true;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.Clipper);
            }
        }

        public RenderTarget RenderTarget
        {
            get { return _renderTarget; }
            set
            {
                if (ReferenceEquals(_renderTarget, value))
                    return;
                _renderTarget = value;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.RenderTarget);
            }
        }

        public TargetBlendMode TargetBlendMode
        {
            get { return _targetBlendMode; }
            set
            {
                if (_targetBlendMode == value)
                    return;
                _targetBlendMode = value;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.TargetBlendMode);
            }
        }

        public bool ColorWritingEnable
        {
            get { return _colorWritingEnable; }
            set
            {
                if (_colorWritingEnable == value)
                    return;
                _colorWritingEnable = value;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.ColorWritingEnable);
            }
        }

        public bool DepthWritingEnable
        {
            get { return _depthWritingEnable; }
            set
            {
                if (_depthWritingEnable == value)
                    return;
                _depthWritingEnable = value;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.DepthWritingEnable);
            }
        }

        public bool DepthTestingEnable
        {
            get { return _depthTestingEnable; }
            set
            {
                if (_depthTestingEnable == value)
                    return;
                _depthTestingEnable = value;
                _hasUncommonChanges = true;
                Changed(RenderStateProperty.DepthTestingEnable);
            }
        }

        public bool StencilWritingEnable
        {
            get { return _stencilWritingEnable; }
            set
            {
                if (_stencilWritingEnable == value)
                    return;
                _stencilWritingEnable = value;
                StencilChanged(RenderStateProperty.StencilWritingEnable);
            }
        }

        public bool StencilTestingEnable
        {
            get { return _stencilTestingEnable; }
            set
            {
                if (_stencilTestingEnable == value)
                    return;
                _stencilTestingEnable = value;
                StencilChanged(RenderStateProperty.StencilTestingEnable);
            }
        }

        public int StencilReference
        {
            get { return _stencilReference; }
            set
            {
                if (_stencilReference == value)
                    return;
                _stencilReference = value;
                StencilChanged(RenderStateProperty.StencilReference);
            }
        }

        public StencilComparison StencilComparison
        {
            get { return _stencilComparison; }
            set
            {
                if (_stencilComparison == value)
                    return;
                _stencilComparison = value;
                StencilChanged(RenderStateProperty.StencilComparison);
            }
        }

        public int StencilWriteMask
        {
            get { return _stencilWriteMask; }
            set
            {
                if (_stencilWriteMask == value)
                    return;
                _stencilWriteMask = value;
                StencilChanged(RenderStateProperty.StencilWriteMask);
            }
        }

        public int StencilTestMask
        {
            get { return _stencilTestMask; }
            set
            {
                if (_stencilTestMask == value)
                    return;
                _stencilTestMask = value;
                StencilChanged(RenderStateProperty.StencilTestMask);
            }
        }

        /// <summary>
        /// Takes the eight texture settings from <paramref name="props"/>; null means no textures
        /// with the default functions, blend factor and texture mode.
        /// </summary>
        public void SetTo(IRenderStateProperties props)
        {
            if (props == null)
            {
                Texture = null;
                Texture2 = null;
                TextureFunction = TextureFunction.Texture;
                TextureAlphaFunction = TextureFunction.Texture;
                ColorFunction = ColorFunction.Multiply;
                ColorAlphaFunction = ColorFunction.Multiply;
                BlendFactor = new IntColor();
                TextureMode = TextureMode.Point;
                return;
            }
            Texture = props.Texture;
            Texture2 = props.Texture2;
            TextureFunction = props.TextureFunction;
            TextureAlphaFunction = props.TextureAlphaFunction;
            ColorFunction = props.ColorFunction;
            ColorAlphaFunction = props.ColorAlphaFunction;
            BlendFactor = props.BlendFactor;
            TextureMode = props.TextureMode;
        }

        /// <summary>
        /// Narrows the clipper to its overlap with <paramref name="rect"/>, or sets it to
        /// <paramref name="rect"/> when there is none. Rectangles that do not overlap leave an
        /// empty clipper, so nothing is drawn.
        /// </summary>
        public void IntersectClippers(IntRect rect)
        {
            if (_clipper.HasValue)
                Clipper = _clipper.Value.FindIntersection(rect) ?? IntRect.Zero;
            else
                Clipper = rect;
        }

        /// <summary>
        /// Returns a detached copy whose parent is this state and which records no changes yet.
        /// </summary>
        public RenderState Clone()
        {
            RenderState clone = (RenderState)MemberwiseClone();
            clone._dis = null;
            clone.Parent = this;
            clone._parentModCount = _modCount;
            clone._modCount = 0;
            clone._hasAdvancedTextureChanges = false;
            clone._worldTransformChanged = false;
            clone._viewTransformChanged = false;
            clone._projectionTransformChanged = false;
            clone._hasUncommonChanges = false;
            clone._hasLightChanges = false;
            clone._clipperChanged = false;
            clone._hasStencilChanges = false;
            return clone;
        }

        private void StencilChanged(RenderStateProperty property)
        {
            _hasStencilChanges = true;
            _hasUncommonChanges = true;
            Changed(property);
        }

        private void Changed(RenderStateProperty property)
        {
            _modCount++;
            if (_dis != null)
                _dis.OnStateChanged(property);
        }
    }
}
