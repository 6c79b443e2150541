namespace Halfling.Scene.Dim2 {

	using Halfling.Graphics;
	using Halfling.Geometry.Dim2;
	using Halfling.Timing;

	/// <summary>
	/// AnimatedSpriteC are Components that provide animated sprites.
	/// </summary>
	/// If this component needs to draw things, the following values must be set:
	/// - Color
	/// - Size
	/// - Textures
	/// - Interval
	/// - StartTime
	public class AnimatedSpriteC : RenderableComponent {

		/// <summary>
		/// Whether or not the animation is playing
		/// </summary>
		private bool _playing;
		/// <summary>
		/// The quad that will be drawed
		/// </summary>
		private Quad _quad;
		/// <summary>
		/// The points of the sprite.
		/// </summary>
		private Vector _p1, _p2, _p3, _p4;
		/// <summary>
		/// The textures.
		/// </summary>
		private Texture[] _textures;
		/// <summary>
		/// The second textures.
		/// </summary>
		private Texture[] _textures2;
		/// <summary>
		/// The source rectangles of the textures.
		/// </summary>
		private Rect[] _sources;
		/// <summary>
		/// The second source rectangles of the textures.
		/// </summary>
		private Rect[] _sources2;
		/// <summary>
		/// The render state properties
		/// </summary>
		private readonly RenderStateProperties _props = new RenderStateProperties();
		/// <summary>
		/// The interval time.
		/// </summary>
		private Time _interval;
		/// <summary>
		/// The start time.
		/// </summary>
		private Time _startTime;

		/// <summary>
		/// Gets or sets the current frame.
		/// </summary>
		/// <value>The frame.</value>
		public int Frame { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [remove when done].
		/// </summary>
		/// <value>
		/// <c>true</c> if [remove when done]; otherwise, <c>false</c>.
		/// </value>
		public bool RemoveWhenDone { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AnimatedSpriteC"/> class.
		/// </summary>
		/// <param name="removeWhenDone">If set to <c>true</c> [remove when done].</param>
		public AnimatedSpriteC(bool removeWhenDone = false) {
			RemoveWhenDone = removeWhenDone;
			// Each handler is registered for the property it reads, so the cached fields only
			// change when that property goes out of date. The points wait until before the scene
			// draw, because they depend on the world Matrix as well as SizeP.
			AddPropertyOutdatedPreDrawHandler(typeof(PlayingP), OnPlayingChanged, true);
			AddPropertiesOutdatedPreSceneDrawHandler(new[]{typeof(Matrix), typeof(SizeP)}, OnPointsChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(ColorP), OnColorChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(DepthP), OnDepthChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(NormalP), OnNormalChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(TexturesP), OnTexturesChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(Textures2P), OnTextures2Changed, true);
			AddPropertyOutdatedPreDrawHandler(typeof(SourcesP), OnSourcesChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(Sources2P), OnSources2Changed, true);
			AddPropertyOutdatedPreDrawHandler(typeof(TextureFunctionP), OnTextureFunctionChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(TextureAlphaFunctionP), OnTextureAlphaFunctionChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(ColorFunctionP), OnColorFunctionChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(ColorAlphaFunctionP), OnColorAlphaFunctionChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(BlendFactorP), OnBlendFactorChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(TextureModeP), OnTextureModeChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(IntervalP), OnIntervalChanged, true);
			AddPropertyOutdatedPreDrawHandler(typeof(StartTimeP), OnStartTimeChanged, true);
		}

		/// <summary>
		/// Copies all the RenderStateProperties to the node's properties.
		/// </summary>
		public void SetNodePropertiesToRSP(IRenderStateProperties props, int priority = 0) {
			if(Node == null) {
				throw new System.InvalidOperationException("The component is not attached to a node.");
			}
			SetNodePropertiesToRSP(Node, props, priority);
		}

		/// <summary>
		/// Copies all the Sprite's properties to the node's properties.
		/// </summary>
		public void SetNodePropertiesToSprite(ISprite sprite, int priority = 0) {
			if(Node == null) {
				throw new System.InvalidOperationException("The component is not attached to a node.");
			}
			SetNodePropertiesToSprite(Node, sprite, priority);
		}
		
		/// <summary>
		/// Sets the node's properties to an Animated Sprite.
		/// </summary>
		/// <param name="animatedSprite">The animated sprite.</param>
		public void SetNodePropertiesToAnimatedSprite(AnimatedSprite animatedSprite, int priority = 0) {
			if(Node == null) {
				throw new System.InvalidOperationException("The component is not attached to a node.");
			}
			SetNodePropertiesToAnimatedSprite(Node, animatedSprite, priority);
		}

		/// <summary>
		/// Copies all the RenderStateProperties to the node's properties.
		/// </summary>
		public static void SetNodePropertiesToRSP(Node node, IRenderStateProperties props, int priority = 0) {
			if(node == null) {
				throw new System.ArgumentNullException("node");
			}
			if(props != null) {
				node.Properties.Set((TextureFunctionP)props.TextureFunction, priority);
				node.Properties.Set((TextureAlphaFunctionP)props.TextureAlphaFunction, priority);
				node.Properties.Set((ColorFunctionP)props.ColorFunction, priority);
				node.Properties.Set((ColorAlphaFunctionP)props.ColorAlphaFunction, priority);
				node.Properties.Set((BlendFactorP)props.BlendFactor, priority);
				node.Properties.Set((TextureModeP)props.TextureMode, priority);
			} else {
				// These are the defaults used when no render state is given: texture-only
				// sampling, multiply coloring, a default blend factor and point filtering.
				node.Properties.Set((TextureFunctionP)TextureFunction.Texture, priority);
				node.Properties.Set((TextureAlphaFunctionP)TextureFunction.Texture, priority);
				node.Properties.Set((ColorFunctionP)ColorFunction.Multiply, priority);
				node.Properties.Set((ColorAlphaFunctionP)ColorFunction.Multiply, priority);
				node.Properties.Set((BlendFactorP)default(IntColor), priority);
				node.Properties.Set((TextureModeP)TextureMode.Point, priority);
			}
		}

		/// <summary>
		/// Copies all the Sprite's properties to the node's properties.
		/// </summary>
		public static void SetNodePropertiesToSprite(Node node, ISprite sprite, int priority = 0) {
			if(node == null) {
				throw new System.ArgumentNullException("node");
			}
			SetNodePropertiesToRSP(node, sprite, priority);
			if(sprite != null) {
				node.Properties.Set((ColorP)sprite.Color, priority);
				node.Properties.Set((SizeP)sprite.Size, priority);
			} else {
				// The defaults are opaque white and a unit size, so an untextured sprite still
				// shows as a 1 by 1 white quad.
				node.Properties.Set((ColorP)new IntColor(255, 255, 255), priority);
				node.Properties.Set((SizeP)new Vector(1, 1), priority);
			}
		}

		/// <summary>
		/// Sets the node's properties to an Animated Sprite.
		/// </summary>
		/// <param name="animatedSprite">The animated sprite.</param>
		public static void SetNodePropertiesToAnimatedSprite(Node node, AnimatedSprite animatedSprite, int priority = 0) {
			if(node == null) {
				throw new System.ArgumentNullException("node");
			}
			if(animatedSprite != null) {
				// The interval is always set at priority 0, whatever priority is passed in, unlike
				// every other property set here.
				node.Properties.Set((IntervalP)animatedSprite.Interval, 0);
			} else {
				node.Properties.Set((IntervalP)new Time(1), 0);
			}
			// Only the first frame supplies color, size and render state. The later frames
			// contribute nothing but their textures and source rectangles.
			if(animatedSprite != null && animatedSprite.Frames != null && animatedSprite.Frames.Length > 0) {
				SetNodePropertiesToSprite(node, animatedSprite.Frames[0], priority);
				// The four arrays are always filled to the same length, so a per-frame lookup
				// lands on the same index in each.
				Texture[] tex = new Texture[animatedSprite.Frames.Length];
				Texture[] tex2 = new Texture[animatedSprite.Frames.Length];
				Rect[] src = new Rect[animatedSprite.Frames.Length];
				Rect[] src2 = new Rect[animatedSprite.Frames.Length];
				for(int i = 0; i < animatedSprite.Frames.Length; ++i) {
					tex[i] = animatedSprite.Frames[i].Texture;
					tex2[i] = animatedSprite.Frames[i].Texture2;
					src[i] = animatedSprite.Frames[i].Source;
					src2[i] = animatedSprite.Frames[i].Source2;
				}
				node.Properties.Set((TexturesP)tex, priority);
				node.Properties.Set((Textures2P)tex2, priority);
				node.Properties.Set((SourcesP)src, priority);
				node.Properties.Set((Sources2P)src2, priority);
			} else {
				// A null or frameless animation resets the node to the plain sprite defaults and
				// clears every per-frame array.
				SetNodePropertiesToSprite(node, null, priority);
				node.Properties.Set((TexturesP)null, priority);
				node.Properties.Set((Textures2P)null, priority);
				node.Properties.Set((SourcesP)null, priority);
				node.Properties.Set((Sources2P)null, priority);
			}
		}

		/// <summary>
		/// Gets the amount of frames in the animation.
		/// </summary>
		/// <returns></returns>
		private int GetFrameCount() {
			// Both texture arrays must be non-null here, since GetFrameCount dereferences them
			// without the null checks that GetTexture and GetTexture2 make. The longer array sets
			// the cycle, so 3 textures and 5 second textures give 5 frames.
			return System.Math.Max(_textures.Length, _textures2.Length);
		}

		/// <summary>
		/// Gets the frame based on time and sets the current frame.
		/// </summary>
		/// <returns></returns>
		private int GetFrame(Time time) {
			// If the interval is zero, the only way time / 0 will be calculated is if time is 0, which equals NaN.
			// So just return 0.
			if(_interval == Time.Zero) {
				return 0;
			}
			// Elapsed time is divided into whole intervals and wrapped by the frame count. With a
			// start of 2, an interval of 0.5 and 4 frames, a time of 4.6 gives (int)5.2 = 5, and 5
			// % 4 = 1. A time before the start gives a negative quotient, and so a negative frame
			// index, which is wrapped back into range. A frame count of zero makes the modulo throw.
			int frameCount = GetFrameCount();
			int frame = (int)((time - _startTime) / _interval) % frameCount;
			return frame < 0 ? frame + frameCount : frame;
		}

		/// <summary>
		/// Gets the texture with the most priority based on Frame.
		/// </summary>
		/// <returns></returns>
		private Texture GetTexture(int frame) {
			if(_textures != null && _textures.Length > frame) {
				return _textures[frame];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Gets the texture2 with the most priority based on Frame.
		/// </summary>
		/// <returns></returns>
		private Texture GetTexture2(int frame) {
			if(_textures2 != null && _textures2.Length > frame) {
				return _textures2[frame];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Gets the source rect with the most priority based on Frame.
		/// </summary>
		/// <returns></returns>
		private Rect GetSource(int frame, Texture texture) {
			if(_sources != null && _sources.Length > frame) {
				return _sources[frame];
			} else {
				if(texture != null) {
					return texture.SourceRect;
				} else {
					return Rect.Zero;
				}
			}
		}

		/// <summary>
		/// Gets the source rect with the most priority based on Frame.
		/// </summary>
		/// <returns></returns>
		private Rect GetSource2(int frame, Texture texture2) {
			if(_sources2 != null && _sources2.Length > frame) {
				return _sources2[frame];
			} else {
				if(texture2 != null) {
					return texture2.SourceRect;
				} else {
					return Rect.Zero;
				}
			}
		}

		/// <summary>Draws this Component.</summary>
		protected override void Draw(Display dis, Clock clock, Viewport viewport, CameraC camera, SceneRoot root, Rect viewRect) {
			if(_playing) {
				if(RemoveWhenDone) {
					// The full run lasts one interval per frame, and the node is only removed once
					// that span has been strictly exceeded. Detaching it and returning skips the
					// draw for this frame.
					Time time = _interval * GetFrameCount();
					Time currentTime = clock.Time;
					if(currentTime - _startTime > time) {
						Node.Parent = null;
						return;
					}
				}
				// Frame is only recomputed while playing. When stopped, the last value (or one
				// assigned from outside) is drawn as it stands.
				Frame = GetFrame(clock.Time);
			}
			// A frame past the end of either array yields a null texture rather than an exception,
			// so the two arrays may differ in length.
			Texture texture = GetTexture(Frame);
			Texture texture2 = GetTexture2(Frame);
			// The source is resolved from the texture just looked up, because it falls back to
			// that texture's own SourceRect when no per-frame rectangle exists.
			Rect source = GetSource(Frame, texture);
			Rect source2 = GetSource2(Frame, texture2);
			_props.Texture = texture;
			_props.Texture2 = texture2;
			// The corner order V1 top-left, V2 top-right, V3 bottom-left, V4 bottom-right matches
			// the positions built in OnPointsChanged, so the texture is not mirrored.
			_quad.V1.Tex = (Vec2)source.TopLeft;
			_quad.V2.Tex = (Vec2)source.TopRight;
			_quad.V3.Tex = (Vec2)source.BottomLeft;
			_quad.V4.Tex = (Vec2)source.BottomRight;
			_quad.V1.Tex2 = (Vec2)source2.TopLeft;
			_quad.V2.Tex2 = (Vec2)source2.TopRight;
			_quad.V3.Tex2 = (Vec2)source2.BottomLeft;
			_quad.V4.Tex2 = (Vec2)source2.BottomRight;
			// The render state must be applied before the quad is drawn, because the textures and
			// functions in _props are what the draw uses.
			dis.State.SetTo(_props);
			dis.Draw(ref _quad);
		}

		/// <summary>
		/// Called when playing changed.
		/// </summary>
		private void OnPlayingChanged(object sender, System.EventArgs e) {
			_playing = (bool)Node.Properties.Get<PlayingP>(true);
		}

		/// <summary>
		/// Called when the points need to change.
		/// </summary>
		private void OnPointsChanged(object sender, System.EventArgs e) {
			// The size is a full width and height, and is halved so that the quad is centered on
			// the node's origin.
			Vector size = (Vector)Node.Properties.Get<SizeP>(true);
			double width = size.X / 2;
			double height = size.Y / 2;
			var transform = Node.WorldTransform;
			_p1 = transform.Transform(new Vector(-width, -height));
			_p2 = transform.Transform(new Vector(width, -height));
			_p3 = transform.Transform(new Vector(-width, height));
			_p4 = transform.Transform(new Vector(width, height));
			_quad.V1.Pos = (Vec3)_p1;
			_quad.V2.Pos = (Vec3)_p2;
			_quad.V3.Pos = (Vec3)_p3;
			_quad.V4.Pos = (Vec3)_p4;
			OnDepthChanged(sender, e);
			// Moving or resizing the quad changes the bounds returned by GetRenderBounds, so they
			// are marked for recomputation.
			SetNeedsReBound();
		}

		/// <summary>
		/// Called when color is changed.
		/// </summary>
		private void OnColorChanged(object sender, System.EventArgs e) {
			IntColor color = (IntColor)Node.Properties.Get<ColorP>(true);
			_quad.V1.Col = color;
			_quad.V2.Col = color;
			_quad.V3.Col = color;
			_quad.V4.Col = color;
		}

		/// <summary>
		/// Called when depth is changed.
		/// </summary>
		private void OnDepthChanged(object sender, System.EventArgs e) {
			// Only Z is written, which leaves the X and Y from OnPointsChanged in place. If that
			// handler runs later, it reapplies the depth after rewriting the positions.
			float depth = (float)Node.Properties.Get<DepthP>(true);
			_quad.V1.Pos.Z = depth;
			_quad.V2.Pos.Z = depth;
			_quad.V3.Pos.Z = depth;
			_quad.V4.Pos.Z = depth;
		}

		/// <summary>
		/// Called when normal is changed.
		/// </summary>
		private void OnNormalChanged(object sender, System.EventArgs e) {
			Vec3 normal = (Vec3)Node.Properties.Get<NormalP>(true);
			_quad.V1.Norm = normal;
			_quad.V2.Norm = normal;
			_quad.V3.Norm = normal;
			_quad.V4.Norm = normal;
		}

		/// <summary>
		/// Called when Textures is changed.
		/// </summary>
		private void OnTexturesChanged(object sender, System.EventArgs e) {
			_textures = (Texture[])Node.Properties.Get<TexturesP>(true);
		}

		/// <summary>
		/// Called when Sources is changed.
		/// </summary>
		private void OnSourcesChanged(object sender, System.EventArgs e) {
			_sources = (Rect[])Node.Properties.Get<SourcesP>(true);
		}

		/// <summary>
		/// Called when Textures2 is changed.
		/// </summary>
		private void OnTextures2Changed(object sender, System.EventArgs e) {
			_textures2 = (Texture[])Node.Properties.Get<Textures2P>(true);
		}

		/// <summary>
		/// Called when Sources2 is changed.
		/// </summary>
		private void OnSources2Changed(object sender, System.EventArgs e) {
			_sources2 = (Rect[])Node.Properties.Get<Sources2P>(true);
		}

		/// <summary>
		/// Called when texture function is changed.
		/// </summary>
		private void OnTextureFunctionChanged(object sender, System.EventArgs e) {
			_props.TextureFunction = (TextureFunction)Node.Properties.Get<TextureFunctionP>(true);
		}

		/// <summary>
		/// Called when texture alpha function is changed.
		/// </summary>
		private void OnTextureAlphaFunctionChanged(object sender, System.EventArgs e) {
			_props.TextureAlphaFunction = (TextureFunction)Node.Properties.Get<TextureAlphaFunctionP>(true);
		}

		/// <summary>
		/// Called when color function is changed.
		/// </summary>
		private void OnColorFunctionChanged(object sender, System.EventArgs e) {
			_props.ColorFunction = (ColorFunction)Node.Properties.Get<ColorFunctionP>(true);
		}

		/// <summary>
		/// Called when color alpha function is changed.
		/// </summary>
		private void OnColorAlphaFunctionChanged(object sender, System.EventArgs e) {
			_props.ColorAlphaFunction = (ColorFunction)Node.Properties.Get<ColorAlphaFunctionP>(true);
		}

		/// <summary>
		/// Called when blend color is changed.
		/// </summary>
		private void OnBlendFactorChanged(object sender, System.EventArgs e) {
			_props.BlendFactor = (IntColor)Node.Properties.Get<BlendFactorP>(true);
		}

		/// <summary>
		/// Called when texture mode is changed.
		/// </summary>
		private void OnTextureModeChanged(object sender, System.EventArgs e) {
			_props.TextureMode = (TextureMode)Node.Properties.Get<TextureModeP>(true);
		}

		/// <summary>
		/// Called when interval is changed.
		/// </summary>
		private void OnIntervalChanged(object sender, System.EventArgs e) {
			_interval = (Time)Node.Properties.Get<IntervalP>(true);
		}

		/// <summary>
		/// Called when start time is changed.
		/// </summary>
		private void OnStartTimeChanged(object sender, System.EventArgs e) {
			_startTime = (Time)Node.Properties.Get<StartTimeP>(true);
		}

		/// <summary>
		/// The bounds are taken from the transformed corners, so a rotated sprite gets an
		/// axis-aligned box that encloses all four corners.
		/// </summary>
		protected override Rect GetRenderBounds() {
			return Rect.BoundPoints(_p1, _p2, _p3, _p4);
		}

	}

}
