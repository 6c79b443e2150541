using System;
using Halfling.Audio;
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
	/// A control that allows for text to be entered via the keyboard.
	/// </summary>
	public class InputButton : Button
	{
		#region Events

		/// <summary>
		/// Raised when the value of the <see cref="CharFilter"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> CharFilterChanged;

		/// <summary>
		/// Raised when the value of the <see cref="MinLength"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MinLengthChanged;

		/// <summary>
		/// Raised when the value of the <see cref="MaxLength"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MaxLengthChanged;

		/// <summary>
		/// Raised when the value of the <see cref="Focused"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> FocusedChanged;

		/// <summary>
		/// Raised when the value of the <see cref="AutoFocus"/> property changes.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AutoFocusChanged;
		#endregion
		#region Properties

		/// <summary>
		/// When null, characters pass through unfiltered. They are still checked for control
		/// characters and for display support.
		/// </summary>
		private CharFilter p_filter = CharFilters.Default;

		/// <summary>
		/// The filter applied to all incoming characters.
		/// If <see langword="null"/>, "allowed" characters are limited only by
		/// what the <see cref="TextRenderer"/> can display.
		/// </summary>
		public CharFilter CharFilter
		{
			get { return p_filter; }
			set { SetCharFilter(value, PropertyChangedSource.API); }
		}
		
		private int p_minLength = 0;
		
		/// <summary>
		/// The min length allowed for the value of the <see cref="Text"/> property.
		/// The value of the <see cref="Text"/> property is valid when this is greater
		/// than or equal to this value.
		/// Only the public Text setter will respect this property; typed characters
		/// will always be allowed.
		/// </summary>
		[Serial, Optional]
		public int MinLength
		{
			get { return p_minLength; }
			set { SetMinLength(value, PropertyChangedSource.API); }
		}

		private int p_maxLength = Int32.MaxValue;
		
		/// <summary>
		/// The max length allowed for the value of the <see cref="Text"/> property.
		/// The value of the <see cref="Text"/> property is valid when this is less
		/// than or equal to this value.
		/// Only the public Text setter will respect this property; typed characters
		/// will always be allowed.
		/// </summary>
		[Serial, Optional]
		public int MaxLength
		{
			get { return p_maxLength; }
			set { SetMaxLength(value, PropertyChangedSource.API); }
		}

		private bool p_focused = false;

		/// <summary>
		/// Whether or not this control is focused.
		/// </summary>
		[Serial, Optional]
		public bool Focused
		{
			get { return p_focused; }
			set { setFocused(value, PropertyChangedSource.API); }
		}

		private bool p_autoFocus = true;

		/// <summary>
		/// Defaults to <see langword="true"/>.
		/// If this is <see langword="true"/>, the control will automatically
		/// toggle its <see cref="Focused"/> property based on certain conditions
		/// related to mouse behaviors.
		/// It will become focused while the left mouse button is down over it,
		/// and will become unfocused when the left button is pressed and the
		/// control is not below the cursor.
		/// </summary>
		[Serial, Optional]
		public bool AutoFocus
		{
			get { return p_autoFocus; }
			set { setAutoFocus(value, PropertyChangedSource.API); }
		}
		
		#endregion
		/// <summary>
		/// Data used to determine how this control behaves and appears.
		/// </summary>
		[AutoSerializable]
		[DeserializeOnce]
		public class InputButtonSettings
		{
			/// <summary>
			/// Default settings.
			/// </summary>
			public static InputButtonSettings Default
			{
				get
				{
					if(_default == null)
					{
						// One sprite is shared by all four caret states. The default instance is
						// created lazily and then shared by every control that uses the defaults.
						var spr = new Sprite(null, TextureMode.Point, new IntColor(0, 0, 0), Vector.Zero, Rect.Zero);
						_default = new InputButtonSettings
						{
							ButtonSettings = Button.ButtonSettings.DefaultInput,
							StateNoneCaretSprite = spr,
							StateOverCaretSprite = spr,
							StateDownCaretSprite = spr,
							StateDisabledCaretSprite = spr,
							CaretWidth = 3.0,
							CaretBlinkInterval = new Time(0.5)
						};
					}
					return _default;
				}
			}

			/// <summary>
			/// General button settings.
			/// </summary>
			[Serial]
			public Button.ButtonSettings ButtonSettings;
			
			/// <summary>
			/// Sprite used to draw the caret, when the state is normal.
			/// </summary>
			[Serial]
			public ISprite StateNoneCaretSprite;
			
			/// <summary>
			/// Sprite used to draw the caret, when the state is over.
			/// </summary>
			[Serial]
			public ISprite StateOverCaretSprite;
			
			/// <summary>
			/// Sprite used to draw the caret, when the state is down.
			/// </summary>
			[Serial]
			public ISprite StateDownCaretSprite;
			
			/// <summary>
			/// Sprite used to draw the caret, when the state is disabled.
			/// </summary>
			[Serial]
			public ISprite StateDisabledCaretSprite;
			
			/// <summary>
			/// The width of the caret, in virtual pixels.
			/// </summary>
			[Serial]
			public double CaretWidth;
			
			/// <summary>
			/// The interval with which the caret blinks (becomes visible, and then
			/// not visible).
			/// </summary>
			[Serial]
			public Time CaretBlinkInterval;

			private static InputButtonSettings _default;
		}

		/// <summary>
		/// The settings used when constructing this control.
		/// </summary>
		[Serial]
		public InputButtonSettings Settings { get; private set; }

		private Time? _blinkOffset = null;
		private int _caretPos = 0;

		/// <summary>
		/// Constructor using default <see cref="InputButtonSettings"/>.
		/// </summary>
		/// <param name="dis">
		/// The <see cref="Display"/> with which to draw this control.
		/// </param>
		public InputButton(Display dis)
			: this(dis, InputButtonSettings.Default)
		{ }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dis">
		/// The <see cref="Display"/> with which to draw this control.
		/// </param>
		/// <param name="settings">
		/// Data used to determine how this control behaves and appears.
		/// </param>
		public InputButton(Display dis, InputButtonSettings settings)
			: base(dis, settings.ButtonSettings)
		{
			Settings = settings;
			
			Clicked += OnClicked;
			TextChanged += OnTextChanged;
		}

		/// <summary>
		/// Updates the current state of this control, which in turn updates the
		/// state of all children controls.
		/// </summary>
		/// <param name="mouse">
		/// The <see cref="Mouse"/> device to use when updating this control.
		/// </param>
		/// <param name="kb">
		/// The <see cref="Keyboard"/> device to use when updating this control.
		/// </param>
		/// <param name="clock">
		/// The <see cref="Clock"/> from which to get current time data.
		/// </param>
		/// <param name="cm">
		/// The <see cref="CursorManager"/> to use when showing the mouse cursor.
		/// </param>
		/// <param name="squawker">
		/// Used to make sounds when this control needs to.
		/// </param>
		/// <param name="scale">
		/// The scale at which this control should be updated, probably should be
		/// based on the resolution independence of the view.
		/// </param>
		/// <param name="pos">
		/// The absolute position of this control.
		/// </param>
		/// <param name="innerPos">
		/// The absolute inner position of this control.
		/// </param>
		/// <param name="volume">
		/// The current volume with which to multiply sound.
		/// </param>
		/// <param name="inputState">
		/// The new current state of this control.
		/// </param>
		/// <param name="reacted">
		/// Returns <see langword="true"/> if mouse input should be considered
		/// to be "reacted" to by something.
		/// </param>
		protected override void UpdateState(Mouse mouse, Keyboard kb, Clock clock,
			CursorManager cm, Squawker squawker, Vector scale, IntRect pos,
			IntRect innerPos, double volume, out InputState inputState,
			out bool reacted)
		{
			// The base update runs first so that InputState holds this frame's state before the
			// unfocus check reads it.
			base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume,
				out inputState, out reacted);
			
			// Unfocusing comes before typing, so a press outside the control stops keys typed in
			// the same frame from reaching it.
			AutoUnfocus(mouse);
			MoveCaret(kb);
			HandleTypedInput(kb);
		}

		/// <summary>
		/// Automatically unfocuses this input button when the left mouse button
		/// is down and this control is not hovered.
		/// </summary>
		protected virtual void AutoUnfocus(Mouse mouse)
		{
			// While AutoFocus is on and the left button is down, the control keeps focus only
			// while its own state is Down. This covers the frame in which the click that focuses
			// it is made.
			if(AutoFocus && mouse.ButtonIsDown(MouseButton.Left)
				&& InputState != InputState.Down) {
				setFocused(false, PropertyChangedSource.User);
			}
		}

		/// <summary>
		/// Moves the position of the caret, when the user presses the left and
		/// right arrow keys.
		/// </summary>
		protected virtual void MoveCaret(Keyboard kb)
		{
			// Only one arrow key is handled per frame, and left wins when both are pressed. The
			// caret stays within 0..Text.Length.
			if(kb.KeyWasPressed(Key.LeftArrow) && _caretPos > 0) {
				--_caretPos;
				// Clearing the blink offset restarts the blink cycle, so the caret shows at once
				// after it moves.
				_blinkOffset = null;
			} else if(kb.KeyWasPressed(Key.RightArrow) && _caretPos < Text.Length) {
				++_caretPos;
				_blinkOffset = null;
			}
		}

		/// <summary>
		/// Handles the keyboard input typed by the user.
		/// </summary>
		protected virtual void HandleTypedInput(Keyboard kb)
		{
			// Typed characters are consumed only while focused and enabled. Otherwise they stay
			// queued on the keyboard.
			if(InputState != InputState.Disabled && Focused) {
				while(kb.TypedCharacterCount > 0) {
					char c = kb.DequeueTypedChar();
					// Backspace removes the character before the caret. It will not shrink Text
					// below MinLength, though typed text can still end up below it.
					if(c == (char)0x8) { //BS
						if(Text.Length > MinLength && _caretPos > 0) {
							string newStr = Text.Remove(_caretPos - 1, 1);
							SetText(newStr, PropertyChangedSource.User);
							--_caretPos;
						}
						_blinkOffset = null;
						continue;
					}
					// The filter may rewrite a character, or drop it by returning '\0'.
					c = CharFilter!=null ? CharFilter(c) : c;
					if(c == '\0') {
						continue;
					}
					// Control characters are checked after filtering, so a filter that maps to a
					// control character still has its result dropped.
					if(Char.IsControl(c)) {
						continue;
					}
					if(!IsCharSupported(c)) {
						continue;
					}
					// Once MaxLength is reached, further characters are dropped silently. The
					// caret blink still restarts.
					if(Text.Length < MaxLength) {
						string newStr = Text.Insert(_caretPos, c.ToString());
						SetText(newStr, PropertyChangedSource.User);
						++_caretPos;
					}
					_blinkOffset = null;
				}
			}
		}

		/// <summary>
		/// Draws this control with the specified <see cref="Display"/>.
		/// </summary>
		/// <param name="dis">
		/// The <see cref="Display"/> that will be used to draw this control.
		/// </param>
		/// <param name="clock">
		/// The <see cref="Clock"/> from which to get current time data.
		/// </param>
		/// <param name="scale">
		/// The scale with which this control should be drawn.
		/// </param>
		/// <param name="pos">
		/// The absolute position of this control.
		/// </param>
		/// <param name="innerPos">
		/// The absolute inner position of this control.
		/// </param>
		protected override void Draw(Display dis, Clock clock, Vector scale,
			IntRect pos, IntRect innerPos)
		{
			base.Draw(dis, clock, scale, pos, innerPos);
			if(Focused) {
				DrawCaret(dis, clock, scale);
			}
		}

		/// <summary>
		/// Draws the text of this control at the specified position and with the
		/// specified scale.
		/// </summary>
		protected override void DrawText(Display dis, TextRenderer tr,
			GuiTextSettings textAppearance, Vector scale, IntRect textPos)
		{
			// The pushed state is restored when the block ends, so the clip applies only to this
			// text draw.
			using(dis.PushState()) {
				// Shifted text would otherwise spill outside the control, so drawing is clipped to
				// the inner area.
				var cliprect = AbsoluteInnerPosition.Scaled(scale);
				GuiRenderer.Clip(dis, scale, cliprect, this);
				base.DrawText(dis, tr, textAppearance, scale, textPos);
			}
		}

		/// <summary>
		/// Draws the caret of this control.
		/// </summary>
		protected virtual void DrawCaret(Display dis, Clock clock, Vector scale)
		{
			// The first draw after a reset anchors the blink phase to the current time, so the
			// visible half starts immediately.
			if(_blinkOffset == null) {
				_blinkOffset = clock.Time;
			}
			// The caret is visible during the first half of each interval. With the default
			// interval of 0.5 it is shown for 0.25 and hidden for 0.25.
			if(Focused && ((clock.Time - _blinkOffset.Value)
				% Settings.CaretBlinkInterval)
				< Settings.CaretBlinkInterval / 2.0) {
				// The caret sits at the right edge of the character before it. At position 0 this
				// asks for index -1, the position before the first character.
				Rect caretpos = GetCharPos(_caretPos - 1);
				caretpos.X = caretpos.Right;
				// CaretWidth is given in virtual pixels, so it is scaled by the horizontal draw
				// scale.
				caretpos.Width = Settings.CaretWidth * scale.X;
				
				var sp = GetCurCaretSprite();
				
				dis.State.SetTo(sp);
				
				var quad = new Quad(caretpos, sp.Color, sp.Source, sp.Source2);
				dis.Draw(ref quad);
			}
		}

		/// <summary>
		/// Gets the caret sprite based on the current state.
		/// </summary>
		protected virtual ISprite GetCurCaretSprite()
		{
			switch(InputState) {
				case InputState.Normal:
					return Settings.StateNoneCaretSprite;
				case InputState.Over:
					return Settings.StateOverCaretSprite;
				case InputState.Down:
					return Settings.StateDownCaretSprite;
				case InputState.Disabled:
					return Settings.StateDisabledCaretSprite;
				default:
					// Any state outside the four handled ones is treated as an error rather than
					// drawing without a caret sprite.
					throw new NotSupportedException("Unknown input state '"
						+ InputState + "'.");
			}
		}

		/// <summary>
		/// Gets the position at which to render the text of this control based on
		/// the state.
		/// </summary>
		protected override IntRect GetCurTextPos(Vector scale, IntRect innerPos)
		{
			var pos = base.GetCurTextPos(scale, innerPos);
			int textWidth = (int)GetTextSize().X;
			// Text wider than the area is shifted left by the overflow, so its end and the caret
			// stay visible. Example: a width of 100 with text 130 wide gives Left -= 30. Text that
			// fits is not moved.
			pos.Left += Math.Min(0, pos.Width - textWidth); 
			return pos;
		}

		/// <summary>
		/// Invoked when this control is clicked by the mouse.
		/// </summary>
		protected virtual void OnClicked(object sender, EventArgs e)
		{
			if(AutoFocus) {
				setFocused(true, PropertyChangedSource.User);
				_blinkOffset = null;
			}
		}

		/// <summary>
		/// Invoked when the text of this control changes.
		/// </summary>
		protected virtual void OnTextChanged(object sender,
			PropertyChangedEventArgs e)
		{
			// User edits move the caret themselves. Any other change, such as an API set, puts the
			// caret at the end of the new text.
			if(e.Source != PropertyChangedSource.User) {
				_caretPos = Text.Length;
			}
		}

		#region Event Raising

		private void InvokeCharFilterChanged(PropertyChangedSource source)
		{
			if(CharFilterChanged != null) {
				CharFilterChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeMinLengthChanged(PropertyChangedSource source)
		{
			if(MinLengthChanged != null) {
				MinLengthChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeMaxLengthChanged(PropertyChangedSource source)
		{
			if(MaxLengthChanged != null) {
				MaxLengthChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeFocusedChanged(PropertyChangedSource source)
		{
			if(FocusedChanged != null) {
				FocusedChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeAutoFocusChanged(PropertyChangedSource source)
		{
			if(AutoFocusChanged != null) {
				AutoFocusChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		#endregion
		
		#region Property Setting

		/// <summary>
		/// Sets the value of the <see cref="CharFilter"/> property.
		/// </summary>
		protected void SetCharFilter(CharFilter value, PropertyChangedSource source)
		{
			var oldValue = p_filter;
			p_filter = value;
			if(oldValue != p_filter) {
				InvokeCharFilterChanged(source);
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="MinLength"/> property.
		/// </summary>
		protected void SetMinLength(int value, PropertyChangedSource source)
		{
			int oldValue = p_minLength;
			p_minLength = value;
			if(oldValue != p_minLength) {
				InvokeMinLengthChanged(source);
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="MaxLength"/> property.
		/// </summary>
		protected void SetMaxLength(int value, PropertyChangedSource source)
		{
			int oldValue = p_maxLength;
			p_maxLength = value;
			if(oldValue != p_maxLength) {
				InvokeMaxLengthChanged(source);
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="Focused"/> property.
		/// </summary>
		protected void setFocused(bool value, PropertyChangedSource source)
		{
			// Gaining focus restarts the blink cycle.
			if(!p_focused & value) {
				_blinkOffset = null;
			}
			bool oldValue = p_focused;
			p_focused = value;
			if(oldValue != p_focused) {
				// Each focus change puts the caret at the end of the text.
				_caretPos = Text.Length;
				InvokeFocusedChanged(source);
			}
		}

		/// <summary>
		/// Sets the value of the <see cref="AutoFocus"/> property.
		/// </summary>
		protected void setAutoFocus(bool value, PropertyChangedSource source)
		{
			bool oldValue = p_autoFocus;
			p_autoFocus = value;
			if(oldValue != p_autoFocus) {
				InvokeAutoFocusChanged(source);
			}
		}
		#endregion
	}
}
