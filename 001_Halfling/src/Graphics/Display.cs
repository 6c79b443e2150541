using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using Halfling.Geometry.Dim2;
using Dim3 = Halfling.Geometry.Dim3;
using Halfling.Factories;
using Halfling.Serialization;
using Halfling.TreeData;

namespace Halfling.Graphics
{
    /// <summary>
    /// Represents a rendering device and the information for the program that uses or renders to it.
    /// </summary>
    public abstract class Display : ITextureFactory, IGenericSerializer, IGenericDeserializer, ITreeDeserializer, IXmlDeserializer, IDisposable
    {
        /// <summary>
        /// The object returned from <see cref="PushState()"/>.
        /// </summary>
        private readonly StatePopper _statePopper;

        /// <summary>
        /// Gets a value indicating whether this <see cref="Display"/> is in a valid
        /// state for rendering.  If this property returns <c>false</c>, calling any
        /// rendering methods, such as <see cref="Draw(ref Seg)"/>, will result in an
        /// exception.
        /// </summary>
        public abstract bool CanRender { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Display"/> is in windowed mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if windowed; otherwise, <c>false</c>.
        /// </value>
        public abstract bool Windowed { get; set; }

        /// <summary>
        /// Gets or sets the antialias mode for the rendering operations issued
        /// on this <see cref="Display"/>.
        /// </summary>
        /// <seealso cref="AntialiasMode"/>
        public abstract AntialiasMode AntialiasMode { get; set; }

        /// <summary>
        /// Gets or sets the fullscreen display mode, or an exception
        /// is thrown if the mode is not valid.
        /// </summary>
        /// <seealso cref="AvailableFullscreenModes"/>
        public abstract DisplayMode FullscreenMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether rendering will wait until the
        /// Display is ready in order to present a frame.
        /// </summary>
        public abstract bool VerticalSync { get; set; }

        /// <summary>
        /// Gets or sets the size of the screen.  This property can be altered to make the
        /// Display window larger or smaller (if the window is currently in windowed mode),
        /// or to change to the closest supported resolution (if the window is currently in
        /// fullscreen mode).
        /// </summary>
        /// <value>The size of the screen.</value>
        public abstract Size ScreenSize { get; set; }

        /// <summary>
        /// Gets the size of the adapter's display mode, which is sometimes not the
        /// same as the size of the screen.  This matters mainly when in windowed mode.
        /// </summary>
        public abstract Size AdapterSize { get; }

        /// <summary>
        /// Gets the current fullscreen display mode.  If in windowed mode, this returns
        /// an instance of current desktop display mode
        /// </summary>
        public abstract DisplayMode CurrentMode { get; }

        /// <summary>
        /// Gets the zero based ordinal of the system adapter on which this Display is running.
        /// </summary>
        public abstract int Adapter { get; }

        /// <summary>
        /// Gets the number of triangles processed so far (for the current frame).
        /// </summary>
        public abstract int TriangleCount { get; }

        /// <summary>
        /// Gets the default orthogonal projection matrix for this <see cref="Display"/>.  This is a matrix that
        /// approximates an even 2D orthogonal projection.
        /// </summary>
        public abstract Dim3.Matrix DefaultOrthogonalProjection { get; }

        /// <summary>
        /// Gets the maximum number of lights allowed at once.  Since only one RenderState is active at a time,
        /// this allows the Display to optimize the rendering a reasonable number of lights (perhaps below
        /// hardware limits, but certainly all of the useful ones).  Any attempt to set RenderState.Lights to a
        /// length greater than this value will result in an InvalidOperationException.
        /// </summary>
        public abstract int MaxLights { get; }

        /// <summary>
        /// Gets the currently available fullscreen display modes.
        /// </summary>
        /// <seealso cref="FullscreenMode"/>
        public abstract IEnumerable<DisplayMode> AvailableFullscreenModes { get; }

        /// <summary>
        /// Occurs when the display mode is changed.
        /// </summary>
        /// <seealso cref="BeginFrame"/>
        public event EventHandler<EventArgs> DisplayModeChanged;

        /// <summary>
        /// Occurs when a new frame is about to be started.
        /// </summary>
        /// <seealso cref="BeginFrame"/>
        public event EventHandler<EventArgs> FrameBeginning;

        /// <summary>
        /// Occurs when a new frame has been started.
        /// </summary>
        /// <seealso cref="BeginFrame"/>
        public event EventHandler<EventArgs> FrameBegun;

        /// <summary>
        /// Occurs when the current frame is about to be ended.  This usually happens when a new
        /// frame begins or when the program terminates.
        /// </summary>
        /// <seealso cref="BeginFrame"/>
        public event EventHandler<EventArgs> FrameEnding;

        /// <summary>
        /// Occurs when the current frame has ended and is about to be posted for display to the screen.
        /// This usually happens when a new frame begins or when the program terminates.
        /// </summary>
        /// <seealso cref="BeginFrame"/>
        public event EventHandler<EventArgs> FrameEnded;
        
        /// <summary>
        /// The states pushed by <see cref="PushState()"/>.
        /// </summary>
        private readonly Stack<RenderState> _stateStack = new Stack<RenderState>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Display"/> class.
        /// </summary>
        protected Display()
        {
            // The initial state is attached at once, so SetState and PushState always find a
            // current state whose _dis is this Display.
            State = new RenderState();
            _statePopper = new StatePopper(this);
            State._dis = this;
        }

        /// <summary>
        /// The objects returned from <see cref="PushState()"/> so the state can be automatically popped 
        /// off using a using block.
        /// </summary>
        public class StatePopper : IDisposable
        {
            /// <summary>
            /// One StatePopper is created per Display and shared by every PushState call, so
            /// disposing it pops whatever is on top of the stack, not one particular push. Each
            /// Dispose or PopState call pops once, so disposing it twice pops twice.
            /// </summary>
            public StatePopper(Display dis)
            {
                Display = dis;
            }

            public Display Display { get; private set; }

            /// <summary>
            /// Returns the state that was current before the pop, already detached.
            /// </summary>
            public RenderState PopState()
            {
                return Display.PopState();
            }

            /// <summary>
            /// Explicit implementation used by using blocks; the popped state is discarded.
            /// </summary>
            void IDisposable.Dispose()
            {
                Display.PopState();
            }
        }

        /// <summary>
        /// Gets the current RenderState.  All of the modes and options of the geometry, graphics,
        /// and light pipelines is contained within.
        /// </summary>
        public RenderState State { get; private set; }

        /// <summary>
        /// Gets the size of the current render target.  This is equal to <see cref="ScreenSize"/> if
        /// the null render target is being used.
        /// </summary>
        public Size RenderTargetSize
        {
            get
            {
                // Follows the render target of the current state, so the value changes with
                // PushState, PopState and SetState.
                return State.RenderTarget != null ? State.RenderTarget.ActualSize : ScreenSize;
            }
        }
        
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize follows the standard dispose pattern; subclasses release their
            // resources in Dispose(bool).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Draws the specified line
        /// </summary>
        public void Draw(Wrapper<Seg> seg)
        {
            // Passes the wrapper's stored value by reference, so any change the ref overload makes
            // lands in the wrapper.
            Draw(ref seg.Value);
        }

        /// <summary>
        /// Draws the specified triangle.
        /// </summary>
        public void Draw(Wrapper<Tri> tri)
        {
            Draw(ref tri.Value);
        }

        /// <summary>
        /// Draws the specified quad.
        /// </summary>
        public void Draw(Wrapper<Quad> quad)
        {
            Draw(ref quad.Value);
        }

        /// <summary>
        /// Draws the entire array of triangles.
        /// </summary>
        public void Draw(TriArray tris)
        {
            // Covers indices 0 through Size - 1.
            Draw(tris, 0, tris.Size);
        }

        /// <summary>
        /// Draws the entire array of quads.
        /// </summary>
        public void Draw(QuadArray quads)
        {
            Draw(quads, 0, quads.Size);
        }

        /// <summary>
        /// Draws the specified <see cref="IRenderable"/>.
        /// </summary>
        public void Draw(IRenderable obj)
        {
            // The renderable issues its own draw calls against this Display.
            if (obj == null)
                throw new ArgumentNullException("obj");
            obj.Draw(this);
        }

        /// <summary>
        /// Clears the color, depth, and stencil buffers.
        /// </summary>
        public void Clear()
        {
            // Black colour, depth 1.0 and stencil 0, the same values the single-buffer overloads
            // below use.
            Clear(new IntColor(0, 0, 0), 1.0f, 0);
        }

        /// <summary>
        /// Clears the color buffer.
        /// </summary>
        public void ClearColorBuffer()
        {
            ClearColorBuffer(new IntColor(0, 0, 0));
        }

        /// <summary>
        /// Clears the depth buffer.
        /// </summary>
        public void ClearDepthBuffer()
        {
            ClearDepthBuffer(1.0f);
        }

        /// <summary>
        /// Clears the stencil buffer.
        /// </summary>
        public void ClearStencilBuffer()
        {
            ClearStencilBuffer(0);
        }

        /// <summary>
        /// Pushes a copy of the current state onto a stack.  This allows you to modify the state without
        /// worrying about your changes affecting other parts of the program that use the <see cref="Display"/>.
        /// If you do not call <see cref="PopState"/> eventually, resources for the state copies may not be cleaned
        /// up until the program ends.  Also, not calling <see cref="PopState"/> after <see cref="PushState()"/> is just
        /// very bad.  
        /// This method returns a <see cref="StatePopper"/> object that pops the state when disposed, so a
        /// <c>using</c> block/try-finally can provide exception safety.
        /// </summary>
        /// <seealso cref="PopState"/>
        public StatePopper PushState()
        {
            // The current object itself is pushed and detached, and a clone becomes the attached
            // current state, so later edits go to the clone and leave the pushed values intact.
            RenderState newState = State;
            State = newState.Clone();
            // The pushed state must be detached: PopState hands it back to SetState, which throws
            // for a state whose _dis is set.
            newState._dis = null;
            State._dis = this;
            _stateStack.Push(newState);
            // No OnStateChanged call is made here, so the device is taken to already match the
            // clone. The same StatePopper instance is returned from every push.
            return _statePopper;
        }

        /// <summary>
        /// Pushes the current state onto a stack, then attaches the specified state.  If you later call
        /// <see cref="PopState"/>, the current state will go back to being the one that was just pushed.
        /// If you do not call <see cref="PopState"/> eventually, resources for the state copies may not be cleaned
        /// up until the program ends.  Also, not calling <see cref="PopState"/> after <see cref="PushState()"/> is just
        /// very bad.  
        /// This method returns a <see cref="StatePopper"/> object that pops the state when disposed, so a
        /// <c>using</c> block/try-finally can provide exception safety.
        /// </summary>
        /// <seealso cref="PopState"/>
        public StatePopper PushState(RenderState rs)
        {
            if (rs == null)
                throw new ArgumentNullException("rs");
            // The current state is pushed before SetState detaches it, so a later PopState can
            // reattach it.
            _stateStack.Push(State);
            SetState(rs);
            return _statePopper;
        }

        /// <summary>
        /// Attaches the specified state to this <see cref="Display"/>.  The state to be attached may not
        /// already be attached to another <see cref="Display"/>.
        /// </summary>
        public void SetState(RenderState state)
        {
            if (state == null)
                throw new ArgumentNullException("state");
            // Setting the current state again is a no-op. Without this the ownership check below
            // would throw, since the current state's _dis is this Display.
            if (ReferenceEquals(state, State))
                return;
            // A state can be attached to at most one Display at a time; _dis holds the owner and
            // is null while the state is detached.
            if (state._dis != null)
                throw new InvalidOperationException("The specified render state is already attached to another Display.");
            // Ownership moves before any notification, so OnStateChanged and OnLightChanged
            // implementations that read State see the incoming state.
            RenderState oldState = State;
            State = state;
            oldState._dis = null;
            State._dis = this;

            //be efficient and don't set an uber state each time
            if (!ReferenceEquals(oldState.Texture, State.Texture))
                OnStateChanged(RenderStateProperty.Texture);

            // Short path: the outgoing state is a child of the incoming one, as when popping a
            // clone made by PushState, and the incoming state has not been modified since the
            // child was derived from it. Only the groups the child flagged as changed can then
            // differ; any other pairing takes the full comparison in the else branch.
            if (ReferenceEquals(oldState.Parent, State)
                && oldState._parentModCount == State._modCount)
            {
                // A child whose _modCount is zero changed nothing, so nothing is reported beyond
                // the Texture check above. For example, a push, some drawing and a pop without
                // touching the state costs one reference comparison.
                if (oldState._modCount > 0)
                {
                    // Within a flagged group each property is still compared, so a property set
                    // and then restored to the parent's value raises nothing.
                    if (oldState._hasAdvancedTextureChanges)
                    {
                        if (!ReferenceEquals(oldState.Texture2, State.Texture2))
                            OnStateChanged(RenderStateProperty.Texture2);
                        if (oldState.TextureFunction != State.TextureFunction)
                            OnStateChanged(RenderStateProperty.TextureFunction);
                        if (oldState.TextureAlphaFunction != State.TextureAlphaFunction)
                            OnStateChanged(RenderStateProperty.TextureAlphaFunction);
                        if (oldState.ColorFunction != State.ColorFunction)
                            OnStateChanged(RenderStateProperty.ColorFunction);
                        if (oldState.ColorAlphaFunction != State.ColorAlphaFunction)
                            OnStateChanged(RenderStateProperty.ColorAlphaFunction);
                        if (oldState.BlendFactor != State.BlendFactor)
                            OnStateChanged(RenderStateProperty.BlendFactor);
                        if (oldState.TextureMode != State.TextureMode)
                            OnStateChanged(RenderStateProperty.TextureMode);
                    }
                    // Transforms, like the clipper below, are reported on the flag alone without
                    // comparing values, so a transform set back to the parent's value is still
                    // reported.
                    if (oldState._worldTransformChanged)
                        OnStateChanged(RenderStateProperty.WorldTransform);
                    if (oldState._viewTransformChanged)
                        OnStateChanged(RenderStateProperty.ViewTransform);
                    if (oldState._projectionTransformChanged)
                        OnStateChanged(RenderStateProperty.ProjectionTransform);
                    // The uncommon group covers lighting, the clipper, the render target,
                    // blending, colour and depth writing, and the stencil settings.
                    if (oldState._hasUncommonChanges)
                    {
                        if (oldState.LightEnable != State.LightEnable)
                            OnStateChanged(RenderStateProperty.LightEnable);
                        if (oldState.AmbientLightColor != State.AmbientLightColor)
                            OnStateChanged(RenderStateProperty.AmbientLightColor);
                        if (oldState._hasLightChanges)
                        {
                            // Every light of the incoming state is reported by index, and slots
                            // the outgoing state used beyond that count are reported with null.
                            // Example: going from 4 lights to 2 reports indices 0 and 1 with the
                            // new lights and indices 2 and 3 with null.
                            if (oldState.Lights.Count > State.Lights.Count)
                            {
                                for (int i = 0; i < State.Lights.Count; i++)
                                    OnLightChanged(i, State.Lights[i]);
                                for (int i = State.Lights.Count; i < oldState.Lights.Count; i++)
                                    OnLightChanged(i, null);
                            }
                            else
                            {
                                for (int i = 0; i < State.Lights.Count; i++)
                                    OnLightChanged(i, State.Lights[i]);
                            }
                        }
                        if (oldState._clipperChanged)
                        {
                            OnStateChanged(RenderStateProperty.Clipper);
                        }
                        // Render targets, like textures, are compared by reference.
                        if (!ReferenceEquals(oldState.RenderTarget, State.RenderTarget))
                            OnStateChanged(RenderStateProperty.RenderTarget);
                        if (oldState.TargetBlendMode != State.TargetBlendMode)
                            OnStateChanged(RenderStateProperty.TargetBlendMode);
                        if (oldState.ColorWritingEnable != State.ColorWritingEnable)
                            OnStateChanged(RenderStateProperty.ColorWritingEnable);
                        if (oldState.DepthWritingEnable != State.DepthWritingEnable)
                            OnStateChanged(RenderStateProperty.DepthWritingEnable);
                        if (oldState.DepthTestingEnable != State.DepthTestingEnable)
                            OnStateChanged(RenderStateProperty.DepthTestingEnable);
                        // The stencil group is nested inside the uncommon group, so its flag is
                        // only consulted when _hasUncommonChanges is also set.
                        if (oldState._hasStencilChanges)
                        {
                            if (oldState.StencilWritingEnable != State.StencilWritingEnable)
                                OnStateChanged(RenderStateProperty.StencilWritingEnable);
                            if (oldState.StencilTestingEnable != State.StencilTestingEnable)
                                OnStateChanged(RenderStateProperty.StencilTestingEnable);
                            if (oldState.StencilReference != State.StencilReference)
                                OnStateChanged(RenderStateProperty.StencilReference);
                            if (oldState.StencilComparison != State.StencilComparison)
                                OnStateChanged(RenderStateProperty.StencilComparison);
                            if (oldState.StencilWriteMask != State.StencilWriteMask)
                                OnStateChanged(RenderStateProperty.StencilWriteMask);
                            if (oldState.StencilTestMask != State.StencilTestMask)
                                OnStateChanged(RenderStateProperty.StencilTestMask);
                        }
                    }
                }
            }
            else
            {
                // Full comparison for unrelated states: every property is checked, transforms and
                // the clipper by value, textures and the render target by reference, and every
                // light index is reported.
                if (!ReferenceEquals(oldState.Texture2, State.Texture2))
                    OnStateChanged(RenderStateProperty.Texture2);
                if (oldState.TextureFunction != State.TextureFunction)
                    OnStateChanged(RenderStateProperty.TextureFunction);
                if (oldState.TextureAlphaFunction != State.TextureAlphaFunction)
                    OnStateChanged(RenderStateProperty.TextureAlphaFunction);
                if (oldState.ColorFunction != State.ColorFunction)
                    OnStateChanged(RenderStateProperty.ColorFunction);
                if (oldState.ColorAlphaFunction != State.ColorAlphaFunction)
                    OnStateChanged(RenderStateProperty.ColorAlphaFunction);
                if (oldState.BlendFactor != State.BlendFactor)
                    OnStateChanged(RenderStateProperty.BlendFactor);
                if (oldState.TextureMode != State.TextureMode)
                    OnStateChanged(RenderStateProperty.TextureMode);
                if (oldState.WorldTransform != State.WorldTransform)
                    OnStateChanged(RenderStateProperty.WorldTransform);
                if (oldState.ViewTransform != State.ViewTransform)
                    OnStateChanged(RenderStateProperty.ViewTransform);
                if (oldState.ProjectionTransform != State.ProjectionTransform)
                    OnStateChanged(RenderStateProperty.ProjectionTransform);
                if (oldState.LightEnable != State.LightEnable)
                    OnStateChanged(RenderStateProperty.LightEnable);
                if (oldState.AmbientLightColor != State.AmbientLightColor)
                    OnStateChanged(RenderStateProperty.AmbientLightColor);
                // Same light reporting as the short path, but without any flag guarding it.
                if (oldState.Lights.Count > State.Lights.Count)
                {
                    for (int i = 0; i < State.Lights.Count; i++)
                        OnLightChanged(i, State.Lights[i]);
                    for (int i = State.Lights.Count; i < oldState.Lights.Count; i++)
                        OnLightChanged(i, null);
                }
                else
                {
                    for (int i = 0; i < State.Lights.Count; i++)
                        OnLightChanged(i, State.Lights[i]);
                }
                if (oldState.Clipper != State.Clipper)
                    OnStateChanged(RenderStateProperty.Clipper);
                if (!ReferenceEquals(oldState.RenderTarget, State.RenderTarget))
                    OnStateChanged(RenderStateProperty.RenderTarget);
                if (oldState.TargetBlendMode != State.TargetBlendMode)
                    OnStateChanged(RenderStateProperty.TargetBlendMode);
                if (oldState.ColorWritingEnable != State.ColorWritingEnable)
                    OnStateChanged(RenderStateProperty.ColorWritingEnable);
                if (oldState.DepthWritingEnable != State.DepthWritingEnable)
                    OnStateChanged(RenderStateProperty.DepthWritingEnable);
                if (oldState.DepthTestingEnable != State.DepthTestingEnable)
                    OnStateChanged(RenderStateProperty.DepthTestingEnable);
                if (oldState.StencilWritingEnable != State.StencilWritingEnable)
                    OnStateChanged(RenderStateProperty.StencilWritingEnable);
                if (oldState.StencilTestingEnable != State.StencilTestingEnable)
                    OnStateChanged(RenderStateProperty.StencilTestingEnable);
                if (oldState.StencilReference != State.StencilReference)
                    OnStateChanged(RenderStateProperty.StencilReference);
                if (oldState.StencilComparison != State.StencilComparison)
                    OnStateChanged(RenderStateProperty.StencilComparison);
                if (oldState.StencilWriteMask != State.StencilWriteMask)
                    OnStateChanged(RenderStateProperty.StencilWriteMask);
                if (oldState.StencilTestMask != State.StencilTestMask)
                    OnStateChanged(RenderStateProperty.StencilTestMask);
            }
        }

        /// <summary>
        /// Pops the previous state off and sets the current state to the specified state from
        /// the stack.
        /// </summary>
        /// <returns>The old state that was just popped off.  This should NOT be attached to any <see cref="Display"/>.</returns>
        /// <seealso cref="PushState()"/>
        public RenderState PopState()
        {
            // Each pop must match an earlier push; popping with an empty stack throws instead of
            // leaving the Display without a state.
            if (_stateStack.Count == 0)
                throw new InvalidOperationException("Too many calls to PopState().");
            RenderState oldState = State;
            SetState(_stateStack.Pop());
            // SetState has detached the returned state, so it can be attached again or passed to
            // PushState(RenderState).
            return oldState;
        }
        
        /// <summary>
        /// Transforms the input vector from the world coordinate system to the screen coordinate
        /// system.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Transformations may only happen when the Display is in a renderable state.</exception>
        public virtual Dim3.Vector TransformVector(Dim3.Vector v)
        {
            // Throws unless CanRender; GetCurrentViewRect inherits this requirement through
            // UntransformVector.
            if (!CanRender)
                throw new InvalidOperationException("Cannot transform Vector when the Display is not in a renderable state.");
            // The matrix is built as Projection * View * World, starting from identity.
            Dim3.Matrix m = Dim3.Matrix.Identity;
            m = State.WorldTransform * m;
            m = State.ViewTransform * m;
            m = State.ProjectionTransform * m;
            Dim3.Vector v2 = m.Transform(v);
            // Maps the projected range -1..1 to pixels, with Y flipped because screen Y grows
            // downward. Dividing by 2d keeps half an odd size fractional. Example: on an 801x600
            // screen, (0, 0) maps to (400.5, 300) and (-1, 1) maps to (0, 0).
            v2.X = (v2.X + 1) * (ScreenSize.Width / 2d);
            v2.Y = (-v2.Y + 1) * (ScreenSize.Height / 2d);
            return v2;
        }

        /// <summary>
        /// Transforms the input vector from the screen coordinate system to the world coordinate
        /// system.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Transformations may only happen when the Display is in a renderable state.</exception>
        public virtual Dim3.Vector UntransformVector(Dim3.Vector v)
        {
            if (!CanRender)
                throw new InvalidOperationException("Cannot untransform Vector when the Display is not in a renderable state.");
            // Inverse of the screen mapping in TransformVector; Z is passed through unchanged.
            // Example: on an 800x600 screen, (400, 300) becomes (0, 0) and (0, 0) becomes (-1, 1).
            v.X = v.X / (ScreenSize.Width / 2d) - 1;
            v.Y = -(v.Y / (ScreenSize.Height / 2d) - 1);
            Dim3.Matrix m = Dim3.Matrix.Identity;
            m = State.WorldTransform * m;
            m = State.ViewTransform * m;
            m = State.ProjectionTransform * m;
            // Uses the same Projection * View * World product as TransformVector.
            return m.Untransform(v);
        }

        /// <summary>
        /// Loads and creates a <see cref="Texture"/> from the specified file.
        /// </summary>
        public Texture CreateTexture(string filename)
        {
            // Uses Texture.DefaultColorKey and no alpha processing.
            return CreateTexture(filename, Texture.DefaultColorKey, false);
        }
        
        /// <summary>
        /// Loads and creates a <see cref="Texture"/> from the specified file.
        /// </summary>
        Texture ITextureFactory.Create(string filename, IntColor colorKey, bool processAlpha)
        {
            return CreateTexture(filename, colorKey, processAlpha);
        }

        /// <summary>
        /// Allocates and returns a new <see cref="Texture"/> with the given size.  The contents of the texture
        /// are undefined.
        /// </summary>
        Texture ITextureFactory.Create(Size size)
        {
            return CreateTexture(size);
        }

        /// <summary>
        /// Loads and creates a <see cref="Texture"/> from the specified <c>Bitmap</c>.
        /// </summary>
        Texture ITextureFactory.Create(Bitmap bmp, IntColor colorKey, bool processAlpha)
        {
            return CreateTexture(bmp, colorKey, processAlpha);
        }

        /// <summary>
        /// Saves a screen shot with the next available filename that matches the specified format.
        /// For instance, if you are using format "screenshot{0}.bmp", it will try to save to
        /// files "screenshot0.bmp", "screenshot1.bmp", "screenshot2.bmp", ... until it finds
        /// one that does not exist.
        /// </summary>
        /// <param name="format">The filename format; a single substitution (<c>{0}</c>) is done with
        /// a number.</param>
        /// <returns>The filename that the screen shot is saved as.</returns>
        public string SaveNumberedScreenShot(string format)
        {
            if (format == null)
                throw new ArgumentNullException("format");
            // Numbers are tried from 0 upward and the first missing name wins, so gaps are filled.
            // For example, if screenshot0 and screenshot2 exist, screenshot1 is written.
            // string.Format throws FormatException for a malformed format.
            for (int num = 0; ; ++num)
            {
                string filename = string.Format(format, num);
                if (!File.Exists(filename))
                {
                    SaveScreenShot(filename);
                    return filename;
                }
            }
        }

        /// <summary>
        /// Gets the current viewing rectangle of the Display.
        /// </summary>
        public Rect GetCurrentViewRect()
        {
            // Without a clipper the whole screen, starting at (0, 0), is used.
            Rect r = (Rect)State.Clipper.GetValueOrDefault(new IntRect((System.Drawing.Point)Vector.Zero, ScreenSize));
            // All four corners are untransformed and then bounded, because a rotated or skewed
            // view maps the screen rectangle to a shape whose extremes are not just two opposite
            // corners.
            Vector v1 = (Vector) UntransformVector((Dim3.Vector)r.TopLeft);
            Vector v2 = (Vector) UntransformVector((Dim3.Vector)r.TopRight);
            Vector v3 = (Vector) UntransformVector((Dim3.Vector)r.BottomLeft);
            Vector v4 = (Vector) UntransformVector((Dim3.Vector)r.BottomRight);
            return Rect.BoundPoints(v1, v2, v3, v4);
        }
        
        #region IGenericSerializable Members

        /// <summary>
        /// Gets a value indicating whether a <see cref="Display" /> can serialize the specified type.
        /// Only <see cref="Texture"/>s can be serialized with a <see cref="Display"/> as a serializer.
        /// This method always returns <c>true</c> for that type.
        /// </summary>
        /// <param name="s">The <see cref="Serializer" /> making the request; never <c>null</c>.</param>
        /// <param name="type">The type of object to serialize; never <c>null</c>.</param>
        public bool CanSerialize(Serializer s, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // Only the exact Texture type matches; subclasses of Texture are not accepted.
            return type == typeof(Texture);
        }

        /// <summary>
        /// Serializes the specified <see cref="Texture"/> to the <see cref="SerialWriter"/>.
        /// This method throws a <see cref="SerializeException"/> if the <see cref="Texture"/> was not
        /// created from a file.
        /// </summary>
        /// <param name="s">The <see cref="Serializer" /> making the request; never <c>null</c>.</param>
        /// <param name="stream">The <see cref="SerialWriter" /> where the object should be saved; never <c>null</c>.</param>
        /// <param name="obj">The actual object to serialize.</param>
        /// <param name="type">The type of the object to serialize; never <c>null</c>.</param>
        /// <param name="progressTracker">The <see cref="ProgressTracker" /> used to track serialization progress; may be <c>null</c>.</param>
        public void Serialize(Serializer s, SerialWriter stream, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (stream == null)
                throw new ArgumentNullException("stream");
            // A null obj is written with an empty path, a default IntColor key and no alpha
            // processing.
            Texture texture = (Texture)obj;
            string filename = texture != null ? (string)(Path)texture.FilePath : "";
            IntColor colorKey = texture != null ? texture.ColorKey : new IntColor();
            bool procAlpha = texture != null ? texture.AlphaProcessed : false;
            // Only a texture whose FilePath converts to null is rejected here.
            if (filename == null)
                throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");
            // Field names and order must match what the Deserialize overloads read back.
            s.GenericSerialize(stream, "File", filename);
            s.GenericSerialize(stream, "ColorKey", colorKey);
            s.GenericSerialize(stream, "ProcessAlpha", procAlpha);
        }

        #endregion

        #region IGenericDeserializable Members

        /// <summary>
        /// Gets a value indicating whether a <see cref="Display" /> can deserialize the specified type.
        /// Only <see cref="Texture"/>s can be deserialized with a <see cref="Display"/> as a deserializer.
        /// This method always returns <c>true</c> for that type.
        /// </summary>
        /// <param name="s">The <see cref="Serializer" /> making the request; never <c>null</c>.</param>
        /// <param name="type">The type of object to deserialize; never <c>null</c>.</param>
        public bool CanDeserialize(Serializer s, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            return type == typeof(Texture);
        }

        /// <summary>
        /// Returns a <see cref="Texture"/> deserialized from the specified serial reader.
        /// </summary>
        /// <param name="s">The <see cref="Serializer" /> making the request; never <c>null</c>.</param>
        /// <param name="stream">The <see cref="SerialReader" /> from where the object should be read; never <c>null</c>.</param>
        /// <param name="type">The type of the object to deserialize; never <c>null</c>.</param>
        /// <param name="progressTracker">The <see cref="ProgressTracker" /> used to track deserialization progress; may be <c>null</c>.</param>
        /// <returns>The deserialized object.</returns>
        public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (stream == null)
                throw new ArgumentNullException("stream");
            // Fields are read with the same names and in the same order that Serialize writes
            // them.
            string path = s.GenericDeserialize<string>(stream, "File");
            Color key = s.GenericDeserialize<Color>(stream, "ColorKey");
            bool procAlpha = s.GenericDeserialize<bool>(stream, "ProcessAlpha");
            // The path is rebuilt as an AbsolutePath before loading. A null path still goes
            // through CreateTexture, with an empty filename.
            return path != null ? CreateTexture((string)(Path)new AbsolutePath(path), (IntColor)key, procAlpha) : CreateTexture("", (IntColor)key, procAlpha);
        }

