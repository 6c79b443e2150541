using System;
using System.Drawing;
using Halfling;
using Halfling.Audio;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Cursors;
using Halfling.Serialization;
using Halfling.Geometry.Dim2;

namespace Halfling.Gui
{
    /// <summary>A gui element which is a button, and also has a button to the
    /// side of it, which can be clicked to activate some other gui element. For
    /// example, a tooltip.</summary>
    /// <typeparam name="TTarget">The type of gui element to activate, when the
    /// drop is activated.</typeparam>
    public class DropButton<TTarget> : Button, IDropButton where TTarget : class, IGui, IDroppable
    {
        #region Fields

        /// <summary>
        /// Set whenever the target must be moved or resized on the next call to positionTarget;
        /// cleared only at the end of a positioning pass that ran to completion.
        /// </summary>
        private bool _needPosition;
        /// <summary>
        /// Absolute offset of this control at the last positioning pass. A change in it alone is
        /// enough to trigger a new pass, so moving a parent also moves the target.
        /// </summary>
        private Point _prevOffset = new Point(0, 0);
        /// <summary>
        /// Screen size in unscaled units, compared against absolute coordinates when placing the
        /// target. It starts as the raw display size and is divided by the scale from the first
        /// Draw onward.
        /// </summary>
        private Size _screenSize;

