using System;
using System.Drawing;
using Halfling.Cursors;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Gui
{
	/// <summary>
	/// A control with just a label.
	/// </summary>
	public class Label : Control, IToolTip, IAutoSizeable
	{
		#region Events
		/// <summary>
		/// Raised when the value of the <see cref="Text"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> TextChanged;

		/// <summary>
		/// Raised when the value of the <see cref="AutoSize"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AutoSizeChanged;

		/// <summary>
		/// Raised when the value of the <see cref="MinSize"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;

		/// <summary>
		/// Raised when the value of the <see cref="MaxSize"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;

		/// <summary>
		/// Raised when the value of the <see cref="Bounds"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> BoundsChanged;

		#endregion
		#region Properties
		/// <summary>
		/// The text rendered in this label.
		/// May not be <see langword="null"/>.
		/// </summary>
		[Serial, Optional]
		public string Text
		{
			// The text lives in the renderer, so the renderer is what it is measured and drawn
			// from.
			get { return _tr.Text; }
			set { SetText(value, PropertyChangedSource.API); }
		}

		private readonly TextRenderer _tr;

		/// <summary>
		/// Used to render the <see cref="Text"/> in this label.
		/// </summary>
		[Serial, Optional]
		public TextRenderer TextRenderer
		{
			get { return _tr; }
		}

		private bool p_autoSize;
		
		/// <summary>
		/// Defaults to <see langword="false"/>.
		/// Used to set whether or not this label should automatically resize
		/// itself based on the text being displayed.
		/// Limited by the <see cref="AxisAlignedControl.Position"/> and
		/// <see cref="AutoSizeable.MinSize"/> and <see cref="AutoSizeable.MaxSize"/>
		/// fields as well as the size of the text. Use care when setting these
		/// fields.
		/// </summary>
		[Serial, Optional]
		public bool AutoSize
		{
			get { return p_autoSize; }
			set {
				SetAutoSize(value, PropertyChangedSource.API);
			}
		}

		private Size p_minSize = Size.Empty;

		/// <summary>
		/// The minimum size of this control if <see cref="AutoSize"/> is
		/// <see langword="true"/>.
		/// </summary>
		[Serial, Optional]
		public Size MinSize
		{
			get { return p_minSize; }
			set {
				SetMinSize(value, PropertyChangedSource.API);
			}
		}

		Size IAutoSizeable.MinSize
		{
			get { return p_minSize; }
			set {
				// Sets made through the interface are reported with an Auto source, while the
				// public property reports API. Handlers can use this to tell layout changes from
				// caller changes.
				SetMinSize(value, PropertyChangedSource.Auto);
			}
		}

		private Size p_maxSize = new Size(Int32.MaxValue, Int32.MaxValue);

		/// <summary>
		/// The maximum size of this control if <see cref="AutoSize"/> is
		/// <see langword="true"/>.
		/// </summary>
		[Serial, Optional]
		public Size MaxSize
		{
			get { return p_maxSize; }
			set {
				SetMaxSize(value, PropertyChangedSource.API);
			}
		}

		Size IAutoSizeable.MaxSize
		{
			get { return p_maxSize; }
			set {
				SetMaxSize(value, PropertyChangedSource.Auto);
			}
		}

		private IntRect p_bounds = IntRect.Zero;

		/// <summary>
		/// The bounds within which this control must remain if
		/// <see cref="AutoSize"/> is <see langword="true"/>.
		/// </summary>
		[Serial, Optional]
		public IntRect Bounds
		{
			get { return p_bounds; }
			set {
				SetBounds(value, PropertyChangedSource.API);
			}
		}

		IntRect IAutoSizeable.Bounds
		{
			get { return p_bounds; }
			set {
				SetBounds(value, PropertyChangedSource.Auto);
			}
		}
		#endregion
		/// <summary>
		/// Stores data used to determine how this control behaves and appears.
		/// </summary>
		[AutoSerializable]
		[DeserializeOnce]
		public class LabelSettings
		{
			/// <summary>
			/// The default settings.
			/// </summary>
			public static LabelSettings Default
			{
				get
				{
					if(_default == null) {
						_default = new LabelSettings
						{
							ControlSettings = ControlSettings.Default,
							DefaultTextAppearance = GuiTextSettings.Default,
						};
					}
					return _default;
				}
			}

			/// <summary>
			/// Settings for this control in a listed container.
			/// </summary>
			public static LabelSettings DefaultListed
			{
				get
				{
					if(_defaultListed == null) {
						_defaultListed = new LabelSettings
						{
							ControlSettings = ControlSettings.Default,
							DefaultTextAppearance = GuiTextSettings.DefaultListed,
						};
					}
					return _defaultListed;
				}
			}

			/// <summary>
			/// Settings for the control's presence in a GUI.
			/// </summary>
			[Serial]
			public ControlSettings ControlSettings;

			/// <summary>
			/// The default settings for the text appearance.
			/// </summary>
			[Serial]
			public GuiTextSettings DefaultTextAppearance;

			private static LabelSettings _default;
			private static LabelSettings _defaultListed;
		}

		/// <summary>
		/// The settings this <see cref="Label"/> was constructed with.
		/// </summary>
		[Serial(Read=false)]
		public LabelSettings Settings { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Label"/> class with the
		/// default <see cref="LabelSettings"/>.
		/// </summary>
		/// <param name="dis">
		/// The <see cref="Display"/> which will be used to draw this control.
		/// </param>
		public Label(Display dis)
			: this(dis, LabelSettings.Default)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="Label"/> class.
		/// </summary>
		/// <param name="dis">
		/// The <see cref="Display"/> which will be used to draw this control.
		/// </param>
		/// <param name="settings">
		/// The <see cref="LabelSettings"/> with which this control will be
		/// "constructed".
		/// </param>
		public Label(Display dis, LabelSettings settings)
			: base(ThrowIfNull(settings, "settings").ControlSettings)
		{
			// The settings null check runs in the base initializer call, before this body, because
			// the base constructor reads settings.ControlSettings.
			if(dis==null) { throw new ArgumentNullException("dis"); }
			Settings = settings;
			_tr = new TextRenderer(dis, settings.DefaultTextAppearance.Font) {
				Color = settings.DefaultTextAppearance.Color,
				BackgroundColor = settings.DefaultTextAppearance.BackColor,
				XScale = settings.DefaultTextAppearance.XScale,
				YScale = settings.DefaultTextAppearance.YScale,
				HAlignment = settings.DefaultTextAppearance.HAlignment,
				VAlignment = settings.DefaultTextAppearance.VAlignment,
				Wrap = settings.DefaultTextAppearance.Wrap,
				Italics = settings.DefaultTextAppearance.Italics,
				Underlined = settings.DefaultTextAppearance.Underlined,
				AutoScale = settings.DefaultTextAppearance.AutoScale,
				XYRatio = settings.DefaultTextAppearance.XYRatio,
				Clip = true,
			};
			Static = true;
			DrawFlags = DrawFlags.None;
		}

		/// <summary>
		/// Forces this label to resize itself if <see cref="AutoSize"/> is
		/// <see langword="true"/>.
		/// </summary>
		public void DoAutoSize()
		{
			var pos = Position;
			DoAutoSize(ref pos);
			// This applies the new size even when AutoSize is false. AutoPosition only does so
			// when AutoSize is on.
			SetPosition(pos, PropertyChangedSource.API);
		}

		void IToolTip.SetTipTarget(IToolTipTarget target)
		{
			if(target != null) {
				SetText(target.ToolTipText, PropertyChangedSource.Auto);
			} else {
				// With no target the text is cleared rather than set to null, since Text may not
				// be null.
				SetText("", PropertyChangedSource.Auto);
			}
		}

		/// <summary>
		/// Draws the <see cref="Text"/> of this label.
		/// </summary>
		protected override void Draw(Display dis, Clock clock, Vector scale,
			IntRect pos, IntRect innerPos)
		{
			base.Draw(dis, clock, scale, pos, innerPos);
			DrawText(dis, scale, pos, innerPos);
		}

		/// <summary>
		/// Draws the text of this control at the specified position with the
		/// specified scale.
		/// </summary>
		protected virtual void DrawText(Display dis, Vector scale, IntRect pos,
			IntRect innerPos)
		{
			GuiRenderer.DrawText(dis, _tr, Settings.DefaultTextAppearance, scale,
				innerPos, this);
		}

		/// <summary>
		/// Automatically sizes this label to fit it's data, if
		/// <see cref="AutoSize"/> is true.
		/// </summary>
		protected override void AutoPosition(ref IntRect pos)
		{
			if(AutoSize) {
				DoAutoSize(ref pos);
			}
		}

		/// <summary>
		/// Performs automatic sizing, regardless of the value of
		/// <see cref="AutoSize"/>.
		/// </summary>
		protected virtual void DoAutoSize(ref IntRect pos)
		{
			// The renderer is laid out at scale 1 inside the current rectangle, so the measured
			// bounds are in unscaled units.
			_tr.Position = GetInnerRect(pos, new Vector(1, 1));
			var labelPos = IntRect.FromEdges(
				(int)_tr.BoundingRect.Left - GetBorderSizeLeft(1),
				(int)_tr.BoundingRect.Top - GetBorderSizeTop(1),
				(int)_tr.BoundingRect.Right + GetBorderSizeRight(1) + 2, //Give an extra buffer space just incase the text-renderer isn't perfect at positioning lower characters.
				(int)_tr.BoundingRect.Bottom + GetBorderSizeBottom(1) + 2 //Give an extra buffer space just incase the text-renderer isn't perfect at positioning lower characters.
			);
			// Only the size is taken from the measured text. The origin of pos stays unchanged.
			pos.Size = labelPos.Size;

			//Limit the size to fit within the constraints of the MinSize and MaxSize properties
			if(MinSize != Size.Empty) {
				if(pos.Width < MinSize.Width) {
					pos.Width = MinSize.Width;
				}
				if(pos.Height < MinSize.Height) {
					pos.Height = MinSize.Height;
				}
			}
			if(MaxSize != Size.Empty) {
				if(pos.Width > MaxSize.Width) {
					pos.Width = MaxSize.Width;
				}
				if(pos.Height > MaxSize.Height) {
					pos.Height = MaxSize.Height;
				}
			}
			// Bounds only clips the right and bottom edges. A zero rectangle means unbounded, and
			// the left and top are never moved.
			if(Bounds != IntRect.Zero) {
				if(pos.Right > Bounds.Right) {
					pos.Right = Bounds.Right;
				}
				if(pos.Bottom > Bounds.Bottom) {
					pos.Bottom = Bounds.Bottom;
				}
			}
		}

		#region Event Raising
		private void InvokeTextChanged(PropertyChangedSource source)
		{
			if(TextChanged != null) {
				TextChanged(this, new PropertyChangedEventArgs(source));
			}
		}
		private void InvokeAutoSizeChanged(PropertyChangedSource source)
		{
			if(AutoSizeChanged != null) {
				AutoSizeChanged(this, new PropertyChangedEventArgs(source));
			}
		}
		private void InvokeMinSizeChanged(PropertyChangedSource source)
		{
			if(MinSizeChanged != null) {
				MinSizeChanged(this, new PropertyChangedEventArgs(source));
			}
		}
		private void InvokeMaxSizeChanged(PropertyChangedSource source)
		{
			if(MaxSizeChanged != null) {
				MaxSizeChanged(this, new PropertyChangedEventArgs(source));
			}
		}
		private void InvokeBoundsChanged(PropertyChangedSource source)
		{
			if(BoundsChanged != null) {
				BoundsChanged(this, new PropertyChangedEventArgs(source));
			}
		}
		#endregion
		#region Property Setting

		/// <summary>
		/// Sets the value of the <see cref="Text"/> property.
		/// </summary>
		protected void SetText(string value, PropertyChangedSource source)
		{
			var oldValue = _tr.Text;
			_tr.Text = value;
			// Change events and relayout happen only when the text really differs, so setting the
			// same text again does nothing.
			if(oldValue != _tr.Text) {
				InvokeTextChanged(source);
				// A text change needs relayout only when AutoSize is on. Changes to the size
				// limits always request it.
				if(AutoSize) {
					SetNeedAutoPosition();
				}
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="AutoSize"/> property.
		/// </summary>
		/// <param name="value">
		/// The new value.
		/// </param>
		protected void SetAutoSize(bool value, PropertyChangedSource source)
		{
			bool oldValue = p_autoSize;
			p_autoSize = value;
			if(oldValue != p_autoSize) {
				InvokeAutoSizeChanged(source);
				SetNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="MinSize"/> property.
		/// </summary>
		protected void SetMinSize(Size value, PropertyChangedSource source)
		{
			Size oldValue = p_minSize;
			p_minSize = value;
			if(oldValue != p_minSize) {
				InvokeMinSizeChanged(source);
				SetNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="MaxSize"/> property.
		/// </summary>
		protected void SetMaxSize(Size value, PropertyChangedSource source)
		{
			Size oldValue = p_maxSize;
			p_maxSize = value;
			if(oldValue != p_maxSize) {
				InvokeMaxSizeChanged(source);
				SetNeedAutoPosition();
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="Bounds"/> property.
		/// </summary>
		protected void SetBounds(IntRect value, PropertyChangedSource source)
		{
			IntRect oldValue = p_bounds;
			p_bounds = value;
			if(oldValue != p_bounds) {
				InvokeBoundsChanged(source);
				SetNeedAutoPosition();
			}
		}
		#endregion
	}
}