        #endregion

        #region IXmlDeserializable Members

        /// <summary>
        /// Returns a <see cref="Texture"/> deserialized from the specified <see cref="XmlNode"/>.
        /// </summary>
        /// <param name="s">The <see cref="Serializer" /> making the request; never <c>null</c>.</param>
        /// <param name="node">The <see cref="XmlNode" /> from where the object should be read; never <c>null</c>.</param>
        /// <param name="type">The type of the object to deserialize; never <c>null</c>.</param>
        /// <param name="progressTracker">The <see cref="ProgressTracker" /> used to track deserialization progress; may be <c>null</c>.</param>
        /// <returns>The deserialized object.</returns>
        public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");
            AbsolutePath path = null;
            IntColor color = Texture.DefaultColorKey;
            bool procAlpha = false;
            // A text-only element has exactly one child, its text node, so the whole element is
            // read as the path. Otherwise File, ColorKey and ProcessAlpha are read as child
            // elements.
            if (node.ChildNodes.Count == 1) // if no children, treat as a string
            {
                // An empty string leaves path null, and the key and alpha flag keep their
                // defaults, Texture.DefaultColorKey and false.
                if (s.XmlDeserialize<string>(node) != "")
                    path = s.XmlDeserialize<AbsolutePath>(node);
            }
            else
            {
                // Each child element is optional; a missing one leaves its default in place.
                XmlNode child = node.SelectSingleNode("File");
                if (child != null && s.XmlDeserialize<string>(child) != "")
                    path = s.XmlDeserialize<AbsolutePath>(child);
                child = node.SelectSingleNode("ColorKey");
                if (child != null)
                    color = (IntColor)s.XmlDeserialize<Color>(child);
                child = node.SelectSingleNode("ProcessAlpha");
                if (child != null)
                    procAlpha = s.XmlDeserialize<bool>(child);
            }
            return (path != null ? CreateTexture((string)(Path)path, color, procAlpha) : CreateTexture("", color, procAlpha));
        }

