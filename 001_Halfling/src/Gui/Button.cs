/*
 * A clickable GUI button draws a text label whose look depends on its input state, and it reports
 * clicks from the mouse or from either of two keyboard hotkey combos. ButtonSettings supplies
 * per-state text appearance, hold-repeat timing, the double-click window, a hover cursor and
 * sounds. The constructor turns these into one TextRenderer per state and a Ticker. Each update,
 * UpdateState settles the input state by checking hotkeys first and falling back to the base
 * Control logic, then derives the click flags, plays sounds, sets the cursor and raises events.
 * The setters all store the value, compare it with the old one and raise a changed event tagged
 * with its source; layout-affecting ones also request auto positioning, which DoAutoSize answers
 * by fitting the rectangle to the text and clamping it.
 */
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
    /// Adds hotkeys, hold-to-repeat and double-click detection on top of the base mouse handling.
    /// IAutoSizeable is implemented through explicit members so layout code can change MinSize,
    /// MaxSize and Bounds with source Auto instead of API.
    /// </summary>
    public class Button : Control, IAutoSizeable
    {
        /// <summary>
        /// One settings object can back many buttons. Sounds, the cursor and the double-click
        /// interval are read from it each time they are used, so later edits to those fields reach
        /// existing buttons.
        /// </summary>
        [AutoSerializable]
        [DeserializeOnce]
        public class ButtonSettings
        {
            // Static.
            private static ButtonSettings _default = null;
            /// <summary>
            /// Lazily created caches for the two presets. Each getter hands back the same instance
            /// on every call, so editing a field of Default changes it for every button holding
            /// that instance.
            /// </summary>
            private static ButtonSettings _defaultInput = null;

            // Public.
            [Serial]
            public ControlSettings ControlSettings;
            /// <summary>
            /// Text looks for the Normal, Over, Down and Disabled input states, in that order.
            /// GetCurTextRenderer and GetCurTextAppearance map each state to one of them.
            /// </summary>
            [Serial]
            public GuiTextSettings StateNoneTextAppearance;
            [Serial]
            public GuiTextSettings StateOverTextAppearance;
            [Serial]
            public GuiTextSettings StateDownTextAppearance;
            [Serial]
            public GuiTextSettings StateDisabledTextAppearance;
            /// <summary>
            /// Passed in this order to the Ticker that produces repeated clicks while a Holdable
            /// button stays Down.
            /// </summary>
            [Serial]
            public Time HoldIntervalInit;
            [Serial]
            public Time HoldIntervalNorm;
            /// <summary>
            /// A click counts as a double click when it comes no later than this after the previous
            /// click; the comparison is inclusive.
            /// </summary>
            [Serial]
            public Time DoubleClickInterval;
            /// <summary>
            /// Optional. When it is null, hovering leaves the cursor as it is.
            /// </summary>
            [Serial]
            public Cursor MouseOverCursor;
            /// <summary>
            /// Optional sounds; null means silent. Each effect's own Volume is multiplied by the
            /// volume passed into UpdateState.
            /// </summary>
            [Serial]
            public IEffect ClickSound;
            [Serial]
            public IEffect MouseEnterSound;

            // Static.
            public static ButtonSettings Default
            {
                get
                {
                    // Built on first access only; later calls reuse the cached object.
                    if (_default == null)
                    {
                        // Only the disabled state gets a different text look. The other three
                        // share GuiTextSettings.Default, so a default button's label looks the
                        // same whether normal, hovered or pressed.
                        _default = new ButtonSettings()
                        {
                            ControlSettings = ControlSettings.Default,
                            StateNoneTextAppearance = GuiTextSettings.Default,
                            StateOverTextAppearance = GuiTextSettings.Default,
                            StateDownTextAppearance = GuiTextSettings.Default,
                            StateDisabledTextAppearance = GuiTextSettings.DefaultDisabled,
                            HoldIntervalInit = new Time(0.3),
                            HoldIntervalNorm = new Time(0.05),
                            DoubleClickInterval = new Time(0.5),
                            MouseOverCursor = null,
                            ClickSound = null,
                            MouseEnterSound = null
                        };
                    }
                    return _default;
                }
            }
            public static ButtonSettings DefaultInput
            {
                get
                {
                    if (_defaultInput == null)
                    {
                        // Differs from Default only in the control and text presets; timing values
                        // and the null extras are the same.
                        _defaultInput = new ButtonSettings()
                        {
                            ControlSettings = ControlSettings.DefaultInput,
                            StateNoneTextAppearance = GuiTextSettings.DefaultInput,
                            StateOverTextAppearance = GuiTextSettings.DefaultInput,
                            StateDownTextAppearance = GuiTextSettings.DefaultInput,
                            StateDisabledTextAppearance = GuiTextSettings.DefaultDisabled,
                            HoldIntervalInit = new Time(0.3),
                            HoldIntervalNorm = new Time(0.05),
                            DoubleClickInterval = new Time(0.5),
                            MouseOverCursor = null,
                            ClickSound = null,
                            MouseEnterSound = null
                        };
                    }
                    return _defaultInput;
                }
            }
        }
        
        // Fields.
        private readonly TextRenderer _trNone;
        private readonly TextRenderer _trOver;
        private readonly TextRenderer _trDown;
        private readonly TextRenderer _trDisabled;
        /// <summary>
        /// Clock time of the most recent click, which UpdateState compares against to detect double
        /// clicks. It starts at Time.MinValue before any click.
        /// </summary>
        private Time _clickTime = Time.MinValue;
        /// <summary>
        /// Ticked only while a Holdable button is Down, and reset in every update where it is not.
        /// </summary>
        private readonly Ticker _ticker;

        // Backing fields.
        private Key[] p_hotkeyCombo = null;
        private Key[] p_secondaryHotkeyCombo = null;
        private bool p_holdable = false;
        private bool p_autoSize = false;
        /// <summary>
        /// Size.Empty turns off the MinSize clamp in DoAutoSize, and IntRect.Zero does the same for
        /// the Bounds clamp. MaxSize starts at int.MaxValue in both dimensions, so it clamps
        /// nothing.
        /// </summary>
        private System.Drawing.Size p_minSize = System.Drawing.Size.Empty;
        private System.Drawing.Size p_maxSize = new System.Drawing.Size(int.MaxValue, int.MaxValue);
        private IntRect p_bounds = IntRect.Zero;

        // Events.
        public event EventHandler<EventArgs> Clicked;
        public event EventHandler<EventArgs> DoubleClicked;
        /// <summary>
        /// Each carries a PropertyChangedSource: API for the public setters, and Auto for the
        /// IAutoSizeable members.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> TextChanged;
        public event EventHandler<PropertyChangedEventArgs> HotkeyComboChanged;
        public event EventHandler<PropertyChangedEventArgs> SecondaryHotkeyComboChanged;
        public event EventHandler<PropertyChangedEventArgs> HoldableChanged;
        public event EventHandler<PropertyChangedEventArgs> AutoSizeChanged;
        public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;
        public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;
        public event EventHandler<PropertyChangedEventArgs> BoundsChanged;

        // Properties.
        [Serial]
        [Optional]
        public string Text
        {
            // All four renderers hold the same text, so reading one of them is enough.
            get { return _trNone.Text; }
            set { SetText(value, PropertyChangedSource.API); }
        }
        [Serial]
        [Optional]
        public Key[] HotkeyCombo
        {
            get { return p_hotkeyCombo; }
            set { SetHotkeyCombo(value, PropertyChangedSource.API); }
        }
        [Serial]
        [Optional]
        public Key Hotkey
        {
            // Write-only shortcut. Key.None clears the combo to null, and any other key becomes a
            // one-key combo. Every set creates a new array, so HotkeyComboChanged fires even when
            // the same key is set again.
            set
            {
                if (value == Key.None)
                {
                    HotkeyCombo = null;
                    return;
                }
                HotkeyCombo = new[] { value };
            }
        }
        [Serial]
        [Optional]
        public Key[] SecondaryHotkeyCombo
        {
            get { return p_secondaryHotkeyCombo; }
            set { SetSecondaryHotkeyCombo(value, PropertyChangedSource.API); }
        }
        [Serial]
        [Optional]
        public Key SecondaryHotkey
        {
            // Same mapping as Hotkey, applied to the secondary combo.
            set
            {
                if (value == Key.None)
                {
                    SecondaryHotkeyCombo = null;
                    return;
                }
                SecondaryHotkeyCombo = new[] { value };
            }
        }
        [Serial]
        [Optional]
        public bool Holdable
        {
            get { return p_holdable; }
            set { SetHoldable(value, PropertyChangedSource.API); }
        }
        [Serial]
        [Optional]
        public bool AutoSize
        {
            get { return p_autoSize; }
            set { SetAutoSize(value, PropertyChangedSource.API); }
        }
        [Serial]
        [Optional]
        public System.Drawing.Size MinSize
        {
            get { return p_minSize; }
            set { SetMinSize(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Explicit interface members tag their changes as Auto, so listeners can tell
        /// layout-driven changes from API calls. The public properties of the same name tag them as
        /// API.
        /// </summary>
        System.Drawing.Size IAutoSizeable.MinSize
        {
            get { return p_minSize; }
            set { SetMinSize(value, PropertyChangedSource.Auto); }
        }
        [Serial]
        [Optional]
        public System.Drawing.Size MaxSize
        {
            get { return p_maxSize; }
            set { SetMaxSize(value, PropertyChangedSource.API); }
        }
        System.Drawing.Size IAutoSizeable.MaxSize
        {
            get { return p_maxSize; }
            set { SetMaxSize(value, PropertyChangedSource.Auto); }
        }
        [Serial]
        [Optional]
        public IntRect Bounds
        {
            get { return p_bounds; }
            set { SetBounds(value, PropertyChangedSource.API); }
        }
        IntRect IAutoSizeable.Bounds
        {
            get { return p_bounds; }
            set { SetBounds(value, PropertyChangedSource.Auto); }
        }
        /// <summary>
        /// Cleared at the start of every UpdateState and set only there, so they stay true just for
        /// the update in which the click happened.
        /// </summary>
        public bool WasClicked
        {
            get;
            private set;
        }
        public bool WasDoubleClicked
        {
            get;
            private set;
        }
        [Serial(Read = false)]
        public ButtonSettings Settings
        {
            get;
            private set;
        }

        // Constructor.
        public Button(Display dis)
            : this(dis, ButtonSettings.Default)
        { }
        /// <summary>
        /// ThrowIfNull runs inside the base call, so a null settings fails before
        /// settings.ControlSettings is read.
        /// </summary>
        public Button(Display dis, ButtonSettings settings)
            : base(ThrowIfNull(settings, "settings").ControlSettings)
        {
            // Set values.
            Settings = settings;

            // Set render variables.
            _trNone = new TextRenderer(dis, settings.StateNoneTextAppearance.Font)
            {
                Color = settings.StateNoneTextAppearance.Color,
                BackgroundColor = settings.StateNoneTextAppearance.BackColor,
                XScale = settings.StateNoneTextAppearance.XScale,
                YScale = settings.StateNoneTextAppearance.YScale,
                HAlignment = settings.StateNoneTextAppearance.HAlignment,
                VAlignment = settings.StateNoneTextAppearance.VAlignment,
                Wrap = settings.StateNoneTextAppearance.Wrap,
                Italics = settings.StateNoneTextAppearance.Italics,
                Underlined = settings.StateNoneTextAppearance.Underlined,
                AutoScale = settings.StateNoneTextAppearance.AutoScale,
                XYRatio = settings.StateNoneTextAppearance.XYRatio,
                Clip = true
            };
            // Over, Down and Disabled renderers are built the same way from their own appearance.
            // Every renderer clips its text to its area.
            _trOver = new TextRenderer(dis, settings.StateOverTextAppearance.Font)
            {
                Color = settings.StateOverTextAppearance.Color,
                BackgroundColor = settings.StateOverTextAppearance.BackColor,
                XScale = settings.StateOverTextAppearance.XScale,
                YScale = settings.StateOverTextAppearance.YScale,
                HAlignment = settings.StateOverTextAppearance.HAlignment,
                VAlignment = settings.StateOverTextAppearance.VAlignment,
                Wrap = settings.StateOverTextAppearance.Wrap,
                Italics = settings.StateOverTextAppearance.Italics,
                Underlined = settings.StateOverTextAppearance.Underlined,
                AutoScale = settings.StateOverTextAppearance.AutoScale,
                XYRatio = settings.StateOverTextAppearance.XYRatio,
                Clip = true
            };
            _trDown = new TextRenderer(dis, settings.StateDownTextAppearance.Font)
            {
                Color = settings.StateDownTextAppearance.Color,
                BackgroundColor = settings.StateDownTextAppearance.BackColor,
                XScale = settings.StateDownTextAppearance.XScale,
                YScale = settings.StateDownTextAppearance.YScale,
                HAlignment = settings.StateDownTextAppearance.HAlignment,
                VAlignment = settings.StateDownTextAppearance.VAlignment,
                Wrap = settings.StateDownTextAppearance.Wrap,
                Italics = settings.StateDownTextAppearance.Italics,
                Underlined = settings.StateDownTextAppearance.Underlined,
                AutoScale = settings.StateDownTextAppearance.AutoScale,
                XYRatio = settings.StateDownTextAppearance.XYRatio,
                Clip = true
            };
            _trDisabled = new TextRenderer(dis, settings.StateDisabledTextAppearance.Font)
            {
                Color = settings.StateDisabledTextAppearance.Color,
                BackgroundColor = settings.StateDisabledTextAppearance.BackColor,
                XScale = settings.StateDisabledTextAppearance.XScale,
                YScale = settings.StateDisabledTextAppearance.YScale,
                HAlignment = settings.StateDisabledTextAppearance.HAlignment,
                VAlignment = settings.StateDisabledTextAppearance.VAlignment,
                Wrap = settings.StateDisabledTextAppearance.Wrap,
                Italics = settings.StateDisabledTextAppearance.Italics,
                Underlined = settings.StateDisabledTextAppearance.Underlined,
                AutoScale = settings.StateDisabledTextAppearance.AutoScale,
                XYRatio = settings.StateDisabledTextAppearance.XYRatio,
                Clip = true
            };
            // Built once from the settings, so hold timing is fixed for this button when it is
            // constructed.
            _ticker = new Ticker(settings.HoldIntervalInit, settings.HoldIntervalNorm);
        }

        // Methods.
        public void DoAutoSize()
        {
            // Fits the current Position to the text whatever the AutoSize flag is, then stores it
            // with source API.
            var pos = Position;
            DoAutoSize(ref pos);
            SetPosition(pos, PropertyChangedSource.API);
        }

        // State.
        protected override void UpdateState(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, double volume, out InputState inputState, out bool reacted)
        {
            // Get current state.
            var prevState = InputState;

            // Clicked stuff.
            
            WasClicked = false;
            // prevState holds the state from the last update; the hotkey edge checks below depend
            // on it.
            WasDoubleClicked = false;

            // Now run stuff.

            bool steam = HotkeyCombo != null && HotkeyCombo.Length > 0;
            bool scteam = SecondaryHotkeyCombo != null && SecondaryHotkeyCombo.Length > 0;
            // Hotkeys are considered only when the button is visible and enabled, was not Disabled
            // last update, is not reported Disabled by the parent, and has at least one non-empty
            // combo. Otherwise the base logic alone sets inputState and reacted.
            if (Visible && Enabled && prevState != InputState.Disabled && Parent.GetClientInputState(this) != InputState.Disabled && (steam || scteam))
            {
                // A holdable button stays Down for as long as either combo is held. A key release
                // is not a click here; clicks come from the ticker further down.
                if (Holdable)
                {
                    if (steam && kb.KeysAreDown(HotkeyCombo))
                    {
                        inputState = InputState.Down;
                        reacted = true;
                    }
                    else if (scteam && kb.KeysAreDown(SecondaryHotkeyCombo))
                    {
                        inputState = InputState.Down;
                        reacted = true;
                    }
                    else
                    {
                        // Neither combo is held, so the base mouse handling decides.
                        base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);
                    }
                }
                else
                {
                    // Down.
                    if (steam && ((kb.KeysAreDown(HotkeyCombo) && prevState == InputState.Down) || kb.KeysWerePressed(HotkeyCombo)))
                    {
                        // The primary combo keeps the button Down if it was already Down and is
                        // still held, or puts it Down on the update the keys are first pressed.
                        inputState = InputState.Down;
                        reacted = true;
                    }
                    // Clicked.
                    else if (steam && kb.KeysWereReleased(HotkeyCombo) && prevState == InputState.Down)
                    {
                        // Releasing the primary combo after being Down is a click. The base logic
                        // then chooses the new state.
                        WasClicked = true;
                        base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);
                    }
                    // Down.
                    else if (scteam && ((kb.KeysAreDown(SecondaryHotkeyCombo) && prevState == InputState.Down) || kb.KeysWerePressed(SecondaryHotkeyCombo)))
                    {
                        // The secondary combo is checked only when the primary produced no Down
                        // and no release. For example, if the primary is held while the secondary
                        // is released, the secondary release is not seen in that update.
                        inputState = InputState.Down;
                        reacted = true;
                    }
                    // Clicked.
                    else if (scteam && kb.KeysWereReleased(SecondaryHotkeyCombo) && prevState == InputState.Down)
                    {
                        // Same release-after-Down click as the primary combo.
                        WasClicked = true;
                        base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);
                    }
                    // Up
                    else
                    {
                        // No hotkey activity, so the base mouse handling decides.
                        base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);
                    }
                }
            }
            else
            {
                base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);
            }
            
            // Mouse+Holdable stuff.

            if (Holdable)
            {
                // While Down, by key or by mouse, each tick of the ticker reports a click, so
                // holding gives a stream of clicks. Any other state resets the ticker before the
                // next hold.
                if (inputState == InputState.Down)
                {
                    if (_ticker.Tick(clock.Time)) { WasClicked = true; }
                }
                else { _ticker.Reset(); }
            }

            // Mouse (always held) clicked stuff.

            else if (inputState == InputState.Over && prevState == InputState.Down)
            {
                // For non-holdable buttons, a mouse click is a move from Down to Over. A hotkey
                // release that lands in Over has already set this flag, so it still yields a
                // single click.
                WasClicked = true;
            }

            // Clicked?

            if (WasClicked)
            {
                // The sound plays, then Clicked is raised, then DoubleClicked if the interval
                // check passes.
                PlayClickSound(squawker, volume);
                InvokeClicked();
                // With the default interval of 0.5, clicks at 10.0 and 10.4 form a double click
                // because 10.4 <= 10.5. A third click at 10.8 also qualifies, since _clickTime
                // moves on every click, so hold repeats that come faster than the interval raise
                // DoubleClicked too.
                if (clock.Time <= _clickTime + Settings.DoubleClickInterval)
                {
                    WasDoubleClicked = true;
                    InvokeDoubleClicked();
                }
                _clickTime = clock.Time;
            }

            // Other stuff.

            if (inputState == InputState.Over) { if (prevState == InputState.Normal || prevState == InputState.Disabled) { PlayMouseEnterSound(squawker, volume); } }
            // The enter sound just before plays only when Over is reached from Normal or Disabled,
            // not on returning from Down. The cursor changes only when the mouse is inside pos and
            // the state is Over or Down, so a key-driven Down with the mouse elsewhere leaves the
            // cursor alone.
            if (pos.Contains(mouse.Location)) { if (inputState == InputState.Over || inputState == InputState.Down) { SetCursorToMouseOverCursor(cm); } }
            // Each state may use a different text look and size, so any state change re-fits an
            // auto-sized button.
            if (AutoSize && prevState != inputState) { SetNeedAutoPosition(); }
        }
        protected virtual void SetCursorToMouseOverCursor(CursorManager cm)
        {
            // Overridable hook. It does nothing without a CursorManager or a configured cursor.
            if (cm != null && Settings.MouseOverCursor != null) { cm.Cursor = Settings.MouseOverCursor; }
        }
        protected virtual void PlayClickSound(Squawker squawker, double volume)
        {
            // Plays once per click, including each hold repeat. The effect's volume is scaled by
            // the caller's volume; for example 0.8 * 0.5 gives 0.4.
            if (squawker != null && Settings.ClickSound != null) { squawker.Play(Settings.ClickSound.Sound, Settings.ClickSound.Volume * volume, Settings.ClickSound.Speed, false); }
        }
        protected virtual void PlayMouseEnterSound(Squawker squawker, double volume)
        {
            // Same pattern as the click sound, for entering the Over state.
            if (squawker != null && Settings.MouseEnterSound != null) { squawker.Play(Settings.MouseEnterSound.Sound, Settings.MouseEnterSound.Volume * volume, Settings.MouseEnterSound.Speed, false); }
        }

        // Drawing.
        protected override void Draw(Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos)
        {
            // The base control is drawn first so the label sits on top of it.
            base.Draw(dis, clock, scale, pos, innerPos);
            DrawText(dis, scale, pos, innerPos);
        }
        /// <summary>
        /// The text goes into the rectangle from GetCurTextPos, which subclasses may override; by
        /// default that is the inner rectangle.
        /// </summary>
        protected virtual void DrawText(Display dis, Vector scale, IntRect pos, IntRect innerPos)
        { DrawText(dis, GetCurTextRenderer(), GetCurTextAppearance(), scale, GetCurTextPos(scale, innerPos)); }
        protected virtual void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect textPos)
        { GuiRenderer.DrawText(dis, tr, textAppearance, scale, textPos, this); }
        /// <summary>
        /// Checks against the current state's font, so the answer can change with the state when
        /// the states use different fonts.
        /// </summary>
        protected bool IsCharSupported(char c)
        { return GetCurTextRenderer().Font.IsCharSupported(c); }

        // Private.
        private TextRenderer GetCurTextRenderer()
        {
            // Any state outside the four known ones throws. GetCurTextAppearance below keeps the
            // same mapping, and the two must stay in step.
            switch (InputState)
            {
                case InputState.Normal: return _trNone;
                case InputState.Over: return _trOver;
                case InputState.Down: return _trDown;
                case InputState.Disabled: return _trDisabled;
                default: throw new NotSupportedException("Unknown input state '" + InputState + "'.");
            }
        }
        private GuiTextSettings GetCurTextAppearance()
        {
            switch (InputState)
            {
                case InputState.Normal: return Settings.StateNoneTextAppearance;
                case InputState.Over: return Settings.StateOverTextAppearance;
                case InputState.Down: return Settings.StateDownTextAppearance;
                case InputState.Disabled: return Settings.StateDisabledTextAppearance;
                default: throw new NotSupportedException("Unknown input state '" + InputState + "'.");
            }
        }
        /// <summary>
        /// Overridable placement of the label; the default uses innerPos unchanged.
        /// </summary>
        protected virtual IntRect GetCurTextPos(Vector scale, IntRect innerPos)
        { return innerPos; }

        // Protected.
        protected Vector GetTextSize()
        {
            // Reflects the current state's renderer at whatever position and scale it was last
            // given.
            return GetCurTextRenderer().BoundingRect.Size;
        }
        protected Rect GetCharPos(int index)
        {
            return GetCurTextRenderer().GetCharPosition(index);
        }

        // Auto position.
        protected override void AutoPosition(ref IntRect pos)
        {
            // Layout hook that resizes only when AutoSize is on; the location in pos is left to
            // the caller.
            if (AutoSize) { DoAutoSize(ref pos); }
        }
        protected virtual void DoAutoSize(ref IntRect pos)
        {
            var tr = GetCurTextRenderer();
            var appearance = GetCurTextAppearance();
            // The text is laid out in the inner rectangle at scale 1, and the configured scales
            // are restored before the bounding rect is measured.
            tr.Position = GetInnerRect(pos, new Vector(1, 1));
            tr.XScale = appearance.XScale;
            tr.YScale = appearance.YScale;
            // The outer rect is the text bounds grown by the borders at scale 1, plus 2 extra on
            // the right and bottom. For example, text spanning 5 to 45 with 3-wide left and right
            // borders gives edges 2 and 50, a width of 48. Only the size is copied into pos.
            var size = IntRect.FromEdges((int)tr.BoundingRect.Left - GetBorderSizeLeft(1), (int)tr.BoundingRect.Top - GetBorderSizeTop(1), (int)tr.BoundingRect.Right + GetBorderSizeRight(1) + 2, (int)tr.BoundingRect.Bottom + GetBorderSizeBottom(1) + 2);
            pos.Size = size.Size;
            // MinSize is applied per dimension, then MaxSize. If MinSize is larger than MaxSize,
            // MaxSize wins because it runs last.
            if (MinSize != System.Drawing.Size.Empty)
            {
                if (pos.Width < MinSize.Width) { pos.Width = MinSize.Width; }
                if (pos.Height < MinSize.Height) { pos.Height = MinSize.Height; }
            }
            if (MaxSize != System.Drawing.Size.Empty)
            {
                if (pos.Width > MaxSize.Width) { pos.Width = MaxSize.Width; }
                if (pos.Height > MaxSize.Height) { pos.Height = MaxSize.Height; }
            }
            // Bounds caps only the right and bottom edges; the left and top of pos are not checked
            // against it.
            if (Bounds != IntRect.Zero)
            {
                if (pos.Right > Bounds.Right) { pos.Right = Bounds.Right; }
                if (pos.Bottom > Bounds.Bottom) { pos.Bottom = Bounds.Bottom; }
            }
        }
        
        // Events.
        protected void InvokeClicked()
        { if (Clicked != null) { Clicked(this, EventArgs.Empty); } }
        protected void InvokeDoubleClicked()
        { if (DoubleClicked != null) { DoubleClicked(this, EventArgs.Empty); } }
        /// <summary>
        /// Each raiser checks for listeners first. The private ones pass along where the change
        /// came from.
        /// </summary>
        private void InvokeTextChanged(PropertyChangedSource source)
        { if (TextChanged != null) { TextChanged(this, new PropertyChangedEventArgs(source)); } }
        private void InvokeHotkeyComboChanged(PropertyChangedSource source)
        { if (HotkeyComboChanged != null) { HotkeyComboChanged(this, new PropertyChangedEventArgs(source)); } }
        private void InvokeSecondaryHotkeyComboChanged(PropertyChangedSource source)
        { if (SecondaryHotkeyComboChanged != null) { SecondaryHotkeyComboChanged(this, new PropertyChangedEventArgs(source)); } }
        private void InvokeHoldableChanged(PropertyChangedSource source)
        { if (HoldableChanged != null) { HoldableChanged(this, new PropertyChangedEventArgs(source)); } }
        private void InvokeAutoSizeChanged(PropertyChangedSource source)
        { if (AutoSizeChanged != null) { AutoSizeChanged(this, new PropertyChangedEventArgs(source)); } }
        private void InvokeMinSizeChanged(PropertyChangedSource source)
        { if (MinSizeChanged != null) { MinSizeChanged(this, new PropertyChangedEventArgs(source)); } }
        private void InvokeMaxSizeChanged(PropertyChangedSource source)
        { if (MaxSizeChanged != null) { MaxSizeChanged(this, new PropertyChangedEventArgs(source)); } }
        private void InvokeBoundsChanged(PropertyChangedSource source)
        { if (BoundsChanged != null) { BoundsChanged(this, new PropertyChangedEventArgs(source)); } }

        // Setters.
        protected void SetText(string value, PropertyChangedSource source)
        {
            // All four renderers are written so every state shows the same label. The event and
            // re-fit happen only when the new text differs from the old by string equality.
            var oldVal = _trNone.Text;
            _trNone.Text = value;
            _trOver.Text = value;
            _trDown.Text = value;
            _trDisabled.Text = value;
            if (oldVal != _trNone.Text) { InvokeTextChanged(source); if (AutoSize) { SetNeedAutoPosition(); } }
        }
        protected void SetHotkeyCombo(Key[] value, PropertyChangedSource source)
        {
            // Compared by reference. Assigning a different array with the same keys still raises
            // the event, while changing the current array in place does not; UpdateState reads the
            // array every update either way.
            var oldVal = p_hotkeyCombo;
            p_hotkeyCombo = value;
            if (oldVal != p_hotkeyCombo) { InvokeHotkeyComboChanged(source); }
        }
        protected void SetSecondaryHotkeyCombo(Key[] value, PropertyChangedSource source)
        {
            var oldVal = p_secondaryHotkeyCombo;
            p_secondaryHotkeyCombo = value;
            if (oldVal != p_secondaryHotkeyCombo) { InvokeSecondaryHotkeyComboChanged(source); }
        }
        protected void SetHoldable(bool value, PropertyChangedSource source)
        {
            // Holdable does not affect size, so no re-fit is requested.
            var oldVal = p_holdable;
            p_holdable = value;
            if (oldVal != p_holdable) { InvokeHoldableChanged(source); }
        }
        protected void SetAutoSize(bool value, PropertyChangedSource source)
        {
            var oldVal = p_autoSize;
            p_autoSize = value;
            // Switching AutoSize either way requests positioning. AutoPosition does nothing while
            // it is off.
            if (oldVal != p_autoSize) { InvokeAutoSizeChanged(source); SetNeedAutoPosition(); }
        }
        protected void SetMinSize(System.Drawing.Size value, PropertyChangedSource source)
        {
            var oldVal = p_minSize;
            p_minSize = value;
            // Size limits change what DoAutoSize yields, so each change requests a re-fit even
            // when AutoSize is off; AutoPosition then ignores it.
            if (oldVal != p_minSize) { InvokeMinSizeChanged(source); SetNeedAutoPosition(); }
        }
        protected void SetMaxSize(System.Drawing.Size value, PropertyChangedSource source)
        {
            var oldVal = p_maxSize;
            p_maxSize = value;
            // Same re-fit request as MinSize, for the upper size limit.
            if (oldVal != p_maxSize) { InvokeMaxSizeChanged(source); SetNeedAutoPosition(); }
        }
        protected void SetBounds(IntRect value, PropertyChangedSource source)
        {
            var oldVal = p_bounds;
            p_bounds = value;
            // Bounds feeds the edge clamp in DoAutoSize, so a change requests a re-fit like the
            // size limits do.
            if (oldVal != p_bounds) { InvokeBoundsChanged(source); SetNeedAutoPosition(); }
        }
    }
}
