using System;
using System.Drawing;
using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Gui
{
    /// <summary>
    /// A simple GUI element.
    /// </summary>
    public class Control: IGui, IDroppable, IArrangeable, IToolTipTarget
    {
        /// <summary>
        /// Creates a new GUI with default settings and no parent.
        /// </summary>
        public Control(): this(ControlSettings.Default) {}

        /// <summary>
        /// Creates a new GUI with the given settings and no parent.
        /// </summary>
        /// <param name="settings">The settings to use.</param>
        public Control(ControlSettings settings)
        {
            // A new control starts as Normal, so its first hover raises MouseEnter.
            InputState = InputState.Normal;
            // A null settings object is rejected, because border sizes and appearances are read
            // from Settings without checks.
            if (settings == null) {throw new ArgumentNullException("settings");}
            Settings = settings;
        }

        /// <summary>
        /// Throws an ArgumentNullException if the given object is null, otherwise returns it.
        /// </summary>
        protected static T ThrowIfNull<T>(T obj, string paramName) where T : class
        {
            // The object is returned unchanged, so the check can be used inline in an assignment
            // or in an argument to a base constructor.
            if (obj == null) {throw new ArgumentNullException(paramName);}
            return obj;
        }

        /// <summary>
        /// Fires off before input method, before any input has been loaded.
        /// </summary>
        public event EventHandler<EventArgs> BeforeInput;

        /// <summary>
        /// Fires off after input method, after all the input has been loaded.
        /// </summary>
        public event EventHandler<EventArgs> AfterInput;

        /// <summary>
        /// Fires off before drawing, before anything is loaded.
        /// </summary>
        public event EventHandler<EventArgs> BeforeDraw;

        /// <summary>
        /// Fires off after drawing, after all the drawing is queued to and has been loaded onto the Display.
        /// </summary>
        public event EventHandler<EventArgs> AfterDraw;

        /// <summary>
        /// Fires off before the OutOfView method, before anything is loaded.
        /// </summary>
        public event EventHandler<EventArgs> BeforeOutOfView;

        /// <summary>
        /// Fires off after the OutOfView method, after all the things are loaded.
        /// </summary>
        public event EventHandler<EventArgs> AfterOutOfView;

        /// <summary>
        /// Fires if the mouse is over this GUI.
        /// </summary>
        public event EventHandler<EventArgs> MouseOver;

        /// <summary>
        /// Fires when the mouse enters this GUI.
        /// </summary>
        public event EventHandler<EventArgs> MouseEnter;

        /// <summary>
        /// Fires when the mouse leaves this GUI.
        /// </summary>
        public event EventHandler<EventArgs> MouseLeave;

        /// <summary>
        /// Fires if the mouse button is down over the GUI.
        /// </summary>
        public event EventHandler<EventArgs> MouseDown;

        /// <summary>
        /// Fires if the mouse button is pressed over the GUI.
        /// </summary>
        public event EventHandler<EventArgs> MousePressed;

        /// <summary>
        /// Fires if the mouse button is released over the GUI.
        /// </summary>
        public event EventHandler<EventArgs> MouseReleased;

        /// <summary>
        /// Fires if this GUI's name changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> NameChanged;

        /// <summary>
        /// Fires if this GUI's parent changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ParentChanged;

        /// <summary>
        /// Fires if the position of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> PositionChanged;

        /// <summary>
        /// Fires if the location of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> LocationChanged;

        /// <summary>
        /// Fires if the size of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> SizeChanged;

        /// <summary>
        /// Fires if this GUI's enabled state changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> EnabledChanged;

        /// <summary>
        /// Fires if the visibility of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> VisibleChanged;

        /// <summary>
        /// Fires if the input transparency of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> InputTransparentChanged;

        /// <summary>
        /// Fires if the static attribute of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> StaticChanged;

        /// <summary>
        /// Fires if the draw flags of this GUI change.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> DrawFlagsChanged;

        /// <summary>
        /// Fires if the tooltip of this GUI change.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ToolTipChanged;

        /// <summary>
        /// Fires if the tooltip text of this GUI change.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ToolTipTextChanged;

        /// <summary>
        /// Fires if the disabled tooltip text of this GUI change.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> DisabledToolTipTextChanged;

        /// <summary>
        /// Fires if the dock mode of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> DockModeChanged;

        /// <summary>
        /// Fires if the position mode of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> PositionModeChanged;

        /// <summary>
        /// Fires if any sprite has changed.
        /// </summary>
        public event EventHandler<StateSpriteChangedEventArgs> SpriteChanged;

        /// <summary>
        /// Fires if the sprite size mode of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> SpriteSizeModeChanged;

        /// <summary>
        /// Fires if the GUI renderer of this GUI changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> GuiRendererChanged;

        /// <summary>
        /// Invokes the <see cref="BeforeInput"/> event.
        /// </summary>
        private void InvokeBeforeInput()
        {
            if (BeforeInput != null) {BeforeInput(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="AfterInput"/> event.
        /// </summary>
        private void InvokeAfterInput()
        {
            if (AfterInput != null) {AfterInput(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="BeforeDraw"/> event.
        /// </summary>
        private void InvokeBeforeDraw()
        {
            if (BeforeDraw != null) {BeforeDraw(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="AfterDraw"/> event.
        /// </summary>
        private void InvokeAfterDraw()
        {
            if (AfterDraw != null) {AfterDraw(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="BeforeOutOfView"/> event.
        /// </summary>
        private void InvokeBeforeOutOfView()
        {
            if (BeforeOutOfView != null) {BeforeOutOfView(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="AfterOutOfView"/> event.
        /// </summary>
        private void InvokeAfterOutOfView()
        {
            if (AfterOutOfView != null) {AfterOutOfView(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="MouseOver"/> event.
        /// </summary>
        protected void InvokeMouseOver()
        {
            // The tooltip is retargeted before handlers run, so a MouseOver handler can change the
            // target or text again.
            if (ToolTip != null)
            {
                ToolTip.SetTipTarget(this);
            }
            if (MouseOver != null) {MouseOver(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="MouseEnter"/> event.
        /// </summary>
        protected void InvokeMouseEnter()
        {
            if (MouseEnter != null) {MouseEnter(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="MouseLeave"/> event.
        /// </summary>
        protected void InvokeMouseLeave()
        {
            if (MouseLeave != null) {MouseLeave(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="MouseDown"/> event.
        /// </summary>
        protected void InvokeMouseDown()
        {
            if (MouseDown != null) {MouseDown(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="MousePressed"/> event.
        /// </summary>
        protected void InvokeMousePressed()
        {
            if (MousePressed != null) {MousePressed(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="MouseReleased"/> event.
        /// </summary>
        protected void InvokeMouseReleased()
        {
            if (MouseReleased != null) {MouseReleased(this, EventArgs.Empty);}
        }

        /// <summary>
        /// Invokes the <see cref="NameChanged"/> event.
        /// </summary>
        private void InvokeNameChanged(PropertyChangedSource source)
        {
            if (NameChanged != null) {NameChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="ParentChanged"/> event.
        /// </summary>
        private void InvokeParentChanged(PropertyChangedSource source)
        {
            if (ParentChanged != null) {ParentChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="PositionChanged"/> event.
        /// </summary>
        private void InvokePositionChanged(PropertyChangedSource source)
        {
            if (PositionChanged != null) {PositionChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="LocationChanged"/> event.
        /// </summary>
        private void InvokeLocationChanged(PropertyChangedSource source)
        {
            if (LocationChanged != null) {LocationChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="SizeChanged"/> event.
        /// </summary>
        private void InvokeSizeChanged(PropertyChangedSource source)
        {
            if (SizeChanged != null) {SizeChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="EnabledChanged"/> event.
        /// </summary>
        private void InvokeEnabledChanged(PropertyChangedSource source)
        {
            if (EnabledChanged != null) {EnabledChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="VisibleChanged"/> event.
        /// </summary>
        private void InvokeVisibleChanged(PropertyChangedSource source)
        {
            if (VisibleChanged != null) {VisibleChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="InputTransparentChanged"/> event.
        /// </summary>
        private void InvokeInputTransparentChanged(PropertyChangedSource source)
        {
            if (InputTransparentChanged != null) {InputTransparentChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="StaticChanged"/> event.
        /// </summary>
        private void InvokeStaticChanged(PropertyChangedSource source)
        {
            if (StaticChanged != null) {StaticChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="DrawFlagsChanged"/> event.
        /// </summary>
        private void InvokeDrawFlagsChanged(PropertyChangedSource source)
        {
            if (DrawFlagsChanged != null) {DrawFlagsChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="ToolTipChanged"/> event.
        /// </summary>
        private void InvokeToolTipChanged(PropertyChangedSource source)
        {
            if (ToolTipChanged != null) {ToolTipChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="ToolTipTextChanged"/> event.
        /// </summary>
        private void InvokeToolTipTextChanged(PropertyChangedSource source)
        {
            if (ToolTipTextChanged != null) {ToolTipTextChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="DisabledToolTipTextChanged"/> event.
        /// </summary>
        private void InvokeDisabledToolTipTextChanged(PropertyChangedSource source)
        {
            if (DisabledToolTipTextChanged != null) {DisabledToolTipTextChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="DockModeChanged"/> event.
        /// </summary>
        private void InvokeDockModeChanged(PropertyChangedSource source)
        {
            if (DockModeChanged != null) {DockModeChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="PositionModeChanged"/> event.
        /// </summary>
        private void InvokePositionModeChanged(PropertyChangedSource source)
        {
            if (PositionModeChanged != null) {PositionModeChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="SpriteChanged"/> event.
        /// </summary>
        private void InvokeSpriteChanged(PropertyChangedSource source, InputState inputState)
        {
            if (SpriteChanged != null) {SpriteChanged(this, new StateSpriteChangedEventArgs(source, inputState));}
        }

        /// <summary>
        /// Invokes the <see cref="SpriteSizeModeChanged"/> event.
        /// </summary>
        private void InvokeSpriteSizeModeChanged(PropertyChangedSource source)
        {
            if (SpriteSizeModeChanged != null) {SpriteSizeModeChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// Invokes the <see cref="GuiRendererChanged"/> event.
        /// </summary>
        private void InvokeGuiRendererChanged(PropertyChangedSource source)
        {
            if (GuiRendererChanged != null) {GuiRendererChanged(this, new PropertyChangedEventArgs(source));}
        }

        /// <summary>
        /// The default gui renderer.
        /// </summary>
        public static IGuiRenderer DefaultGuiRenderer = PlainGuiRenderer.Instance;

        /// <summary>
        /// The parent. Null if there's no parent.
        /// </summary>
        public IParent Parent { get; private set; }

        /// <summary>
        /// Not to be used.
        /// </summary>
        public IParent SettableParent
        {
            get {return Parent;}
            set
            {
                // A parent may be assigned only while none is set, or cleared to null. Moving a
                // control to a new parent requires clearing the old one first.
                if (Parent == null || value == null)
                {
                    SetParent(value, PropertyChangedSource.API);
                }
                else
                {
                    throw new System.InvalidOperationException("If a Control's parent is not null then it may only be set to null.");
                }
            }
        }

        /// <summary>
        /// A hidden control never counts as having reacted, even if _reacted is still set from an
        /// earlier frame.
        /// </summary>
        public bool Reacted {get {return _reacted && Visible;}}

        bool _reacted;

        /// <summary>
        /// If true then AutoPosition is called before any draw or mouse event in Position.
        /// This is just an optimization, layouts that aren't auto-positionable don't have to be recalculated every frame.
        /// </summary>
        bool _needAutoPosition;

        string p_name;
        /// <summary>
        /// A user-specified name for the GUI. Not used internally.
        /// </summary>
        [Serial, Optional]
        public string Name
        {
            get {return p_name;}
            set {SetName(value, PropertyChangedSource.API);}
        }

        /// <summary>
        /// Optional strings assotiated with this control.
        /// </summary>
        [Serial, Optional]
        public string[] Attributes {get; set;}

        IntRect p_position = IntRect.Zero;
        /// <summary>
        /// The rectangle that defines the GUI's size and position on screen.
        /// </summary>
        [Serial, Optional]
        public IntRect Position
        {
            get
            {
                // The auto-position is computed lazily on the first read after
                // SetNeedAutoPosition. Layouts that never request it skip the work each frame.
                if (_needAutoPosition)
                {
                    // The flag is cleared before AutoPosition runs. Any read of Position from
                    // inside AutoPosition or a change handler then returns the stored rectangle
                    // instead of recursing.
                    _needAutoPosition = false;
                    var pos = p_position;
                    AutoPosition(ref pos);
                    // This goes through SetPosition with the Auto source rather than the public
                    // setter, so listeners can tell layout moves apart from API moves.
                    SetPosition(pos, PropertyChangedSource.Auto);
                    _needAutoPosition = false; // Set it again because the previous one might be overridden by SetPosition
                    return p_position;
                }
                else
                {
                    return p_position;
                }
            }
            set {SetPosition(value, PropertyChangedSource.API);}
        }

        /// <summary>
        /// Sets the position of the GUI without setting the PositionMode to none.
        /// </summary>
        IntRect IArrangeable.Position
        {
            get {return Position;}
            // Layout code writes here with the Auto source. Plain API writes to Position use the
            // API source, so handlers can distinguish the two.
            set {SetPosition(value, PropertyChangedSource.Auto);}
        }

        /// <summary>
        /// The location (top-left corner) of the GUI relative to the parent.
        /// </summary>
        [Serial, Optional]
        public Point Location
        {
            get {return Position.Location;}
            set
            {
                var pos = Position;
                pos.Location = value;
                Position = pos;
            }
        }

        /// <summary>
        /// The size of the GUI.
        /// </summary>
        [Serial, Optional]
        public Size Size
        {
            get {return Position.Size;}
            set
            {
                var pos = Position;
                pos.Size = value;
                Position = pos;
            }
        }

        /// <summary>
        /// The position of the GUI without borders relative to the parent.
        /// </summary>
        [Serial, Optional]
        public IntRect InnerPosition
        {
            get {return GetInnerRect(Position, new Vector(1, 1));}
            // This is the inverse of GetInnerRect at scale 1: each visible border is added back
            // outward. With 1-pixel borders on every side, an inner rectangle of (10,10)-(30,20)
            // gives Position (9,9)-(31,21).
            set {Position = IntRect.FromEdges(value.Left - GetBorderSizeLeft(1), value.Top - GetBorderSizeTop(1), value.Right + GetBorderSizeRight(1), value.Bottom + GetBorderSizeBottom(1));}
        }

        /// <summary>
        /// The location of the GUI without borders relative to the parent.
        /// </summary>
        [Serial, Optional]
        public Point InnerLocation
        {
            get {return InnerPosition.Location;}
            set
            {
                var pos = InnerPosition;
                pos.Location = value;
                InnerPosition = pos;
            }
        }

        /// <summary>
        /// The inner size of the GUI without borders.
        /// </summary>
        [Serial, Optional]
        public Size InnerSize
        {
            get {return InnerPosition.Size;}
            set
            {
                var pos = InnerPosition;
                pos.Size = value;
                InnerPosition = pos;
            }
        }

        /// <summary>
        /// The position of the GUI absolute with borders.
        /// </summary>
        [Serial, Optional]
        public IntRect AbsolutePosition
        {
            get
            {
                // AbsolutePosition and the other absolute members need a parent, because the
                // offset comes from Parent.GetAbsoluteChildOffset.
                var offset = Parent.GetAbsoluteChildOffset(this);
                return new IntRect(Position.X + offset.X, Position.Y + offset.Y, Position.Width, Position.Height);
            }
            set
            {
                var offset = Parent.GetAbsoluteChildOffset(this);
                Position = new IntRect(value.X - offset.X, value.Y - offset.Y, value.Width, value.Height);
            }
        }

        /// <summary>
        /// The absolute location (top-left corner) of the GUI relative.
        /// </summary>
        [Serial, Optional]
        public Point AbsoluteLocation
        {
            get
            {
                var offset = Parent.GetAbsoluteChildOffset(this);
                return new Point(Position.X + offset.X, Position.Y + offset.Y);
            }
            set
            {
                var offset = Parent.GetAbsoluteChildOffset(this);
                var pos = Position;
                Position = new IntRect(value.X - offset.X, value.Y - offset.Y, pos.Width, pos.Height);
            }
        }

        /// <summary>
        /// The absoulte position without borders.
        /// </summary>
        [Serial, Optional]
        public IntRect AbsoluteInnerPosition
        {
            get
            {
                var pos = AbsolutePosition;
                return GetInnerRect(pos, new Vector(1, 1));
            }
            set {AbsolutePosition = IntRect.FromEdges(value.Left - GetBorderSizeLeft(1), value.Top - GetBorderSizeTop(1), value.Right + GetBorderSizeRight(1), value.Bottom + GetBorderSizeBottom(1));}
        }

        /// <summary>
        /// The absolute location (top-left corner) of the GUI without borders.
        /// </summary>
        [Serial, Optional]
        public Point AbsoluteInnerLocation
        {
            get
            {
                var loc = AbsoluteLocation;
                return GetInnerLoc(loc, new Vector(1, 1));
            }
            // Only the left and top borders affect the location. For example, with a 1-pixel left
            // and top border, an inner location of (5,5) puts the outer corner at (4,4).
            set {AbsoluteLocation = new Point(value.X - GetBorderSizeLeft(1), value.Y - GetBorderSizeTop(1));}
        }

        /// <summary>
        /// Returns the zone shouldn't be covered.
        /// </summary>
        IntRect IDroppable.AutoHideZone {get {return GetAutoHideZone();}}

        bool p_enabled = true;
        /// <summary>
        /// True if the GUI is enabled.
        /// </summary>
        [Serial, Optional]
        public bool Enabled
        {
            get {return p_enabled;}
            set {SetEnabled(value, PropertyChangedSource.API);}
        }

        bool p_visible = true;
        /// <summary>
        /// True if the GUI is visible.
        /// </summary>
        [Serial, Optional]
        public bool Visible
        {
            get {return p_visible;}
            set {SetVisible(value, PropertyChangedSource.API);}
        }

        bool p_inputTransparent;
        /// <summary>
        /// Determines whether to react to the mouse hovering over this control or not.
        /// </summary>
        [Serial, Optional]
        public bool InputTransparent
        {
            get {return p_inputTransparent;}
            set {SetInputTransparent(value, PropertyChangedSource.API);}
        }

        /// <summary>
        /// True if it should be drawn as static.
        /// </summary>
        bool p_drawStatic;
        [Serial, Optional]
        public bool Static
        {
            get {return p_drawStatic;}
            set {SetStatic(value, PropertyChangedSource.API);}
        }

        DrawFlags p_drawFlags = DrawFlags.All;
        /// <summary>
        /// Determines which side draws its borders.
        /// </summary>
        [Serial, Optional]
        public DrawFlags DrawFlags
        {
            get {return p_drawFlags;}
            set {SetDrawFlags(value, PropertyChangedSource.API);}
        }

        /// <summary>
        /// The tool tip that this object shows when moused over.
        /// </summary>
        IToolTip p_toolTip;
        public IToolTip ToolTip
        {
            get { return p_toolTip; }
            set { SetToolTip(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The text appereing on the ToolTip of this object.
        /// </summary>
        string p_toolTipText;
        [Serial, Optional]
        public string ToolTipText
        {
            get { return p_toolTipText; }
            set { SetToolTipText(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The text appearing in the tooltip when this Control is disabled.
        /// </summary>
        string p_disabledToolTipText;
        [Serial, Optional]
        public string DisabledToolTipText
        {
            get { return p_disabledToolTipText; }
            set { SetDisabledToolTipText(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Returns the TT text based on teh mouse state.
        /// </summary>
        string IToolTipTarget.ToolTipText
        {
            get 
            {
                // The normal tooltip text shows for Over and Down, the disabled text only for
                // Disabled, and an empty string otherwise.
                if (this.InputState == InputState.Over || this.InputState == InputState.Down)
                {
                    return ToolTipText;
                }
                else if (this.InputState == InputState.Disabled)
                {
                    return DisabledToolTipText;
                }
                return "";
            }
        }

        /// <summary>
        /// The dock mode used to place the control in a layout.
        /// </summary>
        DockMode p_dockMode;
        [Serial, Optional]
        public DockMode DockMode
        {
            get { return p_dockMode; }
            set { SetDockMode(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// How the position of the GUI is set.
        /// </summary>
        PositionMode p_positionMode;
        [Serial, Optional]
        public PositionMode PositionMode
        {
            get { return p_positionMode; }
            set { SetPositionMode(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The texture or sprite that is displayed when the control is in the "None" state.
        /// </summary>
        ISprite p_stateNoneSprite;
        [Serial, Optional]
        public ISprite StateNoneSprite
        {
            get { return p_stateNoneSprite; }
            set { SetStateSprite(value, InputState.Normal, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The texture or sprite that is displayed when the control is in the "Over" state.
        /// </summary>
        ISprite p_stateOverSprite;
        [Serial, Optional]
        public ISprite StateOverSprite
        {
            get { return p_stateOverSprite; }
            set { SetStateSprite(value, InputState.Over, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The texture or sprite that is displayed when the control is in the "Down" state.
        /// </summary>
        ISprite p_stateDownSprite;
        [Serial, Optional]
        public ISprite StateDownSprite
        {
            get { return p_stateDownSprite; }
            set { SetStateSprite(value, InputState.Down, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The texture or sprite that is displayed when the control is in the "Disabled" state.
        /// </summary>
        ISprite p_stateDisabledSprite;
        [Serial, Optional]
        public ISprite StateDisabledSprite
        {
            get { return p_stateDisabledSprite; }
            set { SetStateSprite(value, InputState.Disabled, PropertyChangedSource.API); }
        }

        SpriteSizeMode p_SpriteSizeMode = SpriteSizeMode.Stretch;
        /// <summary>
        /// Determines how a sprite is scaled when it's set to a position.
        /// </summary>
        [Serial, Optional]
        public SpriteSizeMode SpriteSizeMode
        {
            get { return p_SpriteSizeMode; }
            set { SetSpriteSizeMode(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The renderer is read from DefaultGuiRenderer when the control is created. Changing the
        /// static later affects only controls created afterwards.
        /// </summary>
        IGuiRenderer p_guiRenderer = DefaultGuiRenderer;
        /// <summary>
        /// The IGuiRenderer to use for drawing the GUI's sprites, if any.
        /// </summary>
        [Serial, Optional]
        public IGuiRenderer GuiRenderer
        {
            get { return p_guiRenderer; }
            set { SetGuiRenderer(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The GUI's settings.
        /// </summary>
        [Serial(Read = false)]
        public ControlSettings Settings { get; private set; }

        /// <summary>
        /// The state of the mouse pointer with respect to this GUI.
        /// </summary>
        public InputState InputState { get; private set; }

        /// <summary>
        /// Loads input and handles the GUI logic.
        /// </summary>
        public virtual void Input(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, double volume)
        {
            if (Visible)
            {
                InvokeBeforeInput();

                // Both rectangles are in absolute coordinates multiplied by the display scale. The
                // mouse location is compared against these scaled values, not the unscaled layout.
                var innerScaled = Scaling.Scaled(AbsoluteInnerPosition, scale);
                var scaled = Scaling.Scaled(AbsolutePosition, scale);

                InputState s;
                // The state is written through out parameters and only assigned afterwards. During
                // UpdateState, this.InputState still holds the previous frame's value, which the
                // transition checks rely on.
                UpdateState(mouse, kb, clock, cm, squawker, scale, scaled, innerScaled, volume, out s, out _reacted);
                InputState = s;

                InvokeAfterInput();
            }
            else
            {
                // Hidden controls are reset to Normal and unreacted. When a control becomes
                // visible again it starts from Normal, so the enter and press edges are detected
                // afresh.
                _reacted = false;
                InputState = InputState.Normal;
            }
        }

        /// <summary>
        /// Draws the GUI.
        /// </summary>
        public virtual void Draw(Display dis, Clock clock, Vector scale)
        {
            if (Visible)
            {
                InvokeBeforeDraw();

                var innerScaled = Scaling.Scaled(AbsoluteInnerPosition, scale);
                var scaled = Scaling.Scaled(AbsolutePosition, scale);

                Draw(dis, clock, scale, scaled, innerScaled);

                InvokeAfterDraw();
            }
        }

        /// <summary>
        /// Handles the GUI when it's out of view.
        /// </summary>
        public virtual void OutOfView(Display dis, Clock clock, Vector scale)
        {
            if (Visible)
            {
                InvokeBeforeOutOfView();

                HandleOutOfView(dis, clock, scale);

                InvokeAfterOutOfView();
            }
        }

        /// <summary>
        /// Called by the parent to auto position the control.
        /// </summary>
        void IArrangeable.DoPosition(IntRect bounds)
        {
            var size = this.Size;
            // Every mode except Fill keeps the current size and moves only the location. Centred
            // offsets use integer division, so an odd leftover pixel goes to the right or bottom.
            // For example, bounds 0..101 with width 50 gives x = 25.
            switch (this.PositionMode)
            {
                case PositionMode.Fill:
                    // Fill sets Position through the public setter, so these changes report the
                    // API source rather than Auto.
                    Position = bounds;
                    break;
                case PositionMode.TopLeft:
                    Location = new Point(bounds.Left, bounds.Top);
                    break;
                case PositionMode.Top:
                    Location = new Point(bounds.Left + (bounds.Width - size.Width) / 2, bounds.Top);
                    break;
                case PositionMode.TopRight:
                    Location = new Point(bounds.Right - size.Width, bounds.Top);
                    break;
                case PositionMode.Left:
                    Location = new Point(bounds.Left, bounds.Top + (bounds.Height - size.Height) / 2);
                    break;
                case PositionMode.Center:
                    Location = new Point(bounds.Left + (bounds.Width - size.Width) / 2, bounds.Top + (bounds.Height - size.Height) / 2);
                    break;
                case PositionMode.Right:
                    Location = new Point(bounds.Right - size.Width, bounds.Top + (bounds.Height - size.Height) / 2);
                    break;
                case PositionMode.BottomLeft:
                    Location = new Point(bounds.Left, bounds.Bottom - size.Height);
                    break;
                case PositionMode.Bottom:
                    Location = new Point(bounds.Left + (bounds.Width - size.Width) / 2, bounds.Bottom - size.Height);
                    break;
                case PositionMode.BottomRight:
                    Location = new Point(bounds.Right - size.Width, bounds.Bottom - size.Height);
                    break;
                case PositionMode.None:
                    // None leaves the control exactly where it is.
                    return;
                default:
                    throw new NotSupportedException("Unknown PositionMode '" + this.PositionMode + "'.");
            }
        }

        /// <summary>
        /// Assigns a sprite to all states.
        /// </summary>
        public void SetAllStateSprites(ISprite sprite)
        {
            StateNoneSprite = sprite;
            StateOverSprite = sprite;
            StateDownSprite = sprite;
            StateDisabledSprite = sprite;
        }

        /// <summary>
        /// Gets the left border size to draw.
        /// </summary>
        protected int GetBorderSizeLeft(double scale)
        {
            if ((DrawFlags & DrawFlags.Left) != 0)
            {
                // A border counts only when its side is enabled in DrawFlags. The scaled size is
                // truncated toward zero, so a 3-pixel border at scale 1.5 gives 4, and a 1-pixel
                // border at scale 0.5 gives 0.
                return (int)(Settings.Borders.SizeLeft * scale);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the right border size to draw.
        /// </summary>
        protected int GetBorderSizeRight(double scale)
        {
            if ((DrawFlags & DrawFlags.Right) != 0)
            {
                return (int)(Settings.Borders.SizeRight * scale);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the top border size to draw.
        /// </summary>
        protected int GetBorderSizeTop(double scale)
        {
            if ((DrawFlags & DrawFlags.Top) != 0)
            {
                return (int)(Settings.Borders.SizeTop * scale);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the bottom border size to draw.
        /// </summary>
        protected int GetBorderSizeBottom(double scale)
        {
            if ((DrawFlags & DrawFlags.Bottom) != 0)
            {
                return (int)(Settings.Borders.SizeBottom * scale);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the inner rect of a position.
        /// </summary>
        protected IntRect GetInnerRect(IntRect pos, Vector scale)
        {
            // The inner rectangle shrinks by each enabled border at the given scale. A 100x50
            // rectangle with 1-pixel borders at scale 1 gives 98x48.
            return IntRect.FromEdges(pos.Left + GetBorderSizeLeft(scale.X), pos.Top + GetBorderSizeTop(scale.Y), pos.Right - GetBorderSizeRight(scale.X), pos.Bottom - GetBorderSizeBottom(scale.Y));
        }

        /// <summary>
        /// Gets the inner location of a position.
        /// </summary>
        protected Point GetInnerLoc(Point p, Vector scale)
        {
            return new Point(p.X + GetBorderSizeLeft(scale.X), p.Y + GetBorderSizeTop(scale.Y));
        }

        /// <summary>
        /// Returns the zone that shouldn't be covered.
        /// </summary>
        protected virtual IntRect GetAutoHideZone()
        {
            return AbsoluteInnerPosition;
        }

        /// <summary>
        /// Returns the current appearance based on InputState and Static.
        /// </summary>
        protected virtual GuiAppearanceSettings GetCurAppearance()
        {
            // A static control always looks Normal unless it is Disabled, so hover and press give
            // no visual feedback.
            if (Static)
            {
                switch (this.InputState)
                {
                    case InputState.Normal:
                    case InputState.Over:
                    case InputState.Down:
                        return Settings.StateNoneAppearance;
                    case InputState.Disabled:
                        return Settings.StateDisabledAppearance;
                    default:
                        throw new NotSupportedException("Unknown input state '" + this.InputState + "'.");
                }
            }
            else
            {
                switch (this.InputState)
                {
                    case InputState.Normal: return Settings.StateNoneAppearance;
                    case InputState.Over: return Settings.StateOverAppearance;
                    case InputState.Down: return Settings.StateDownAppearance;
                    case InputState.Disabled: return Settings.StateDisabledAppearance;
                    default: throw new NotSupportedException("Unknown input state '" + this.InputState + "'.");
                }
            }
        }

        /// <summary>
        /// Returns the current sprite based on InputState and Static.
        /// </summary>
        protected virtual ISprite GetCurSprite()
        {
            if (Static)
            {
                switch (this.InputState)
                {
                    case InputState.Normal:
                    case InputState.Over:
                    case InputState.Down:
                        return StateNoneSprite;
                    case InputState.Disabled:
                        return StateDisabledSprite;
                    default:
                        throw new NotSupportedException("Unknown input state '" + this.InputState + "'.");
                }
            }
            else
            {
                switch (this.InputState)
                {
                    case InputState.Normal: return StateNoneSprite;
                    case InputState.Over: return StateOverSprite;
                    case InputState.Down: return StateDownSprite;
                    case InputState.Disabled: return StateDisabledSprite;
                    default: throw new NotSupportedException("Unknown input state '" + this.InputState + "'.");
                }
            }
        }

        /// <summary>
        /// Updates the GUI input state.
        /// </summary>
        protected virtual void UpdateState(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, double volume, out InputState inputState, out bool reacted)
        {
            var oldState = this.InputState;
            // Parent is dereferenced without a check, so UpdateState needs a parent to be set
            // before input runs.
            var parentState = Parent.GetClientInputState(this);
            // The order of these checks sets the priority. A control that is hidden or disabled is
            // always Disabled. Next the parent's client state wins, then another child's reaction,
            // then the mouse itself.
            if (!Visible || !Enabled) {inputState = InputState.Disabled;}
            else if (parentState == InputState.Normal) {inputState = InputState.Normal;}
            else if (parentState == InputState.Disabled) {inputState = InputState.Disabled;}
            else if (Parent.CheckChildReacted(this)) {inputState = InputState.Normal; Parent.CheckChildReacted(this);}
            else if (mouse == null) {inputState = InputState.Normal;}
            else if (mouse.ButtonIsDown(MouseButton.Left) && (oldState == InputState.Normal || oldState == InputState.Disabled)) {inputState = InputState.Normal;}
            else if (pos.Contains(mouse.Location)) {inputState = mouse.ButtonIsDown(MouseButton.Left) ? InputState.Down : InputState.Over;}
            else {inputState = InputState.Normal;}
            // An input-transparent control can still be Over or Down and raise its mouse events,
            // but it never reports that it reacted. This lets controls underneath it treat the
            // mouse as free.
            if (!InputTransparent && (inputState == InputState.Over || inputState == InputState.Down)) {reacted = true;}
            else {reacted = false;}

            // MouseOver fires every frame while hovered or pressed, not only on entry, and it also
            // retargets the tooltip on each of those frames.
            if (inputState == InputState.Over || inputState == InputState.Down) {InvokeMouseOver();}
            if (inputState == InputState.Down) {InvokeMouseDown();}
            // Enter is raised only on the step from Normal or Disabled to Over. A jump straight to
            // Down does not raise Enter.
            if (inputState == InputState.Over && (oldState == InputState.Normal || oldState == InputState.Disabled)) {InvokeMouseEnter();}
            // Leave is raised only when leaving Over. Going from Down straight to Normal or
            // Disabled raises no Leave.
            if ((inputState == InputState.Normal || inputState == InputState.Disabled) && oldState == InputState.Over) {InvokeMouseLeave();}
            // Pressed and Released are edge events between Over and Down, so each fires once per
            // transition, while MouseDown repeats every frame the button is held.
            if (inputState == InputState.Down && oldState == InputState.Over) {InvokeMousePressed();}
            if (inputState == InputState.Over && oldState == InputState.Down) {InvokeMouseReleased();}
            // A disabled control does not get MouseOver, so the tooltip is pointed at it here
            // instead, but only when there is disabled tooltip text to show and the mouse is
            // inside the full bordered rectangle.
            if (mouse!= null && ToolTip != null && DisabledToolTipText != null && inputState == InputState.Disabled && Visible && pos.Contains(mouse.Location))
            {
                ToolTip.SetTipTarget(this);
            }
        }

        /// <summary>
        /// Draws the GUI.
        /// </summary>
        protected virtual void Draw(Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos)
        {
            Draw(dis, GetCurSprite(), GetCurAppearance(), scale, pos, innerPos);
        }

        /// <summary>
        /// Draws the GUI.
        /// </summary>
        protected virtual void Draw(Display dis, ISprite sprite, GuiAppearanceSettings appearance, Vector scale, IntRect pos, IntRect innerPos)
        {
            // Each edge and corner is drawn only when its sides are enabled. A corner needs both
            // of its adjacent sides.
            var drawLeft = (this.DrawFlags & DrawFlags.Left) != 0;
            var drawRight = (this.DrawFlags & DrawFlags.Right) != 0;
            var drawTop = (this.DrawFlags & DrawFlags.Top) != 0;
            var drawBottom = (this.DrawFlags & DrawFlags.Bottom) != 0;
            var drawCenter = (this.DrawFlags & DrawFlags.Center) != 0;

            // The tile ids number a 3x3 grid row by row, from 0 at top-left to 8 at bottom-right,
            // with 4 as the centre. The renderer receives the id to tell the pieces apart.
            if (drawLeft && drawTop) {DrawTile(dis, appearance.BorderTL, scale, IntRect.FromEdges(pos.Left, pos.Top, innerPos.Left, innerPos.Top), 0);}
            if (drawTop) {DrawTile(dis, appearance.BorderTop, scale, IntRect.FromEdges(innerPos.Left, pos.Top, innerPos.Right, innerPos.Top), 1);}
            if (drawRight && drawTop) {DrawTile(dis, appearance.BorderTR, scale, IntRect.FromEdges(innerPos.Right, pos.Top, pos.Right, innerPos.Top), 2);}
            if (drawLeft) {DrawTile(dis, appearance.BorderLeft, scale, IntRect.FromEdges(pos.Left, innerPos.Top, innerPos.Left, innerPos.Bottom), 3);}
            if (drawCenter) {DrawCenter(dis, appearance.Center, scale, innerPos);}
            if (drawRight) {DrawTile(dis, appearance.BorderRight, scale, IntRect.FromEdges(innerPos.Right, innerPos.Top, pos.Right, innerPos.Bottom), 5);}
            if (drawLeft && drawBottom) {DrawTile(dis, appearance.BorderBL, scale, IntRect.FromEdges(pos.Left, innerPos.Bottom, innerPos.Left, pos.Bottom), 6);}
            if (drawBottom) {DrawTile(dis, appearance.BorderBottom, scale, IntRect.FromEdges(innerPos.Left, innerPos.Bottom, innerPos.Right, pos.Bottom), 7);}
            if (drawRight && drawBottom) {DrawTile(dis, appearance.BorderBR, scale, IntRect.FromEdges(innerPos.Right, innerPos.Bottom, pos.Right, pos.Bottom), 8);}
            // The state sprite is drawn last, on top of the centre and borders, inside the inner
            // rectangle.
            if (sprite != null) {DrawSprite(dis, sprite, scale, innerPos);}
        }

        /// <summary>
        /// Draws a center piece that fills pos.
        /// </summary>
        protected virtual void DrawCenter(Display dis, ISprite sprite, Vector scale, IntRect pos)
        {
            // The centre is drawn as tile 4 of the border grid.
            DrawTile(dis, sprite, scale, pos, 4);
        }

        /// <summary>
        /// Draws a tile in a given position to fit the position's size.
        /// </summary>
        protected virtual void DrawTile(Display dis, ISprite sprite, Vector scale, IntRect pos, int tileID)
        {
            // GuiRenderer is used without a null check, so drawing needs a renderer to be set.
            GuiRenderer.DrawSprite(dis, sprite, scale, pos, this, tileID);
        }

        /// <summary>
        /// Draws a sprite using the sprite size mode and position specified.
        /// </summary>
        protected virtual void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos)
        {
            // The centre is captured before resizing, so the None and Enlarge modes keep the
            // sprite centred on the original area.
            var center = (Vector)pos.Center;
            switch (this.SpriteSizeMode)
            {
                case SpriteSizeMode.None:
                    pos.Size = (Size)sprite.Size;
                    pos.Center = (Point)center;
                    break;
                case SpriteSizeMode.Enlarge:
                    // Enlarge fits the sprite by its smaller scale factor and keeps the aspect
                    // ratio. A 200x100 area with a 50x50 sprite gives factors 4 and 2, so the
                    // width becomes 100 and the height stays 100, centred.
                    var sxEnlarged = pos.Width / sprite.Size.X;
                    var syEnlarged = pos.Height / sprite.Size.Y;
                    if (sxEnlarged < syEnlarged)
                    {
                        pos.Height = (int)(sprite.Size.Y * sxEnlarged);
                        pos.Center = (Point)center;
                    }
                    else
                    {
                        pos.Width = (int)(sprite.Size.X * syEnlarged);
                        pos.Center = (Point)center;
                    }
                    break;
                case SpriteSizeMode.Stretch:
                    break;
            }
            // Id 12 marks the state sprite to the renderer, separate from the nine border and
            // centre tiles numbered 0 to 8.
            GuiRenderer.DrawSprite(dis, sprite, scale, pos, this, 12);
        }

        /// <summary>
        /// Handles the GUI when it's out of view.
        /// </summary>
        protected virtual void HandleOutOfView(Display dis, Clock clock, Vector scale)
        {
            // Out-of-view handling is left to the renderer, for example so it can release anything
            // it keeps for this control.
            GuiRenderer.OutOfView(this);
        }

        /// <summary>
        /// Auto-positions the contol. Only called by the parent.
        /// </summary>
        protected virtual void AutoPosition(ref IntRect pos)
        {
            // By default, do nothing.
        }

        /// <summary>
        /// Requests an auto-position before the next input or draw.
        /// </summary>
        protected void SetNeedAutoPosition()
        {
            // This takes effect the next time Position is read, which Input and Draw both do
            // through the absolute rectangles.
            _needAutoPosition = true;
        }

        protected void SetName(string value, PropertyChangedSource source)
        {
            var old = p_name;
            p_name = value;
            // Each setter stores the new value first and fires its event only when the value
            // actually differs. Assigning the same value is silent, and handlers already see the
            // new value.
            if (old != p_name) {InvokeNameChanged(source);}
        }

        protected void SetParent(IParent value, PropertyChangedSource source)
        {
            var old = Parent;
            Parent = value;
            if (old != Parent) {InvokeParentChanged(source);}
        }

        protected void SetPosition(IntRect value, PropertyChangedSource source)
        {
            var oldPos = p_position;
            p_position = value;
            // PositionChanged always fires before LocationChanged and SizeChanged. A move that
            // also resizes raises all three.
            if (oldPos != p_position)
            {
                InvokePositionChanged(source);
                if (oldPos.Location != p_position.Location)
                {
                    InvokeLocationChanged(source);
                }
                if (oldPos.Size != p_position.Size)
                {
                    InvokeSizeChanged(source);
                }
            }
        }

        protected void SetEnabled(bool value, PropertyChangedSource source)
        {
            var old = p_enabled;
            p_enabled = value;
            if (old != p_enabled) {InvokeEnabledChanged(source);}
        }

        protected void SetVisible(bool value, PropertyChangedSource source)
        {
            var old = p_visible;
            p_visible = value;
            if (old != p_visible) {InvokeVisibleChanged(source);}
        }

        protected void SetInputTransparent(bool value, PropertyChangedSource source)
        {
            var old = p_inputTransparent;
            p_inputTransparent = value;
            if (old != p_inputTransparent) {InvokeInputTransparentChanged(source);}
        }

        protected void SetStatic(bool value, PropertyChangedSource source)
        {
            var old = p_drawStatic;
            p_drawStatic = value;
            if (old != p_drawStatic) {InvokeStaticChanged(source);}
        }

        protected void SetDrawFlags(DrawFlags value, PropertyChangedSource source)
        {
            var old = p_drawFlags;
            p_drawFlags = value;
            if (old != p_drawFlags) {InvokeDrawFlagsChanged(source);}
        }

        protected void SetToolTip(IToolTip value, PropertyChangedSource source)
        {
            var old = p_toolTip;
            p_toolTip = value;
            if (old != p_toolTip) { InvokeToolTipChanged(source); }
        }

        protected void SetToolTipText(string value, PropertyChangedSource source)
        {
            var old = p_toolTipText;
            p_toolTipText = value;
            if (old != p_toolTipText) { InvokeToolTipTextChanged(source); }
        }

        protected void SetDisabledToolTipText(string value, PropertyChangedSource source)
        {
            var old = p_disabledToolTipText;
            p_disabledToolTipText = value;
            if (old != p_disabledToolTipText) { InvokeDisabledToolTipTextChanged(source); }
        }

        protected void SetDockMode(DockMode value, PropertyChangedSource source)
        {
            var old = p_dockMode;
            p_dockMode = value;
            if (old != p_dockMode) { InvokeDockModeChanged(source); }
        }

        protected void SetPositionMode(PositionMode value, PropertyChangedSource source)
        {
            var old = p_positionMode;
            p_positionMode = value;
            if (old != p_positionMode) { InvokePositionModeChanged(source); }
        }

        protected void SetStateSprite(ISprite value, InputState inputState, PropertyChangedSource source)
        {
            ISprite old;
            switch(inputState)
            {
                // The Normal state is stored in the field named for "None".
                case InputState.Normal:
                    old = p_stateNoneSprite;
                    p_stateNoneSprite = value;
                    break;
                case InputState.Over:
                    old = p_stateOverSprite;
                    p_stateOverSprite = value;
                    break;
                case InputState.Down:
                    old = p_stateDownSprite;
                    p_stateDownSprite = value;
                    break;
                case InputState.Disabled:
                    old = p_stateDisabledSprite;
                    p_stateDisabledSprite = value;
                    break;
                default:
                    throw new NotSupportedException("Unknown input state '" + inputState + "'.");
            }
            // The event carries the state whose sprite changed, so a listener can react to a
            // single state. SetAllStateSprites may raise it up to four times.
            if (old != value) {InvokeSpriteChanged(source, inputState);}
        }

        protected void SetSpriteSizeMode(SpriteSizeMode value, PropertyChangedSource source)
        {
            var old = p_SpriteSizeMode;
            p_SpriteSizeMode = value;
            if (old != p_SpriteSizeMode) { InvokeSpriteSizeModeChanged(source); }
        }

        protected void SetGuiRenderer(IGuiRenderer value, PropertyChangedSource source)
        {
            var old = p_guiRenderer;
            p_guiRenderer = value;
            if (old != p_guiRenderer) { InvokeGuiRendererChanged(source); }
        }

        /// <summary>
        /// The settings of a specific GUI.
        /// </summary>
        [AutoSerializable, DeserializeOnce]
        public class ControlSettings
        {
            /// <summary>
            /// The width of the borders.
            /// </summary>
            [Serial]
            public GuiBorderSettings Borders;

            /// <summary>
            /// The appearance when no state state is requested.
            /// </summary>
            [Serial]
            public GuiAppearanceSettings StateNoneAppearance;

            /// <summary>
            /// The appearance when the Over state is requested.
            /// </summary>
            [Serial]
            public GuiAppearanceSettings StateOverAppearance;

            /// <summary>
            /// The appearance when the Down state is requested.
            /// </summary>
            [Serial]
            public GuiAppearanceSettings StateDownAppearance;

            /// <summary>
            /// The appearance when the Disabled state is requested.
            /// </summary>
            [Serial]
            public GuiAppearanceSettings StateDisabledAppearance;

            private static ControlSettings _default;

            /// <summary>
            /// The default settings for a GUI.
            /// </summary>
            public static ControlSettings Default
            {
                get
                {
                    // The default is built once and shared by every control made with the
                    // parameterless constructor. Changing its fields changes all those controls.
                    if (_default == null)
                    {
                        // Just colors, for testing/debugging
                        var defBorder = new Sprite(null, TextureMode.Point, new IntColor(150, 150, 150), Vector.Zero, Rect.Zero);
                        var defNone = new Sprite(null, TextureMode.Point, new IntColor(127, 0, 0, 0), Vector.Zero, Rect.Zero);
                        var defMouseOver = new Sprite(null, TextureMode.Point, new IntColor(200, 200, 200), Vector.Zero, Rect.Zero);
                        var defOver = new Sprite(null, TextureMode.Point, new IntColor(127, 50, 50, 50), Vector.Zero, Rect.Zero);
                        var defDown = new Sprite(null, TextureMode.Point, new IntColor(255, 255, 255), Vector.Zero, Rect.Zero);
                        var defDownOver = new Sprite(null, TextureMode.Point, new IntColor(127, 100, 100, 100), Vector.Zero, Rect.Zero);
                        var defDisabled = new Sprite(null, TextureMode.Point, new IntColor(75, 75, 75), Vector.Zero, Rect.Zero);
                        var defDisabledCenter = new Sprite(null, TextureMode.Point, new IntColor(63, 0, 0, 0), Vector.Zero, Rect.Zero);
                        // Only set it once, to prevent losing references when the user changes the settings
                        _default = new ControlSettings
                            {
                                Borders = new GuiBorderSettings { SizeLeft = 1, SizeRight = 1, SizeTop = 1, SizeBottom = 1 },
                                StateNoneAppearance = new GuiAppearanceSettings
                                {
                                    BorderLeft = defBorder,
                                    BorderRight = defBorder,
                                    BorderTop = defBorder,
                                    BorderBottom = defBorder,
                                    BorderTL = defBorder,
                                    BorderTR = defBorder,
                                    BorderBL = defBorder,
                                    BorderBR = defBorder,
                                    Center = defNone,
                                },
                                StateOverAppearance = new GuiAppearanceSettings
                                {
                                    BorderLeft = defMouseOver,
                                    BorderRight = defMouseOver,
                                    BorderTop = defMouseOver,
                                    BorderBottom = defMouseOver,
                                    BorderTL = defMouseOver,
                                    BorderTR = defMouseOver,
                                    BorderBL = defMouseOver,
                                    BorderBR = defMouseOver,
                                    Center = defOver,
                                },
                                StateDownAppearance = new GuiAppearanceSettings
                                {
                                    BorderLeft = defDown,
                                    BorderRight = defDown,
                                    BorderTop = defDown,
                                    BorderBottom = defDown,
                                    BorderTL = defDown,
                                    BorderTR = defDown,
                                    BorderBL = defDown,
                                    BorderBR = defDown,
                                    Center = defDownOver,
                                },
                                StateDisabledAppearance = new GuiAppearanceSettings
                                {
                                    BorderLeft = defDisabled,
                                    BorderRight = defDisabled,
                                    BorderTop = defDisabled,
                                    BorderBottom = defDisabled,
                                    BorderTL = defDisabled,
                                    BorderTR = defDisabled,
                                    BorderBL = defDisabled,
                                    BorderBR = defDisabled,
                                    Center = defDisabledCenter,
                                },
                            };
                    }
                    return _default;
                }
            }

            private static ControlSettings _defaultInput;

            /// <summary>
            /// The default settings for an input control.
            /// </summary>
            public static ControlSettings DefaultInput
            {
                get
                {
                    // This is built once and shared in the same way as Default, but with white
                    // translucent centres suited to input fields.
                    if (_defaultInput == null)
                    {
                        // Just colors, for testing/debugging
                        var defBorder = new Sprite(null, TextureMode.Point, new IntColor(150, 150, 150), Vector.Zero, Rect.Zero);
                        var defCenter = new Sprite(null, TextureMode.Point, new IntColor(127, 255, 255, 255), Vector.Zero, Rect.Zero);
                        var defMouseOver = new Sprite(null, TextureMode.Point, new IntColor(200, 200, 200), Vector.Zero, Rect.Zero);
                        var defOver = new Sprite(null, TextureMode.Point, new IntColor(127, 255, 255, 255), Vector.Zero, Rect.Zero);
                        var defDown = new Sprite(null, TextureMode.Point, new IntColor(255, 255, 255), Vector.Zero, Rect.Zero);
                        var defDownOver = new Sprite(null, TextureMode.Point, new IntColor(127, 255, 255, 255), Vector.Zero, Rect.Zero);
                        var defDisabled = new Sprite(null, TextureMode.Point, new IntColor(75, 75, 75), Vector.Zero, Rect.Zero);
                        var defDisabledCenter = new Sprite(null, TextureMode.Point, new IntColor(63, 255, 255, 255), Vector.Zero, Rect.Zero);
                        // Only set it once, to prevent losing references when the user changes the settings
                        _defaultInput = new ControlSettings
                        {
                            Borders = new GuiBorderSettings { SizeLeft = 1, SizeRight = 1, SizeTop = 1, SizeBottom = 1 },
                            StateNoneAppearance = new GuiAppearanceSettings
                            {
                                BorderLeft = defBorder,
                                BorderRight = defBorder,
                                BorderTop = defBorder,
                                BorderBottom = defBorder,
                                BorderTL = defBorder,
                                BorderTR = defBorder,
                                BorderBL = defBorder,
                                BorderBR = defBorder,
                                Center = defCenter,
                            },
                            StateOverAppearance = new GuiAppearanceSettings
                            {
                                BorderLeft = defMouseOver,
                                BorderRight = defMouseOver,
                                BorderTop = defMouseOver,
                                BorderBottom = defMouseOver,
                                BorderTL = defMouseOver,
                                BorderTR = defMouseOver,
                                BorderBL = defMouseOver,
                                BorderBR = defMouseOver,
                                Center = defOver,
                            },
                            StateDownAppearance = new GuiAppearanceSettings
                            {
                                BorderLeft = defDown,
                                BorderRight = defDown,
                                BorderTop = defDown,
                                BorderBottom = defDown,
                                BorderTL = defDown,
                                BorderTR = defDown,
                                BorderBL = defDown,
                                BorderBR = defDown,
                                Center = defDownOver,
                            },
                            StateDisabledAppearance = new GuiAppearanceSettings
                            {
                                BorderLeft = defDisabled,
                                BorderRight = defDisabled,
                                BorderTop = defDisabled,
                                BorderBottom = defDisabled,
                                BorderTL = defDisabled,
                                BorderTR = defDisabled,
                                BorderBL = defDisabled,
                                BorderBR = defDisabled,
                                Center = defDisabledCenter,
                            },
                        };
                    }
                    return _defaultInput;
                }
            }
        }
    }
}