        #endregion

        #region ITreeDeserializable Members

        /// <summary>
        /// Returns a <see cref="Texture"/> deserialized from the specified <see cref="INode"/>.
        /// </summary>
        /// <param name="s">The <see cref="Serializer" /> making the request; never <c>null</c>.</param>
        /// <param name="node">The <see cref="INode" /> from where the object should be read; never <c>null</c>.</param>
        /// <param name="type">The type of the object to deserialize; never <c>null</c>.</param>
        /// <param name="progressTracker">The <see cref="ProgressTracker" /> used to track deserialization progress; may be <c>null</c>.</param>
        /// <returns>The deserialized object.</returns>
        public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (node == null)
                throw new ArgumentNullException("node");
            AbsolutePath path = null;
            IntColor color = Texture.DefaultColorKey;
            bool procAlpha = false;
            // A Field leaf holds the path alone. Any other node is cast to Group, which throws
            // InvalidCastException for other node types.
            if (node is Field) // if a field, treat as a string
            {
                if (s.TreeDeserialize<string>(node) != "")
                    path = s.TreeDeserialize<AbsolutePath>(node);
            }
            else
            {
                Group group = (Group)node;
                // Same optional-field rules as the XML overload.
                if (group.Contains("File") && s.TreeDeserialize<string>((INode)group["File"]) != "")
                    path = s.TreeDeserialize<AbsolutePath>((INode)group["File"]);
                if (group.Contains("ColorKey"))
                    color = (IntColor)s.TreeDeserialize<Color>((INode)group["ColorKey"]);
                if (group.Contains("ProcessAlpha"))
                    procAlpha = s.TreeDeserialize<bool>((INode)group["ProcessAlpha"]);
            }
            return (path != null ? CreateTexture((string)(Path)path, color, procAlpha) : CreateTexture("", color, procAlpha));
        }

        #endregion

        /// <summary>
        /// These raisers are for subclasses, which choose when each frame event fires. Each one
        /// does nothing when no handler is subscribed.
        /// </summary>
        protected void InvokeDisplayModeChanged()
        {
            if (DisplayModeChanged != null)
                DisplayModeChanged(this, EventArgs.Empty);
        }

        protected void InvokeFrameBeginning()
        {
            if (FrameBeginning != null)
                FrameBeginning(this, EventArgs.Empty);
        }

        protected void InvokeFrameBegun()
        {
            if (FrameBegun != null)
                FrameBegun(this, EventArgs.Empty);
        }

        protected void InvokeFrameEnding()
        {
            if (FrameEnding != null)
                FrameEnding(this, EventArgs.Empty);
        }

        protected void InvokeFrameEnded()
        {
            if (FrameEnded != null)
                FrameEnded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws the specified line.
        /// </summary>
        /// <param name="seg">The line to draw.</param>
        public abstract void Draw(ref Seg seg);

        /// <summary>
        /// Draws the specified triangle.
        /// </summary>
        /// <param name="tri">The triangle to draw.</param>
        public abstract void Draw(ref Tri tri);

        /// <summary>
        /// Draws the specified quad.
        /// </summary>
        /// <param name="quad">The quad to draw.</param>
        public abstract void Draw(ref Quad quad);

        /// <summary>
        /// Draws a range of triangles using an array.
        /// </summary>
        public abstract void Draw(TriArray tris, int start, int count);

        /// <summary>
        /// Draws a range of quads using an array.
        /// </summary>
        public abstract void Draw(QuadArray quads, int start, int count);

        /// <summary>
        /// Clears the color, depth, and stencil buffer in the current render target.
        /// </summary>
        public abstract void Clear(IntColor color, float depth, int stencil);

        /// <summary>
        /// Clears the color buffer in the current render target.
        /// </summary>
        public abstract void ClearColorBuffer(IntColor color);

        /// <summary>
        /// Clears the depth buffer in the current render target.
        /// </summary>
        public abstract void ClearDepthBuffer(float depth);

        /// <summary>
        /// Clears the stencil buffer in the current render target.
        /// </summary>
        public abstract void ClearStencilBuffer(int stencil);

        // Methods that interface with subclasses.
        
        /// <summary>
        /// Loads a <see cref="Texture"/> from the specified file.
        /// </summary>
        /// <param name="filename">The file to load from.  This must have one or more of the extensions listed <see href="http://msdn2.microsoft.com/en-us/library/ms146622.aspx" target="_blank">here</see>.</param>
        /// <param name="colorKey">An alternative color to replace with full transparency instead of the texture's alpha channel.</param>
        /// <param name="processAlpha">If <c>true</c>, the non-zero color component channels will be pre-multiplied by the alpha.  This slows down loading slightly, but is sometimes necessary when combining alpha colors and colorkeys (e.g. textures with a basic font color (like white or black) on a transparent background, but not so good with fine transitions and things that require smooth filtering, which may not actually work anyway).</param>
        /// <returns>The loaded texture.</returns>
        public abstract Texture CreateTexture(string filename, IntColor colorKey, bool processAlpha);

        /// <summary>
        /// Creates and returns a new <see cref="Texture"/> from the specified <see cref="Bitmap">bitmap</see>.
        /// <c>System.Drawing.Imaging.PixelFormat</c> will probably be either <c>Format32bppArgb</c> or <c>Format32bppRgb</c>,
        /// in which case RGB color keys apply.
        /// </summary>
        /// <param name="bmp">A non-null, initialized <c>Bitmap</c> to create the texture from.  A reference to the bitmap will not be kept.</param>
        /// <param name="colorKey">An alternative color to replace with full transparency instead of the texture's alpha channel.
        /// Pass <c>Texture.DefaultColorKey</c> to have no color key.</param>
        /// <param name="processAlpha">If <c>true</c>, non-zero color components will be pre-multiplied by the alpha value.</param>
        /// <returns>A newly allocated surface with the contents of the Bitmap.</returns>
        public abstract Texture CreateTexture(Bitmap bmp, IntColor colorKey = default(IntColor), bool processAlpha = false);

        /// <summary>
        /// Allocates and returns a new <see cref="Texture"/> with the given size.  The contents of the texture
        /// are undefined.
        /// </summary>
        public abstract Texture CreateTexture(Size size);

        /// <summary>
        /// Allocates and returns a new <see cref="RenderTarget"/> with the given size.  The texture will
        /// have a minimum size of the next power of two of size and will try to match the main format used
        /// for rendering.  The contents of the render target will be undefined.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">All render targets must be created before rendering begins.</exception>
        public abstract RenderTarget CreateRenderTarget(Size size);

        /// <summary>
        /// Allocates and returns a new <see cref="TriArray"/> with the maximum binding.  The contents of the triangles
        /// are not initialized; it is useful if copies of the same structure object are stored in most, if not all,
        /// array members.
        /// </summary>
        /// <param name="size">The size of the array.</param>
        public abstract TriArray CreateTriBuffer(int size);

        /// <summary>
        /// Allocates and returns a new <see cref="QuadArray"/> with the maximum binding.  The contents of the quads
        /// are not initialized; it is useful if copies of the same structure object are stored in most, if not all,
        /// array members.
        /// </summary>
        /// <param name="size">The size of the array.</param>
        public abstract QuadArray CreateQuadBuffer(int size);

        /// <summary>
        /// Signals to the <see cref="Display"/> that the next series of rendering calls constitute a new frame.
        /// As such, when the next frame begins, rendering of the previous frame is completed, and it is posted
        /// to the screen.
        /// </summary>
        /// <seealso cref="FrameBeginning"/>
        /// <seealso cref="FrameBegun"/>
        /// <seealso cref="FrameEnding"/>
        /// <seealso cref="FrameEnded"/>
        public abstract void BeginFrame();

        /// <summary>
        /// Signals to the <see cref="Display"/> that the previous series of rendering calls were the end of a frame,
        /// and requests that the frame be displayed at once.
        /// </summary>
        /// <seealso cref="FrameBeginning"/>
        /// <seealso cref="FrameBegun"/>
        /// <seealso cref="FrameEnding"/>
        /// <seealso cref="FrameEnded"/>
        /// <seealso cref="SaveScreenShot"/>
        /// <seealso cref="SaveNumberedScreenShot"/>
        public abstract void EndFrame();

        /// <summary>
        /// Saves the currently displayed frame into a file as a Bitmap.  If the save fails, an exception is thrown.
        /// It is save to call this method while a frame is active; it does not EndFrame automatically.  Also, this
        /// method does not need to be called within a rendering frame.
        /// </summary>
        /// <param name="filename">The file to save to.</param>
        /// <returns>The filename supplied.</returns>
        /// <seealso cref="SaveNumberedScreenShot"/>
        /// <seealso cref="BeginFrame"/>
        public abstract string SaveScreenShot(string filename);

        /// <summary>
        /// Gets the debug text reported by the underlying rendering engine.
        /// </summary>
        /// <returns>The debug text, which may be empty.</returns>
        public abstract string GetDebugText();

        /// <summary>
        /// Called when a RenderStateProperty pertinent to the low-level rendering engine changes.  Some properties
        /// in RenderStateProperties do not require a call to this method.
        /// <see cref="RenderStateProperty"/>
        /// </summary>
        protected internal abstract void OnStateChanged(RenderStateProperty changedProperty);

        /// <summary>
        /// Called when one of the properties of a light in Lights changes.  Lights can also be added or
        /// removed on the fly.
        /// </summary>
        protected internal abstract void OnLightChanged(int index, Light light);
    }
}
