using System;
using System.Collections.Generic;
using System.Drawing;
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
    /// Base of the horizontal and vertical scrollbars. It holds an integer Value kept within
    /// [MinValue, MaxValue]. A step button at each end moves it by IncrementCount, and a paddle on
    /// the track between them can be dragged to any value. The subclasses supply the geometry
    /// along their axis.
    /// </summary>
    public abstract class Scrollbar : Control, IParent
    {
        /// <summary>
        /// The look of a scrollbar: its own background, its two step buttons and its paddle.
        /// </summary>
        [AutoSerializable, DeserializeOnce]
        public class ScrollbarSettings
        {
            private static ScrollbarSettings _default;

            [Serial]
            public ControlSettings ControlSettings;

            [Serial]
            public Button.ButtonSettings LessButtonSettings;

            [Serial]
            public Button.ButtonSettings MoreButtonSettings;

            [Serial]
            public ISprite StateNonePaddleSprite;

            [Serial]
            public ISprite StateOverPaddleSprite;

            [Serial]
            public ISprite StateDownPaddleSprite;

            [Serial]
            public ISprite StateDisabledPaddleSprite;

            /// <summary>
            /// The appearance of the value, drawn over the track. Without it the value is not
            /// shown.
            /// </summary>
            [Serial, Optional]
            public GuiTextSettings ValueTextAppearance;

            /// <summary>
            /// Built on first read and shared after, like the other default settings.
            /// </summary>
            public static ScrollbarSettings Default
            {
                get
                {
                    if (_default == null)
                    {
                        _default = new ScrollbarSettings
                        {
                            ControlSettings = ControlSettings.Default,
                            LessButtonSettings = Button.ButtonSettings.Default,
                            MoreButtonSettings = Button.ButtonSettings.Default,
                            StateNonePaddleSprite = ControlSettings.Default.StateNoneAppearance.BorderLeft,
                            StateOverPaddleSprite = ControlSettings.Default.StateOverAppearance.BorderLeft,
                            StateDownPaddleSprite = ControlSettings.Default.StateDownAppearance.BorderLeft,
                            StateDisabledPaddleSprite = ControlSettings.Default.StateDisabledAppearance.BorderLeft,
                            ValueTextAppearance = null
                        };
                    }
                    return _default;
                }
            }
        }

        private readonly Button _less;
        private readonly Button _more;
        /// <summary>
        /// Null when the settings have no value text appearance.
        /// </summary>
        private readonly TextRenderer _valueText;
        private InputState _clientInputState;
        private InputState _paddleState;
        private bool _dragging;
        /// <summary>
        /// The distance along the axis from the paddle's centre to the mouse when the drag began,
        /// so the paddle keeps its place under the mouse.
        /// </summary>
        private int _dragOffset;

        private int p_value;
        private int p_minValue;
        private int p_maxValue;
        private int p_incrementCount = 1;
        private int p_paddleSize = 24;
        private PaddleShape p_paddleShape = PaddleShape.Square;
        private bool p_showPaddle = true;

        protected Scrollbar(Display dis)
            : this(dis, ScrollbarSettings.Default)
        {
        }

        /// <summary>
        /// settings is checked in the base call because its ControlSettings are read there.
        /// </summary>
        protected Scrollbar(Display dis, ScrollbarSettings settings)
            : base(ThrowIfNull(settings, "settings").ControlSettings)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            Settings = settings;

            _less = new Button(dis, settings.LessButtonSettings);
            _less.Clicked += OnLessClicked;
            _less.SettableParent = this;

            _more = new Button(dis, settings.MoreButtonSettings);
            _more.Clicked += OnMoreClicked;
            _more.SettableParent = this;

            GuiTextSettings appearance = settings.ValueTextAppearance;
            if (appearance != null)
            {
                _valueText = new TextRenderer(dis, appearance.Font)
                {
                    Color = appearance.Color,
                    BackgroundColor = appearance.BackColor,
                    XScale = appearance.XScale,
                    YScale = appearance.YScale,
                    HAlignment = appearance.HAlignment,
                    VAlignment = appearance.VAlignment,
                    Wrap = appearance.Wrap,
                    Italics = appearance.Italics,
                    Underlined = appearance.Underlined,
                    AutoScale = appearance.AutoScale,
                    XYRatio = appearance.XYRatio,
                    Clip = true,
                    Text = p_value.ToString()
                };
            }

            // The step buttons are drawn with whatever renderer the scrollbar is given.
            GuiRendererChanged += OnGuiRendererChanged;
        }

        /// <summary>
        /// Fires when Value changes, including when a change of range moves it (source Auto).
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ValueChanged;

        /// <summary>
        /// The lower end of the range. Changing it moves Value into the new range.
        /// </summary>
        [Serial, Optional]
        public int MinValue
        {
            get { return p_minValue; }
            set
            {
                p_minValue = value;
                SetValue(p_value, PropertyChangedSource.Auto);
            }
        }

        /// <summary>
        /// The upper end of the range. Changing it moves Value into the new range.
        /// </summary>
        [Serial, Optional]
        public int MaxValue
        {
            get { return p_maxValue; }
            set
            {
                p_maxValue = value;
                SetValue(p_value, PropertyChangedSource.Auto);
            }
        }

        /// <summary>
        /// The value, clamped to [MinValue, MaxValue]. If MinValue is above MaxValue, MinValue
        /// wins.
        /// </summary>
        [Serial, Optional]
        public int Value
        {
            get { return p_value; }
            set { SetValue(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// How far one click of a step button moves the value.
        /// </summary>
        [Serial, Optional]
        public int IncrementCount
        {
            get { return p_incrementCount; }
            set { p_incrementCount = value; }
        }

        /// <summary>
        /// When true, holding a step button keeps stepping.
        /// </summary>
        [Serial, Optional]
        public bool Holdable
        {
            get { return _less.Holdable; }
            set
            {
                _less.Holdable = value;
                _more.Holdable = value;
            }
        }

        /// <summary>
        /// The unscaled length of the paddle along the track, used unless the shape is Square.
        /// </summary>
        [Serial, Optional]
        public int PaddleSize
        {
            get { return p_paddleSize; }
            set { p_paddleSize = value; }
        }

        [Serial, Optional]
        public PaddleShape PaddleShape
        {
            get { return p_paddleShape; }
            set { p_paddleShape = value; }
        }

        /// <summary>
        /// When false, the bar is split between the two step buttons and has no paddle.
        /// </summary>
        [Serial, Optional]
        public bool ShowPaddle
        {
            get { return p_showPaddle; }
            set { p_showPaddle = value; }
        }

        /// <summary>
        /// The track the paddle moves along, absolute and unscaled.
        /// </summary>
        public IntRect PaddleArea
        {
            get { return GetAbsoluteUnscaledPaddleArea(); }
        }

        [Serial(Read = false)]
        public ScrollbarSettings Settings { get; private set; }

        /// <summary>
        /// Returns the track between the step buttons, absolute and unscaled.
        /// </summary>
        protected abstract IntRect GetAbsoluteUnscaledPaddleArea();

        /// <summary>
        /// Returns the unscaled paddle size for the given track.
        /// </summary>
        protected abstract Size GetUnscaledPaddleSize(IntRect unscaledPaddleArea);

        /// <summary>
        /// Returns the paddle size on screen.
        /// </summary>
        protected abstract Size GetScaledPaddleSize(Size unscaledPaddleSize, IntRect scaledPaddleArea, Vector scale);

        /// <summary>
        /// Returns the area the paddle's centre can move in.
        /// </summary>
        protected abstract IntRect GetScaledValidArea(IntRect scaledPaddleArea, Size scaledPaddleSize);

        /// <summary>
        /// Returns the paddle's rectangle on screen for the current value.
        /// </summary>
        protected abstract IntRect GetScaledPaddlePos(IntRect scaledPaddleArea, IntRect scaledValidArea, Size scaledPaddleSize);

        /// <summary>
        /// Returns where a rectangle starts along the scrollbar's axis.
        /// </summary>
        protected abstract int GetScaledValidOffset(IntRect scaledValidArea);

        /// <summary>
        /// Returns a rectangle's length along the scrollbar's axis.
        /// </summary>
        protected abstract int GetScaledValidLength(IntRect scaledValidArea);

        /// <summary>
        /// Returns the coordinate of a point along the scrollbar's axis.
        /// </summary>
        protected abstract int GetMouseCooord(Point mouseLoc);

        /// <summary>
        /// Returns true if the bar has no room for a paddle between its step buttons.
        /// </summary>
        protected abstract bool CheckTooShort();

        /// <summary>
        /// Returns the step buttons' rectangles, relative to the inner area and unscaled.
        /// </summary>
        protected abstract void GetButtonPositions(out IntRect lessPos, out IntRect morePos);

        /// <summary>
        /// The step buttons get input after the bar's own state is known, then the paddle is
        /// handled. While the paddle is dragged the bar stays Down even off its area.
        /// </summary>
        protected override void UpdateState(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, double volume, out InputState inputState, out bool reacted)
        {
            base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);
            _clientInputState = inputState;

            PositionButtons();
            _less.Input(mouse, kb, clock, cm, squawker, scale, volume);
            _more.Input(mouse, kb, clock, cm, squawker, scale, volume);
            bool buttonReacted = _less.Reacted || _more.Reacted;
            reacted = reacted || buttonReacted;

            UpdatePaddle(mouse, scale, inputState, buttonReacted);
            if (_dragging)
            {
                inputState = InputState.Down;
                reacted = true;
            }
        }

        /// <summary>
        /// A left press on the track starts a drag. A press on the paddle keeps the paddle where
        /// it is under the mouse; a press beside it moves the paddle's centre to the mouse. The
        /// drag sets the value from the mouse until the button is released.
        /// </summary>
        protected virtual void UpdatePaddle(Mouse mouse, Vector scale, InputState inputState, bool buttonReacted)
        {
            if (mouse == null || inputState == InputState.Disabled || !ShowPaddle || CheckTooShort())
            {
                _dragging = false;
                _paddleState = inputState == InputState.Disabled ? InputState.Disabled : InputState.Normal;
                return;
            }

            IntRect area, valid, paddle;
            GetScaledPaddleGeometry(scale, out area, out valid, out paddle);
            int coord = GetMouseCooord(mouse.Location);

            if (!_dragging && inputState == InputState.Down && !buttonReacted && mouse.ButtonWasPressed(MouseButton.Left) && area.Contains(mouse.Location))
            {
                _dragging = true;
                _dragOffset = paddle.Contains(mouse.Location) ? coord - GetCenterCoord(paddle) : 0;
            }

            if (_dragging)
            {
                if (mouse.ButtonIsDown(MouseButton.Left))
                {
                    SetValue(GetValueAt(coord - _dragOffset, valid), PropertyChangedSource.User);
                }
                else
                {
                    _dragging = false;
                }
            }

            if (_dragging)
            {
                _paddleState = InputState.Down;
            }
            else if ((inputState == InputState.Over || inputState == InputState.Down) && !buttonReacted && paddle.Contains(mouse.Location))
            {
                _paddleState = InputState.Over;
            }
            else
            {
                _paddleState = InputState.Normal;
            }
        }

        /// <summary>
        /// The paddle is drawn over the bar, the step buttons over that, and the value text last.
        /// </summary>
        protected override void Draw(Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos)
        {
            base.Draw(dis, clock, scale, pos, innerPos);

            PositionButtons();
            bool hasPaddle = ShowPaddle && !CheckTooShort();
            IntRect textPos = innerPos;
            if (hasPaddle)
            {
                IntRect area, valid, paddle;
                GetScaledPaddleGeometry(scale, out area, out valid, out paddle);
                DrawTile(dis, GetCurPaddleSprite(), scale, paddle, 11);
                textPos = area;
            }

            _less.Draw(dis, clock, scale);
            _more.Draw(dis, clock, scale);

            if (_valueText != null)
            {
                GuiRenderer.DrawText(dis, _valueText, Settings.ValueTextAppearance, scale, textPos, this);
            }
        }

        protected override void HandleOutOfView(Display dis, Clock clock, Vector scale)
        {
            base.HandleOutOfView(dis, clock, scale);
            _less.OutOfView(dis, clock, scale);
            _more.OutOfView(dis, clock, scale);
        }

        InputState IParent.GetClientInputState(IGui child)
        {
            return _clientInputState;
        }

        Point IParent.GetRelativeChildOffset(IGui child)
        {
            return new Point(0, 0);
        }

        Point IParent.GetAbsoluteChildOffset(IGui child)
        {
            return AbsoluteInnerLocation;
        }

        IEnumerable<IGui> IParent.GetChildren()
        {
            yield return _less;
            yield return _more;
        }

        /// <summary>
        /// The step buttons do not overlap, so this only stops a later button from reacting in
        /// the same frame as an earlier one.
        /// </summary>
        bool IParent.CheckChildReacted(IGui stop)
        {
            foreach (IGui child in ((IParent)this).GetChildren())
            {
                if (child == stop)
                {
                    return false;
                }

                if (child.Reacted)
                {
                    return true;
                }
            }

            return false;
        }

        protected void SetValue(int value, PropertyChangedSource source)
        {
            // The minimum is applied last, so it wins over the maximum when the range is
            // inverted.
            int clamped = Math.Max(p_minValue, Math.Min(p_maxValue, value));
            int old = p_value;
            p_value = clamped;
            if (old != p_value)
            {
                if (_valueText != null)
                {
                    _valueText.Text = p_value.ToString();
                }

                InvokeValueChanged(source);
            }
        }

        private void InvokeValueChanged(PropertyChangedSource source)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void OnLessClicked(object sender, EventArgs e)
        {
            SetValue(p_value - IncrementCount, PropertyChangedSource.User);
        }

        private void OnMoreClicked(object sender, EventArgs e)
        {
            SetValue(p_value + IncrementCount, PropertyChangedSource.User);
        }

        private void OnGuiRendererChanged(object sender, PropertyChangedEventArgs e)
        {
            _less.GuiRenderer = GuiRenderer;
            _more.GuiRenderer = GuiRenderer;
        }

        private void PositionButtons()
        {
            IntRect less, more;
            GetButtonPositions(out less, out more);
            ((IArrangeable)_less).Position = less;
            ((IArrangeable)_more).Position = more;
        }

        /// <summary>
        /// Works out the track, the area the paddle's centre may move in and the paddle itself,
        /// all absolute and scaled. A paddle longer than its track is cut to the track.
        /// </summary>
        private void GetScaledPaddleGeometry(Vector scale, out IntRect area, out IntRect valid, out IntRect paddle)
        {
            IntRect unscaledArea = GetAbsoluteUnscaledPaddleArea();
            area = Scaling.Scaled(unscaledArea, scale);
            Size size = GetScaledPaddleSize(GetUnscaledPaddleSize(unscaledArea), area, scale);
            size = new Size(Math.Min(size.Width, area.Width), Math.Min(size.Height, area.Height));
            valid = GetScaledValidArea(area, size);
            paddle = GetScaledPaddlePos(area, valid, size);
        }

        private int GetCenterCoord(IntRect rect)
        {
            return GetScaledValidOffset(rect) + GetScaledValidLength(rect) / 2;
        }

        /// <summary>
        /// The inverse of the paddle placement: a paddle centre at the start of the valid area
        /// gives MinValue, one at its end gives MaxValue.
        /// </summary>
        private int GetValueAt(int centerCoord, IntRect valid)
        {
            int length = GetScaledValidLength(valid);
            int range = MaxValue - MinValue;
            if (length <= 0 || range <= 0)
            {
                return MinValue;
            }

            double ratio = (centerCoord - GetScaledValidOffset(valid)) / (double)length;
            return MinValue + (int)Math.Round(ratio * range);
        }

        private ISprite GetCurPaddleSprite()
        {
            switch (_paddleState)
            {
                case InputState.Normal: return Settings.StateNonePaddleSprite;
                case InputState.Over: return Settings.StateOverPaddleSprite;
                case InputState.Down: return Settings.StateDownPaddleSprite;
                case InputState.Disabled: return Settings.StateDisabledPaddleSprite;
                default: throw new NotSupportedException("Unknown input state '" + _paddleState + "'.");
            }
        }
    }
}