        /// <summary>
        /// The backing fields are changed only through the Set methods, which raise the matching
        /// Changed event only when the value actually differs.
        /// </summary>
        private bool p_showDropper = true;
        private DropperPosition p_dropperPosition = DropperPosition.Right;
        private DropTargetPositionMode p_targetPosMode = DropTargetPositionMode.AutoPositionTopBottom;
        private Size p_minTargetSize = Size.Empty;
        private bool p_showOnMouseOver = false;
        private bool p_autoHide = true;
        private bool p_targetClickedHide = false;
        private bool p_hideTargetWhenDisabled = true;
        private TTarget p_target;
        /// <summary>
        /// Occurs when the ShowDropper property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ShowDropperChanged;
        /// <summary>
        /// Occurs when the DropperPosition property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> DropperPositionChanged;
        /// <summary>
        /// Occurs when the TargetPositionMode property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> TargetPositionModeChanged;
        /// <summary>
        /// Occurs when the MinTargetSize property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> MinTargetSizeChanged;
        /// <summary>
        /// Occurs when the ShowOnMouseOver property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ShowOnMouseOverChanged;
        /// <summary>
        /// Occurs when the AutoHide property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> AutoHideChanged;
        /// <summary>
        /// Occurs when the TargetClickedHide property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> TargetClickedHideChanged;
        /// <summary>
        /// Occurs when the HideTargetWhenDisabled property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> HideTargetWhenDisabledChanged;
        /// <summary>
        /// Occurs when the Target property has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> TargetChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the dropper should be drawn
        /// on this control.
        /// </summary>
        /// <value>
        /// True if the dropper should be displayed, false otherwise.
        /// </value>
        [Serial, Optional]
        public bool ShowDropper
        {
            get { return p_showDropper; }
            set { SetShowDropper(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets the position of the dropper.
        /// </summary>
        /// <value>
        /// The DropButton.DropperPosition denoting the position of the dropping button.
        /// </value>
        [Serial, Optional]
        public DropperPosition DropperPosition
        {
            get { return p_dropperPosition; }
            set { SetDropperPosition(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets the target position mode.
        /// </summary>
        /// <value>
        /// The DropButton.DropTargetPositionMode denoting the position mode of the
        /// drop target, relative to this control.
        /// </value>
        [Serial, Optional]
        public DropTargetPositionMode TargetPositionMode
        {
            get { return p_targetPosMode; }
            set { SetTargetPositionMode(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets the minimum size that the target will be.
        /// </summary>
        /// <value>
        /// A System.Drawing.Size denoting the size that the drop target will have at
        /// minimum.
        /// </value>
        [Serial, Optional]
        public Size MinTargetSize
        {
            get { return p_minTargetSize; }
            set { SetMinTargetSize(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the dropped element should
        /// be shown only when the mouse is over the dropping button.
        /// </summary>
        /// <value>
        /// True if the drop target should be shown only when the mouse is over
        /// the dropping button, false otherwise.
        /// </value>
        [Serial, Optional]
        public bool ShowOnMouseOver
        {
            get { return p_showOnMouseOver; }
            set { SetShowOnMouseOver(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the dropped element should
        /// be hidden when the user clicks somewhere on the screen outside of
        /// that element.
        /// </summary>
        /// <value>
        /// True if the target should be hidden when the user clicks outside of
        /// it, false if not.
        /// </value>
        [Serial, Optional]
        public bool AutoHide
        {
            get { return p_autoHide; }
            set { SetAutoHide(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the dropped element should
        /// be hidden when the mouse clicks within it- that is, where the user
        /// evidently wishes to click on something they can see, rather than the
        /// thing that is covering it up.
        /// </summary>
        /// <value>
        /// True if the target should be hidden when the user clicks within it,
        /// false if not.
        /// </value>
        [Serial, Optional]
        public bool TargetClickedHide
        {
            get { return p_targetClickedHide; }
            set { SetTargetClickedHide(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the dropped element should
        /// be hidden when the dropping button is disabled.
        /// </summary>
        /// <value>
        /// True if the dropper should remove the target when it is disabled,
        /// false if not.
        /// </value>
        [Serial, Optional]
        public bool HideTargetWhenDisabled
        {
            get { return p_hideTargetWhenDisabled; }
            set { SetHideTargetWhenDisabled(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// Gets or sets the drop target.
        /// </summary>
        /// <value>
        /// The TTarget object denoting the gui element to drop off this
        /// control.
        /// </value>
        public TTarget Target
        {
            get { return p_target; }
            set { SetTarget(value, PropertyChangedSource.API); }
        }
        /// <summary>
        /// The non-generic interface route into Target. Anything that is not a TTarget is rejected
        /// here, so an unrelated element is never stored in p_target.
        /// </summary>
        IGui IDropButton.Target
        {
            set
            {
                // A null value also fails this check, because "is" is false for null. The target
                // therefore cannot be cleared through the interface, only through the typed Target
                // property.
                if (!(value is TTarget))
                    throw new ArgumentException("The specified target is of the "
                        + "incorrect type.", "value");
                this.Target = (TTarget)value;
            }
        }

        /// <summary>
        /// Gets the settings used to define the DropButton.
        /// </summary>
        [Serial(Read = false)]
        public DropButton.DropButtonSettings Settings { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a new DropButton{TTarget} object to the specified
        /// display, using default settings.
        /// </summary>
        /// <param name="dis">The Halfling.Graphics.Display to render the DropButton{TTarget}
        /// on.</param>
        public DropButton(Display dis)
            : this(dis, DropButton.DropButtonSettings.Default)
        { }
        /// <summary>
        /// Instantiates a new DropButton{TTarget} object to the specified
        /// display, using the specified settings.
        /// </summary>
        /// <param name="dis">The Halfling.Graphics.Display to render the DropButton{TTarget}
        /// on.</param>
        /// <param name="settings">The settings to use to define the
        /// DropButton{TTarget}.</param>
        public DropButton(Display dis, DropButton.DropButtonSettings settings)
            : base(dis, settings.ButtonSettings)
        {
            // This is assigned before the handlers are attached, and drawing reads it for the
            // dropper size and sprites.
            this.Settings = settings;

            // Initialize the screen size
            this._screenSize = dis.ScreenSize;

            // Add in event handlers
            this.PositionChanged += OnPositionForced;
            // Hiding or disabling the button can hide the target as well; see OnStatusChanged.
            this.EnabledChanged += OnStatusChanged;
            this.VisibleChanged += OnStatusChanged;
            // A click toggles the target only when ShowOnMouseOver is false, and entering with the
            // mouse shows it only when ShowOnMouseOver is true.
            this.Clicked += OnClicked;
            this.MouseEnter += OnMouseEnter;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does the input for this gui element. This includes checking the mouse
        /// state against its boundaries, running some functionality if the
        /// mouse is over or hovering, etc.
        /// </summary>
        /// <param name="mouse">The current mouse state.</param>
        /// <param name="kb">The current keyboard state.</param>
        /// <param name="clock">The current clock state.</param>
        /// <param name="cm">The current cursor manager state.</param>
        /// <param name="squawker">The Halfling.Audio.Squawker used to play
        /// sounds.</param>
        /// <param name="scale">The scaling to use to perform the calculations.
        /// </param>
        /// <param name="volume">The volume at which to play sounds.</param>
        public override void Input(Mouse mouse, Keyboard kb, Clock clock,
            CursorManager cm, Squawker squawker, Vector scale, double volume)
        {
            // Make sure the target is positioned appropriately
            positionTarget();

            // Continue input
            base.Input(mouse, kb, clock, cm, squawker, scale, volume);
        }
        /// <summary>
        /// Draws this gui element onto the specified Halfling.Graphics.Display object.
        /// </summary>
        /// <param name="dis">The display to draw the gui element to.</param>
        /// <param name="clock">The current clock state.</param>
        /// <param name="scale">The scaling to use to perform the calculations.
        /// </param>
        public override void Draw(Display dis, Clock clock, Vector scale)
        {
            // Update the screen size
            RefreshScreenSize(dis, scale);
            // This runs after RefreshScreenSize so that a change in screen size or scale is
            // applied to the target in the same frame it is drawn.
            positionTarget();

            // Continue drawing
            base.Draw(dis, clock, scale);
        }
        /// <summary>
        /// Draws this gui element onto the specified display, between the
        /// specified positions.
        /// </summary>
        /// <param name="dis">The display to draw the gui element to.</param>
        /// <param name="clock">The current clock state.</param>
        /// <param name="scale">The scaling factor to use to perform the
        /// calculations.</param>
        /// <param name="pos">The absolute position of this gui element.</param>
        /// <param name="innerPos">The absolute position of the interior of
        /// this gui element (i.e. the area that can be drawn to.</param>
        protected override void Draw(Display dis, Clock clock, Vector scale,
            IntRect pos, IntRect innerPos)
        {
            // Draw the normal button, with a reserved spot for the thing on
            // the side
            base.Draw(dis, clock, scale, pos, innerPos);

            // If we should, draw the dropper button
            if (ShowDropper)
                DrawDropper(dis, scale, pos, innerPos);
        }
        /// <summary>
        /// Refreshes the screen size, and sets the _needPosition flag if the
        /// screen size has changed.
        /// </summary>
        /// <param name="dis">The display that we can get the screen size from.</param>
        /// <param name="scale">The scaling to use to perform the calculations.
        /// </param>
        protected virtual void RefreshScreenSize(Display dis, Vector scale)
        {
            // The display size is divided by the scale so that it is in the same units as
            // AbsolutePosition. For example, an 800x600 display at scale 2 becomes 400x300. A
            // change in either value forces the target to be repositioned.
            Size oldScreenSize = _screenSize;
            _screenSize.Width = (int)(dis.ScreenSize.Width / scale.X);
            _screenSize.Height = (int)(dis.ScreenSize.Height / scale.Y);
            if (oldScreenSize != _screenSize)
                _needPosition = true;
        }
        /// <summary>
        /// Draws the dropper button to the specified Halfling.Graphics.Display, given
        /// the specified scale, and accounting for the specified outer and
        /// inner (interior) coordinates.
        /// </summary>
        /// <param name="dis">The Halfling.Graphics.Display to draw to.</param>
        /// <param name="scale">The scaling to use for positioning/drawing.</param>
        /// <param name="pos">The outer positioning rectangle.</param>
        /// <param name="innerPos">The inner (interior) positioning rectangle.</param>
        protected virtual void DrawDropper(Display dis, Vector scale, IntRect pos,
            IntRect innerPos)
        {
            // The dropper is placed inside the inner rectangle. GetCurTextPos cuts the same strip
            // from the text area, so the two never overlap.
            DrawDropper(dis, GetCurDropperSprite(), scale, GetCurDropperPos(scale,
                innerPos));
        }
        /// <summary>
        /// Draws the dropper using the specified sprite, under the specified
        /// Halfling.Graphics.Display, according to the specified position and scale.
        /// </summary>
        /// <param name="dis">The Halfling.Graphics.Display to draw to.</param>
        /// <param name="sprite">The sprite to draw.</param>
        /// <param name="scale">The scaling to use for positioning/drawing.</param>
        /// <param name="pos">The positioning rectangle.</param>
        protected virtual void DrawDropper(Display dis, Sprite sprite, Vector scale, IntRect pos)
        {
            // The meaning of the last argument, 10, depends on DrawTile, which is defined in the
            // base class.
            DrawTile(dis, sprite, scale, pos, 10);
        }
        /// <summary>
        /// Gets the Halfling.Graphics.Sprite object that should be drawn for the
        /// dropper, based on the current state of things, and defined by the
        /// settings of this DropButton{TTarget} object.
        /// </summary>
        /// <returns>A Halfling.Graphics.Sprite object, defining the sprite that
        /// should be drawn for the dropper button.</returns>
        private Sprite GetCurDropperSprite()
        {
            // "Hide" sprites are shown while the target is visible, meaning a click would hide it.
            // "Show" sprites are shown otherwise, including when there is no target.
            if (Target != null && Target.Visible)
                switch (InputState)
                {
                    case InputState.Normal: return Settings.StateNoneHideSprite;
                    case InputState.Over: return Settings.StateOverHideSprite;
                    case InputState.Down: return Settings.StateDownHideSprite;
                    case InputState.Disabled:
                        return Settings.StateDisabledHideSprite;
                    default: throw new NotSupportedException("Unknown input state '"
                        + InputState + "'.");
                }
            else
                switch (InputState)
                {
                    case InputState.Normal: return Settings.StateNoneShowSprite;
                    case InputState.Over: return Settings.StateOverShowSprite;
                    case InputState.Down: return Settings.StateDownShowSprite;
                    case InputState.Disabled:
                        return Settings.StateDisabledShowSprite;
                    default: throw new NotSupportedException("Unknown input state '"
                        + InputState + "'.");
                }
        }
        /// <summary>
        /// Gets the Halfling.Geometry.Dim2.IntRect positioning rectangle that should be used
        /// to draw the dropper, based on the current state of things, and
        /// defined by the settings of this DropButton{TTarget} object.
        /// </summary>
        /// <param name="scale">The scaling to use to perform the calculation.
        /// </param>
        /// <param name="innerPos">The absolute position of the inner (interior)
        /// area of the control.</param>
        /// <returns>A Halfling.Geometry.Dim2.IntRect object, defining the position to be
        /// used to draw the dropper icon.</returns>
        protected virtual IntRect GetCurDropperPos(Vector scale, IntRect innerPos)
        {
            // Get the size of the dropper for this frame
            Size dropperSize = ShowDropper ? new Size(
                (int)(Settings.DropperSize.Width * scale.X),
                (int)(Settings.DropperSize.Height * scale.Y))
                : new Size(0, 0);

            // Switch on position
            switch (DropperPosition)
            {
                // The dropper is centred on the other axis; integer division rounds down. For
                // example, an inner height of 30 with a dropper height of 16 gives an offset of 7.
                case DropperPosition.Left: return new IntRect(
                    innerPos.Left,
                    innerPos.Top + (innerPos.Height - dropperSize.Height) / 2,
                    dropperSize.Width, dropperSize.Height);
                case DropperPosition.Top: return new IntRect(
                    innerPos.Left + (innerPos.Width - dropperSize.Width) / 2,
                    innerPos.Top,
                    dropperSize.Width, dropperSize.Height);
                case DropperPosition.Right: return new IntRect(
                    innerPos.Right - dropperSize.Width,
                    innerPos.Top + (innerPos.Height - dropperSize.Height) / 2,
                    dropperSize.Width, dropperSize.Height);
                case DropperPosition.Bottom: return new IntRect(
                    innerPos.Left + (innerPos.Width - dropperSize.Width) / 2,
                    innerPos.Bottom - dropperSize.Height,
                    dropperSize.Width, dropperSize.Height);
                default: throw new NotSupportedException("Unknown dropper "
                    + "position '" + DropperPosition + "'.");
            }
        }
        /// <summary>
        /// Gets the Halfling.Geometry.Dim2.IntRect positioning rectangle that should be used
        /// to draw the text, based on the current state of things, and
        /// defined by the settings of this DropButton{TTarget} object.
        /// </summary>
        /// <param name="scale">The scaling to use to perform the calculation.
        /// </param>
        /// <param name="innerPos">The absolute position of the inner (interior)
        /// area of the control.</param>
        /// <returns>A Halfling.Geometry.Dim2.IntRect object, defining the position to be
        /// used to draw the text.</returns>
        protected override IntRect GetCurTextPos(Vector scale, IntRect innerPos)
        {
            // Get the size of the dropper for this frame
            Size dropperSize = ShowDropper ? new Size(
                (int)(Settings.DropperSize.Width * scale.X),
                (int)(Settings.DropperSize.Height * scale.Y))
                : new Size(0, 0);

            // Switch on position
            switch (DropperPosition)
            {
                // When ShowDropper is false the dropper size is 0, and the text receives the whole
                // inner rectangle.
                case DropperPosition.Left: return IntRect.FromEdges(
                    innerPos.Left + dropperSize.Width,
                    innerPos.Top,
                    innerPos.Right,
                    innerPos.Bottom);
                case DropperPosition.Top: return IntRect.FromEdges(
                    innerPos.Left,
                    innerPos.Top + dropperSize.Height,
                    innerPos.Right,
                    innerPos.Bottom);
                case DropperPosition.Right: return IntRect.FromEdges(
                    innerPos.Left,
                    innerPos.Top,
                    innerPos.Right - dropperSize.Width,
                    innerPos.Bottom);
                case DropperPosition.Bottom: return IntRect.FromEdges(
                    innerPos.Left,
                    innerPos.Top,
                    innerPos.Right,
                    innerPos.Bottom - dropperSize.Height);
                default: throw new NotSupportedException("Unknown dropper "
                    + "position '" + DropperPosition + "'.");
            }
        }
        /// <summary>
        /// Updates the default state of the control, based on the mouse input
        /// state, with the assumption the the mouse cursor is over this
        /// control.
        /// </summary>
        /// <param name="mouse">The current mouse input state.</param>
        /// <param name="kb">The current keyboard input state.</param>
        /// <param name="clock">The current clock state.</param>
        /// <param name="cm">The current Halfling.Cursors.CursorManager state.</param>
        /// <param name="squawker">The current Halfling.Audio.Squawker state.</param>
        /// <param name="scale">The scale to use to perform this operation.</param>
        /// <param name="pos">The outer position rectangle.</param>
        /// <param name="innerPos">The inner (interior) position rectangle.
        /// </param>
        /// <param name="volume">The volume at which to play any sounds.</param>
        /// <param name="inputState">The input state of the
        /// control.</param>
        /// <param name="reacted">Whether the mouse and
        /// keyboard input states have been reacted to.</param>
        protected override void UpdateState(Mouse mouse, Keyboard kb, Clock clock,
            CursorManager cm, Squawker squawker, Vector scale, IntRect pos,
            IntRect innerPos, double volume, out InputState inputState, out bool reacted)
        {
            // While the target has consumed the input this frame, the button stays in the Normal
            // state and the input counts as handled. This stops a click on the pop-up from also
            // pressing the button.
            if (Target != null && Target.Reacted)
            {
                inputState = InputState.Normal;
                reacted = true;
            }
            else
                base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos,
                    volume, out inputState, out reacted);

            // Check auto hide
            CheckAutoHide(mouse, kb, clock, cm, squawker, scale, pos, innerPos,
                reacted);
        }
        /// <summary>
        /// Checks the auto-hide settings against the current mouse input state.
        /// </summary>
        /// <param name="mouse">The current mouse input state.</param>
        /// <param name="kb">The current keyboard input state.</param>
        /// <param name="clock">The current clock state.</param>
        /// <param name="cm">The current Halfling.Cursors.CursorManager state.</param>
        /// <param name="squawker">The current Halfling.Audio.Squawker state.</param>
        /// <param name="scale">The scale to use to perform this operation.</param>
        /// <param name="pos">The outer position rectangle.</param>
        /// <param name="innerPos">The inner (interior) position rectangle.
        /// </param>
        /// <param name="reacted">Whether the mouse and
        /// keyboard input states have been reacted to.</param>
        protected virtual void CheckAutoHide(Mouse mouse, Keyboard kb, Clock clock,
            CursorManager cm, Squawker squawker, Vector scale, IntRect pos,
            IntRect innerPos, bool reacted)
        {
            // Auto-hide is still checked after a reacted frame; the reacted flag only blocks the
            // hide branches that test for it.
            if (Target != null)
            {
                // In mouse-over mode the target hides on any frame where nothing reacted,
                // including the frame the mouse leaves both the button and the target. In click
                // mode it hides only on a left press that nothing reacted to.
                if (AutoHide && ShowOnMouseOver)
                {
                    if (!reacted)
                        Target.Visible = false;
                }
                else
                    if (AutoHide && mouse.ButtonWasPressed(MouseButton.Left)
                        && !reacted)
                        Target.Visible = false;

                // Hiding on a click inside the target uses the release, not the press, so the
                // target's own press handling finishes first. The zone is scaled into mouse
                // coordinates before the hit test.
                if (TargetClickedHide && Target.Visible
                    && mouse.ButtonWasReleased(MouseButton.Left))
                {
                    // Get the rectangle of the target auto-hide zone
                    IntRect autoHideZone = Scaling.Scaled(Target.AutoHideZone,
                        scale);

                    // Check to see if it contains the mouse
                    if (autoHideZone.Contains(mouse.Location))
                        Target.Visible = false;
                }
            }
        }
        /// <summary>
        /// Positions the drop target appropriately.
        /// </summary>
        protected virtual void positionTarget()
        {
            // Grab the absolute offset of this control
            Point offset = Parent.GetAbsoluteChildOffset(this);

            // Check to see if we need to position things or not
            if ((!_needPosition && offset == _prevOffset) || Target == null)
                return;

            // Grab this control's absolute coordinates
            IntRect absCoords = AbsolutePosition;

            // Grab the target position mode
            DropTargetPositionMode posMode = TargetPositionMode;

            // Switch on the positioning mode
            switch (posMode)
            {
                // In mode None the target is never moved, but the flags below are still cleared.
                case DropTargetPositionMode.None: break;
                // The target goes below the button if it fits there, or if there is more room
                // below than above. Otherwise it goes above. X is clamped so that the right edge
                // stays on screen. For example, with a screen width of 400, a target width of 150
                // and a button left edge of 300, X becomes 250.
                case DropTargetPositionMode.AutoLocateTopBottom:
                    // Set the location
                    if (_screenSize.Height - absCoords.Bottom
                        >= Target.Position.Height
                        || _screenSize.Height - absCoords.Bottom
                        > absCoords.Top)
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Location = new Point(
                            Math.Min(absCoords.Left, _screenSize.Width
                                - pos.Width), absCoords.Bottom);
                        Target.Position = pos;
                    }
                    else
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Location = new Point(
                            Math.Min(absCoords.Left, _screenSize.Width
                                - pos.Width), absCoords.Top - pos.Height);
                        Target.Position = pos;
                    }
                    break;
                // This mirrors the top/bottom case: the target goes right if it fits or if right
                // has more room, and otherwise left. Y is clamped so that the bottom edge stays on
                // screen.
                case DropTargetPositionMode.AutoLocateLeftRight:
                    // Set the location
                    if (_screenSize.Width - absCoords.Right
                        >= Target.Position.Width
                        || _screenSize.Width - absCoords.Right
                        > absCoords.Left)
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Location = new Point(absCoords.Right,
                            Math.Min(absCoords.Top, _screenSize.Height
                                - pos.Height));
                        Target.Position = pos;
                    }
                    else
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Location = new Point(absCoords.Left - pos.Width,
                            Math.Min(absCoords.Top, _screenSize.Height
                                - pos.Height));
                        Target.Position = pos;
                    }
                    break;
                // The target is stretched to at least the button's width, and to the remaining
                // space on the chosen side, but never below MinTargetSize. For example, with a
                // screen height of 300, a button bottom of 100 and a minimum height of 50, the
                // height becomes 200.
                case DropTargetPositionMode.AutoPositionTopBottom:
                    // Set the location
                    if (_screenSize.Height - absCoords.Bottom
                        >= MinTargetSize.Height
                        || _screenSize.Height - absCoords.Bottom
                        > absCoords.Top)
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Location = new Point(absCoords.Left,
                            absCoords.Bottom);
                        pos.Size = new Size(
                            Math.Max(absCoords.Width, MinTargetSize.Width),
                            Math.Max(_screenSize.Height - absCoords.Bottom,
                                MinTargetSize.Height));
                        Target.Position = pos;
                    }
                    else
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Size = new Size(
                            Math.Max(absCoords.Width, MinTargetSize.Width),
                            Math.Max(absCoords.Top, MinTargetSize.Height));
                        pos.Location = new Point(absCoords.Left,
                            absCoords.Top - pos.Height);
                        Target.Position = pos;
                    }
                    // Set the size of the control, if it can
                    if (Target is IAutoSizeable)
                        ((IAutoSizeable)Target).Bounds = new IntRect(new Point(0,
                            0), _screenSize);
                    break;
                // This mirrors the top/bottom case along the horizontal axis. Height is at least
                // the button's height, and width is the space on the chosen side.
                case DropTargetPositionMode.AutoPositionLeftRight:
                    // Set the location
                    if (_screenSize.Width - absCoords.Right
                        >= MinTargetSize.Width
                        || _screenSize.Width - absCoords.Right
                        > absCoords.Left)
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Location = new Point(absCoords.Right,
                            absCoords.Top);
                        pos.Size = new Size(
                            Math.Max(_screenSize.Width - absCoords.Right,
                                MinTargetSize.Width),
                            Math.Max(absCoords.Height, MinTargetSize.Height));
                        Target.Position = pos;
                    }
                    else
                    {
                        // Grab the position
                        IntRect pos = Target.Position;
                        pos.Size = new Size(
                            Math.Max(absCoords.Left, MinTargetSize.Width),
                            Math.Max(absCoords.Height, MinTargetSize.Height));
                        pos.Location = new Point(absCoords.Left - pos.Width,
                            absCoords.Top);
                        Target.Position = pos;
                    }
                    // Set the size of the control, if it can
                    if (Target is IAutoSizeable)
                        ((IAutoSizeable)Target).Bounds = new IntRect(new Point(0,
                            0), _screenSize);
                    break;
                default: throw new NotSupportedException("Unknown "
                    + "TargetPositionMode '" + TargetPositionMode + "'.");
            }
            // Set the flag that we done positioned etc.
            _needPosition = false;
            // This is recorded only after a pass that completed. An early return with no target
            // leaves _needPosition set, so positioning happens as soon as a target appears.
            _prevOffset = offset;
        }
        /// <summary>
        /// Handles the position being forced forward, for a reposition.
        /// </summary>
        private void OnPositionForced(object sender, EventArgs e) { OnPositionForced(); }
        /// <summary>
        /// This method is invoked whenever the position of this gui element is
        /// forced forward, so it may be resized and re-positioned.
        /// </summary>
        protected virtual void OnPositionForced()
        {
            // The handler is subscribed to both this control's and the target's PositionChanged
            // events. Either one moving schedules a reposition on the next Input or Draw.
            _needPosition = true;
        }
        /// <summary>
        /// Handles the enabled and visible properties being changed.
        /// </summary>
        private void OnStatusChanged(object sender, EventArgs e)
        {
            OnStatusChanged();
        }
        /// <summary>
        /// This method is invoked whenever the Enabled or Visible property of
        /// this gui element has changed. It is used to determine whether the
        /// drop target should be made visible or not.
        /// </summary>
        protected virtual void OnStatusChanged()
        {
            // Only hiding is done here. Becoming visible or enabled again never reopens the
            // target.
            if (Target != null)
                if (!Visible || !Enabled)
                {
                    if (HideTargetWhenDisabled)
                        Target.Visible = false;
                }
        }
        /// <summary>
        /// Handles the control raising the Clicked Event.
        /// </summary>
        private void OnClicked(object sender, EventArgs e) { OnClicked(); }
        /// <summary>
        /// This method is invoked when this control raises the Clicked event.
        /// This method is used to display/hide the drop, if it displays on
        /// click.
        /// </summary>
        protected virtual void OnClicked()
        {
            // If we are supposed to show it being clicked, show it
            if (!ShowOnMouseOver && Target != null)
                Target.Visible = !Target.Visible;
        }
        /// <summary>
        /// Handles the control raising the MouseEnter Event.
        /// </summary>
        private void OnMouseEnter(object sender, EventArgs e) { OnMouseEnter(); }
        /// <summary>
        /// This method is invoked when this control raises the MouseEnter event.
        /// This method is used to display the drop, if it displays when the
        /// mouse enters this control.
        /// </summary>
        protected virtual void OnMouseEnter()
        {
            // If we are supposed to show it being different, show it
            if (ShowOnMouseOver && Target != null)
                Target.Visible = true;
        }
        /// <summary>
        /// Invokes the ShowDropperChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeShowDropperChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (ShowDropperChanged != null)
                // Raise the event
                ShowDropperChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the DropperPositionChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeDropperPositionChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (DropperPositionChanged != null)
                // Raise the event
                DropperPositionChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the TargetPositionModeChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeTargetPositionModeChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (TargetPositionModeChanged != null)
                // Raise the event
                TargetPositionModeChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the MinTargetSizeChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeMinTargetSizeChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (MinTargetSizeChanged != null)
                // Raise the event
                MinTargetSizeChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the ShowOnMouseOverChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeShowOnMouseOverChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (ShowOnMouseOverChanged != null)
                // Raise the event
                ShowOnMouseOverChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the AutoHideChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeAutoHideChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (AutoHideChanged != null)
                // Raise the event
                AutoHideChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the TargetClickedHideChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeTargetClickedHideChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (TargetClickedHideChanged != null)
                // Raise the event
                TargetClickedHideChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the HideTargetWhenDisabledChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeHideTargetWhenDisabledChanged(
            PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (HideTargetWhenDisabledChanged != null)
                // Raise the event
                HideTargetWhenDisabledChanged(this,
                    new PropertyChangedEventArgs(source));
        }
        /// <summary>
        /// Invokes the TargetChanged event.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        private void InvokeTargetChanged(PropertyChangedSource source)
        {
            // Don't raise if there are no subscribers
            if (TargetChanged != null)
                // Raise the event
                TargetChanged(this,
                    new PropertyChangedEventArgs(source));
        }

        /// <summary>
        /// Sets the ShowDropper property without calling a property change
        /// set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetShowDropper(bool value, PropertyChangedSource source)
        {
            // Grab the old value
            bool oldValue = p_showDropper;
            // Set the new value
            p_showDropper = value;
            // Check to see if the value has changed
            if (oldValue != p_showDropper)
                // Invoke the proper event
                InvokeShowDropperChanged(source);
        }
        /// <summary>
        /// Sets the DropperPosition property without calling a property change
        /// set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetDropperPosition(DropperPosition value,
            PropertyChangedSource source)
        {
            // Grab the old value
            DropperPosition oldValue = p_dropperPosition;
            // Set the new value
            p_dropperPosition = value;
            // Check to see if the value has changed
            if (oldValue != p_dropperPosition)
                // Invoke the proper event
                InvokeDropperPositionChanged(source);
        }
        /// <summary>
        /// Sets the TargetPositionMode property without calling a property
        /// change set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetTargetPositionMode(DropTargetPositionMode value,
            PropertyChangedSource source)
        {
            // Grab the old value
            DropTargetPositionMode oldValue = p_targetPosMode;
            // Set the new value
            p_targetPosMode = value;
            // Check to see if the value has changed
            if (oldValue != p_targetPosMode)
            {
                // Update the positioning
                if (p_targetPosMode != DropTargetPositionMode.None)
                    _needPosition = true;
                // Invoke the proper event
                InvokeTargetPositionModeChanged(source);
            }
        }
        /// <summary>
        /// Sets the MinTargetSize property without calling a property change
        /// set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetMinTargetSize(Size value,
            PropertyChangedSource source)
        {
            // Grab the old value
            Size oldValue = p_minTargetSize;
            // Set the new value
            p_minTargetSize = value;
            // Check to see if the value has changed
            if (oldValue != p_minTargetSize)
            {
                // Update the positioning
                if (p_targetPosMode == DropTargetPositionMode.AutoPositionLeftRight
                    || p_targetPosMode == DropTargetPositionMode.AutoPositionTopBottom)
                    _needPosition = true;
                // Invoke the proper event
                InvokeMinTargetSizeChanged(source);
            }
        }
        /// <summary>
        /// Sets the ShowOnMouseOver property without calling a property change
        /// set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetShowOnMouseOver(bool value,
            PropertyChangedSource source)
        {
            // Grab the old value
            bool oldValue = p_showOnMouseOver;
            // Set the new value
            p_showOnMouseOver = value;
            // Check to see if the value has changed
            if (oldValue != p_showOnMouseOver)
                // Invoke the proper event
                InvokeShowOnMouseOverChanged(source);
        }
        /// <summary>
        /// Sets the AutoHide property without calling a property change
        /// set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetAutoHide(bool value,
            PropertyChangedSource source)
        {
            // Grab the old value
            bool oldValue = p_autoHide;
            // Set the new value
            p_autoHide = value;
            // Check to see if the value has changed
            if (oldValue != p_autoHide)
                // Invoke the proper event
                InvokeAutoHideChanged(source);
        }
        /// <summary>
        /// Sets the TargetClickedHide property without calling a property
        /// change set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetTargetClickedHide(bool value,
            PropertyChangedSource source)
        {
            // Grab the old value
            bool oldValue = p_targetClickedHide;
            // Set the new value
            p_targetClickedHide = value;
            // Check to see if the value has changed
            if (oldValue != p_targetClickedHide)
                // Invoke the proper event
                InvokeTargetClickedHideChanged(source);
        }
        /// <summary>
        /// Sets the HideTargetWhenDisabled property without calling a property
        /// change set event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetHideTargetWhenDisabled(bool value,
            PropertyChangedSource source)
        {
            // Grab the old value
            bool oldValue = p_hideTargetWhenDisabled;
            // Set the new value
            p_hideTargetWhenDisabled = value;
            // Check to see if the value has changed
            if (oldValue != p_hideTargetWhenDisabled)
                // Invoke the proper event
                InvokeHideTargetWhenDisabledChanged(source);
        }
        /// <summary>
        /// Sets the Target property without calling a property change set
        /// event.
        /// </summary>
        /// <param name="value">The value to set it to.</param>
        /// <param name="source">The source of the event.</param>
        protected void SetTarget(TTarget value,
            PropertyChangedSource source)
        {
            // Grab the old value
            TTarget oldValue = p_target;
            // Set the new value
            p_target = value;
            // Check to see if the value has changed
            if (!ReferenceEquals(oldValue, p_target))
            {
                // Invoke the proper event
                InvokeTargetChanged(source);

                // Tell it to position also
                if (TargetPositionMode != DropTargetPositionMode.None)
                    _needPosition = true;

                // Check for old value
                if (oldValue != null)
                    OnOldTargetRemoved(oldValue);
                // Check for new value
                if (p_target != null)
                    OnNewTargetAdded(p_target);
            }
        }
        /// <summary>
        /// This method is called when an old target has been removed from this
        /// control. It is used to disconnect events that the drop button has
        /// subscribed to.
        /// </summary>
        /// <param name="oldTarget">The target that was removed.</param>
        protected virtual void OnOldTargetRemoved(TTarget oldTarget)
        {
            // The handler is unsubscribed so that a detached target no longer forces repositioning
            // of this button.
            oldTarget.PositionChanged -= OnPositionForced;
        }
        /// <summary>
        /// This method is called when a new target has been added to this
        /// control. It is used to connect events that the drop button needs
        /// subscribed to.
        /// </summary>
        /// <param name="newTarget">The new target that was added.</param>
        protected virtual void OnNewTargetAdded(TTarget newTarget)
        {
            // Make sure the new target will be hidden
            newTarget.Visible = false;
            // Make sure it is resize/repositioned appropriately
            newTarget.PositionChanged += OnPositionForced;
        }
        #endregion
    }
}
