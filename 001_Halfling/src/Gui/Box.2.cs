/*
 * Box is a container control that keeps an ordered list of child GUI elements, lays them out in
 * one of several modes (docked, self-positioned, stretched in a line, or tiled), and adds optional
 * horizontal and vertical scrollbars when the content overflows. Changes to the child list, to
 * layout properties, to the box's size, or to a child's position or visibility only set a dirty
 * flag. Input, Draw, CenterOn, ScrollTo and DoAutoSize each call Arrange first, which lays out the
 * children, fits the scrollbars to the resulting content bounds, and splits the children into
 * in-view and out-of-view lists. Input then reaches the in-view children topmost first, then the
 * scrollbars, then mouse-wheel scrolling. Drawing paints the background into the client rect, then
 * the in-view children in list order, then notifies the out-of-view ones, then draws the
 * scrollbars.
 */
namespace Halfling.Gui
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using Audio;
    using Collections;
    using Cursors;
    using Geometry.Dim2;
    using Graphics;
    using Input;
    using Serialization;
    using Timing;

    /// <summary>
    /// List order is both layout order and paint order: later entries are drawn over earlier ones
    /// and receive input before them. The two scrollbars are owned here but never stored in the
    /// child list; IParent still reports them after the children, so parenting, offsets and
    /// reaction checks treat them as extra trailing children.
    /// </summary>
    public class Box<TChild> : Control, IParent, IList<TChild>, IAutoSizeable, IBox
        where TChild : IGui
    {
        /// <summary>
        /// The list behind every IList member. It is changed only by Insert, RemoveAt, Raise, Lower
        /// and the Sort overloads; each of these sets _needArrange when it changes the contents or
        /// the order.
        /// </summary>
        private readonly List<TChild> _children = new List<TChild>();
        /// <summary>
        /// Visible IArrangeable children whose absolute rect misses the inner area.
        /// FindVisibleChildren rebuilds this list, and these children get OutOfView calls instead
        /// of Draw.
        /// </summary>
        private readonly List<TChild> _outOfViewChildren = new List<TChild>();
        /// <summary>
        /// Children that intersect the inner area, plus every child that is not IArrangeable. Input
        /// and drawing use this list, so it is only as fresh as the last Arrange or scroll.
        /// </summary>
        private readonly List<TChild> _visibleChildren = new List<TChild>();
        /// <summary>
        /// Both bars start hidden with a zero range. ArrangeScrollbars shows them, sets their range
        /// and places them in inner-area coordinates. Their Value is the scroll offset that
        /// GetRelativeChildOffset subtracts from each child.
        /// </summary>
        private readonly HorizontalScrollbar _sbh;
        private readonly VerticalScrollbar _sbv;
        /// <summary>
        /// Recomputed on each UpdateState from this box's own state and the client rect.
        /// GetClientInputState hands it to ordinary children but not to the scrollbars.
        /// </summary>
        private InputState _clientInputState;
        /// <summary>
        /// Dirty flag for layout. Only Arrange clears it, and only after a full layout pass.
        /// </summary>
        private bool _needArrange;
        private LayoutMode p_layoutMode;
        private LayoutStretchedMode p_layoutStretchedMode;
        /// <summary>
        /// Row-wise tiling from the top-left corner, with wrapping on, is the default tiled layout.
        /// </summary>
        private LayoutTiledMode p_layoutTiledMode = LayoutTiledMode.TopLeftHorizontal;
        private bool p_layoutTiledWrap = true;
        private BorderPadding p_borderPadding = new BorderPadding(0, 0, 0, 0);
        private ControlPadding p_controlPadding = new ControlPadding(0, 0);
        private bool p_autoScrollbars;
        private bool p_useStencil;
        private bool p_useMouseWheel = true;
        private bool p_autoSize;
        /// <summary>
        /// A zero width or height in MinSize or MaxSize means no limit, because DoAutoSize skips
        /// each component that is 0.
        /// </summary>
        private Size p_minSize = Size.Empty;
        private Size p_maxSize = Size.Empty;
        /// <summary>
        /// IntRect.Zero means no bounds clamp in DoAutoSize.
        /// </summary>
        private IntRect p_bounds = IntRect.Zero;
        /// <summary>
        /// The default of true matches the Optional(true) attribute on ClipChildren.
        /// </summary>
        private bool p_clipChildren = true;

        public Box(Display dis)
            : this(dis, Box.BoxSettings.Default)
        {
        }

        /// <summary>
        /// The settings argument passes through ThrowIfNull inside the base-constructor call, so it
        /// is handled before Control's constructor runs; dis is checked only after the base
        /// constructor has finished.
        /// </summary>
        public Box(Display dis, Box.BoxSettings settings)
            : base(ThrowIfNull(settings, "settings").ControlSettings)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            this.Settings = settings;
            this.Static = true;

            // The scrollbars use the box's per-bar settings and stay hidden until
            // ArrangeScrollbars finds overflow.
            this._sbh = new HorizontalScrollbar(dis, settings.HorizontalScrollbarSettings)
            {
                DrawFlags = settings.HorizontalScrollbarDrawFlags,
                Holdable = settings.HorizontalScrollbarHoldable,
                IncrementCount = settings.HorizontalScrollbarIncrementCount,
                Visible = false,
                PaddleShape = PaddleShape.Custom
            };
            // Scrolling moves every child relative to the view, so OnScrolled must re-split the
            // visible and out-of-view lists. Making the box the scrollbar's parent gives it a zero
            // offset in GetRelativeChildOffset.
            this._sbh.ValueChanged += this.OnScrolled;
            ((IGui)this._sbh).SettableParent = this;

            this._sbv = new VerticalScrollbar(dis, settings.VerticalScrollbarSettings)
            {
                DrawFlags = settings.VerticalScrollbarDrawFlags,
                Holdable = settings.VerticalScrollbarHoldable,
                IncrementCount = settings.VerticalScrollbarIncrementCount,
                Visible = false,
                PaddleShape = PaddleShape.Custom
            };
            this._sbv.ValueChanged += this.OnScrolled;
            ((IGui)this._sbv).SettableParent = this;

            // Set explicitly so that the first Input or Draw always performs a layout pass, even
            // with no children.
            this._needArrange = true;
            // Every layout mode measures against the inner size, so a resize only marks the layout
            // dirty; the work waits for the next Arrange.
            this.SizeChanged += this.OnArrangeForced;
            // The scrollbars are not in the child list, so renderer changes must be copied to them
            // by hand.
            this.GuiRendererChanged += this.OnGuiRendererChanged;
        }

        /// <summary>
        /// Raised by Insert after the child is parented and hooked, and by RemoveAt after it is
        /// unparented and unhooked.
        /// </summary>
        public event EventHandler<ChildEventArgs<TChild>> ChildAdded;

        public event EventHandler<ChildEventArgs<TChild>> ChildRemoved;

        /// <summary>
        /// Raise and Lower fire this only when the child's index actually moved; the Sort overloads
        /// always fire it.
        /// </summary>
        public event EventHandler<EventArgs> OrderChanged;

        /// <summary>
        /// Fires at the end of each Arrange that does a layout pass; calls made while the layout is
        /// clean do not fire it.
        /// </summary>
        public event EventHandler<EventArgs> ChildrenArranged;

        public event EventHandler<PropertyChangedEventArgs> LayoutModeChanged;

        public event EventHandler<PropertyChangedEventArgs> LayoutStretchedModeChanged;

        public event EventHandler<PropertyChangedEventArgs> LayoutTiledModeChanged;

        public event EventHandler<PropertyChangedEventArgs> LayoutTiledWrapChanged;

        public event EventHandler<PropertyChangedEventArgs> BorderPaddingChanged;

        public event EventHandler<PropertyChangedEventArgs> ControlPaddingChanged;

        public event EventHandler<PropertyChangedEventArgs> AutoScrollbarsChanged;

        public event EventHandler<PropertyChangedEventArgs> UseStencilChanged;

        public event EventHandler<PropertyChangedEventArgs> UseMouseWheelChanged;

        /// <summary>
        /// Raised by SetScrollLoc when the location read back differs, and by OnScrolled for any
        /// scrollbar change whose source is not Auto.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ScrollLocChanged;

        public event EventHandler<PropertyChangedEventArgs> AutoSizeChanged;

        public event EventHandler<PropertyChangedEventArgs> MinSizeChanged;

        public event EventHandler<PropertyChangedEventArgs> MaxSizeChanged;

        public event EventHandler<PropertyChangedEventArgs> BoundsChanged;

        public event EventHandler<PropertyChangedEventArgs> ClipChildrenChanged;

        public int Count
        {
            get { return this._children.Count; }
        }

        bool ICollection<TChild>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// List.AsReadOnly wraps the live list without copying, so a held reference shows each
        /// later rebuild by FindVisibleChildren.
        /// </summary>
        public ReadOnlyCollection<TChild> VisibleChildren
        {
            get { return this._visibleChildren.AsReadOnly(); }
        }

        /// <summary>
        /// Index semantics are those of the list: 0 is the bottom-most child in paint order.
        /// </summary>
        public TChild this[int index]
        {
            get
            {
                return this._children[index];
            }

            set
            {
                // Replacement is a removal followed by an insert, so the old child is unparented
                // and unhooked, the new one is hooked, and ChildRemoved then ChildAdded fire. If
                // value is null, the old child is already gone when Insert throws.
                this.RemoveAt(index);
                this.Insert(index, value);
            }
        }

        /// <summary>
        /// Each public setter here forwards to the matching protected Set method with
        /// PropertyChangedSource.API. Those methods store the value and raise the change event only
        /// when it differs from the old one.
        /// </summary>
        [Serial, Optional]
        public LayoutMode LayoutMode
        {
            get { return this.p_layoutMode; }
            set { this.SetLayoutMode(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public LayoutStretchedMode LayoutStretchedMode
        {
            get { return this.p_layoutStretchedMode; }
            set { this.SetLayoutStretchedMode(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public LayoutTiledMode LayoutTiledMode
        {
            get { return this.p_layoutTiledMode; }
            set { this.SetLayoutTiledMode(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public bool LayoutTiledWrap
        {
            get { return this.p_layoutTiledWrap; }
            set { this.SetLayoutTiledWrap(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public BorderPadding BorderPadding
        {
            get { return this.p_borderPadding; }
            set { this.SetBorderPadding(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public ControlPadding ControlPadding
        {
            get { return this.p_controlPadding; }
            set { this.SetControlPadding(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public bool AutoScrollbars
        {
            get { return this.p_autoScrollbars; }
            set { this.SetAutoScrollbars(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public bool UseStencil
        {
            get { return this.p_useStencil; }
            set { this.SetUseStencil(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public bool UseMouseWheel
        {
            get { return this.p_useMouseWheel; }
            set { this.SetUseMouseWheel(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Read straight from the two scrollbar values, whether or not the bars are visible. When
        /// AutoScrollbars is off, both values sit in a zero range.
        /// </summary>
        [Serial, Optional]
        public Point ScrollLoc
        {
            get { return new Point(this._sbh.Value, this._sbv.Value); }
            set { this.SetScrollLoc(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// Built with FromEdges from the bars' min and max as left, top, right and bottom.
        /// ArrangeScrollbars resets hidden bars to 0..0, so without overflow this is a zero rect.
        /// </summary>
        public IntRect ScrollRange
        {
            get { return IntRect.FromEdges(this._sbh.MinValue, this._sbv.MinValue, this._sbh.MaxValue, this._sbv.MaxValue); }
        }

        [Serial, Optional]
        public bool AutoSize
        {
            get { return this.p_autoSize; }
            set { this.SetAutoSize(value, PropertyChangedSource.API); }
        }

        [Serial, Optional]
        public Size MinSize
        {
            get { return this.p_minSize; }
            set { this.SetMinSize(value, PropertyChangedSource.API); }
        }

        /// <summary>
        /// The explicit IAutoSizeable versions share the same fields but tag changes as Auto.
        /// Parent boxes use this path when they cap a child box's MaxSize during docked or
        /// stretched layout, so handlers can tell those changes from API writes.
        /// </summary>
        Size IAutoSizeable.MinSize
        {
            get { return this.p_minSize; }
            set { this.SetMinSize(value, PropertyChangedSource.Auto); }
        }

        [Serial, Optional]
        public Size MaxSize
        {
            get { return this.p_maxSize; }
            set { this.SetMaxSize(value, PropertyChangedSource.API); }
        }

        Size IAutoSizeable.MaxSize
        {
            get { return this.p_maxSize; }
            set { this.SetMaxSize(value, PropertyChangedSource.Auto); }
        }

        [Serial, Optional]
        public IntRect Bounds
        {
            get { return this.p_bounds; }
            set { this.SetBounds(value, PropertyChangedSource.API); }
        }

        IntRect IAutoSizeable.Bounds
        {
            get { return this.p_bounds; }
            set { this.SetBounds(value, PropertyChangedSource.Auto); }
        }

        [Serial, Optional(true)]
        public bool ClipChildren
        {
            get { return this.p_clipChildren; }
            set { this.SetClipChildren(value, PropertyChangedSource.API); }
        }

        [Serial(Read = false)]
        public Box.BoxSettings Settings
        {
            get;
            private set;
        }

        /// <summary>
        /// Arrange runs before the base input pass so that child positions and the visible list are
        /// current when UpdateChildren walks them.
        /// </summary>
        public override void Input(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, double volume)
        {
            this.Arrange();
            base.Input(mouse, kb, clock, cm, squawker, scale, volume);
        }

        /// <summary>
        /// Arrange runs before drawing for the same reason as in Input: painting uses
        /// _visibleChildren and the scrollbar positions.
        /// </summary>
        public override void Draw(Display dis, Clock clock, Vector scale)
        {
            this.Arrange();
            base.Draw(dis, clock, scale);
        }

        /// <summary>
        /// Appending goes through Insert at Count, so an override of Insert sees every add.
        /// </summary>
        public void Add(TChild child)
        {
            this.Insert(this.Count, child);
        }

        /// <summary>
        /// A null child fails the "is TChild" test and produces ArgumentException rather than
        /// ArgumentNullException.
        /// </summary>
        void IBox.Add(IGui child)
        {
            if (!(child is TChild))
            {
                throw new ArgumentException("The specified child is of the incorrect type.", "child");
            }

            this.Add((TChild)child);
        }

        /// <summary>
        /// Children are added one at a time, each raising ChildAdded. If a null entry throws
        /// partway through, the earlier entries stay added.
        /// </summary>
        public void AddRange(IEnumerable<TChild> children)
        {
            if (children == null)
            {
                throw new ArgumentNullException("children");
            }

            foreach (var child in children)
            {
                this.Add(child);
            }
        }

        /// <summary>
        /// The same child may be inserted twice: it gets a second list entry and a second pair of
        /// handlers, and each RemoveAt removes one pair. index follows List.Insert rules, so
        /// 0..Count is valid.
        /// </summary>
        public virtual void Insert(int index, TChild child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            // The list insert comes first, so if the index is out of range the exception leaves
            // the parent and the handlers untouched.
            this._children.Insert(index, child);
            child.SettableParent = this;
            // These handlers re-dirty the layout when a child moves or toggles visibility. Moves
            // made by Arrange itself also trigger them, but Arrange clears the flag afterwards.
            if (child is IArrangeable)
            {
                var ca = (IArrangeable)child;
                ca.PositionChanged += this.OnArrangeForced;
                ca.VisibleChanged += this.OnArrangeForced;
            }

            // The flag is set after the event, so handlers that add more children are still
            // covered by the next layout pass.
            this.InvokeChildAdded(child);
            this._needArrange = true;
        }

        /// <summary>
        /// Removes only the first entry that matches under the list's default equality and reports
        /// whether one was found.
        /// </summary>
        public bool Remove(TChild child)
        {
            int index = this.IndexOf(child);
            if (index >= 0)
            {
                this.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The indexer read throws for a bad index before any state changes. Unhooking the handlers
        /// is needed, or the removed child would keep dirtying this box when it moves.
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            TChild child = this._children[index];
            this._children.RemoveAt(index);
            // The parent is cleared after the list removal, so a child seen in ChildRemoved is
            // already detached.
            child.SettableParent = null;
            if (child is IArrangeable)
            {
                var ca = (IArrangeable)child;
                ca.PositionChanged -= this.OnArrangeForced;
                ca.VisibleChanged -= this.OnArrangeForced;
            }

            this.InvokeChildRemoved(child);
            this._needArrange = true;
        }

        /// <summary>
        /// Removing from the end avoids shifting the list and gives each child the full RemoveAt
        /// teardown. ChildRemoved therefore fires in reverse list order.
        /// </summary>
        public virtual void Clear()
        {
            while (this.Count > 0)
            {
                this.RemoveAt(this.Count - 1);
            }
        }

        public bool Contains(TChild child)
        {
            return this._children.Contains(child);
        }

        public int IndexOf(TChild child)
        {
            return this._children.IndexOf(child);
        }

        /// <summary>
        /// The rest of the argument checks are left to List.CopyTo.
        /// </summary>
        void ICollection<TChild>.CopyTo(TChild[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            this._children.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Moves the child to the end, so it paints last (on top) and gets input first, because
        /// UpdateChildren iterates backwards. Example: [a,b,c] with a raised gives [b,c,a], index 0
        /// to 2, so OrderChanged fires; raising c changes nothing and fires nothing.
        /// </summary>
        public void Raise(TChild child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            int prevIndex = this.IndexOf(child);
            if (prevIndex < 0)
            {
                throw new InvalidOperationException("The specified Box does not contain the specified child.");
            }

            // List.Remove drops the first match, so with duplicate entries only that one moves.
            this._children.Remove(child);
            this._children.Insert(this._children.Count, child);
            int newIndex = this.IndexOf(child);

            if (prevIndex != newIndex)
            {
                this.InvokeOrderChanged();
                this._needArrange = true;
            }
        }

        /// <summary>
        /// Moves the child to index 0, so it paints first, under its siblings, and is the last to
        /// receive input.
        /// </summary>
        public void Lower(TChild child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            int prevIndex = this.IndexOf(child);
            if (prevIndex < 0)
            {
                throw new InvalidOperationException("The specified Box does not contain the specified child.");
            }

            this._children.Remove(child);
            this._children.Insert(0, child);
            int newIndex = this.IndexOf(child);

            if (prevIndex != newIndex)
            {
                this.InvokeOrderChanged();
                this._needArrange = true;
            }
        }

        /// <summary>
        /// Uses the default comparer, so List.Sort throws InvalidOperationException when TChild has
        /// no comparison. OrderChanged fires even if the order did not change.
        /// </summary>
        public void Sort()
        {
            this._children.Sort();
            this.InvokeOrderChanged();
            this._needArrange = true;
        }

        public void Sort(IComparer<TChild> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            this._children.Sort(comparer);
            this.InvokeOrderChanged();
            this._needArrange = true;
        }

        /// <summary>
        /// index and count are checked by List.Sort, which throws before any event fires.
        /// </summary>
        public void Sort(int index, int count, IComparer<TChild> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            this._children.Sort(index, count, comparer);
            this.InvokeOrderChanged();
            this._needArrange = true;
        }

        public void Sort(Comparison<TChild> comparison)
        {
            if (comparison == null)
            {
                throw new ArgumentNullException("comparison");
            }

            this._children.Sort(comparison);
            this.InvokeOrderChanged();
            this._needArrange = true;
        }

        /// <summary>
        /// Scrolls so that the child's center lines up with the box's center. The child must be a
        /// Control because only Control exposes the Position used here.
        /// </summary>
        public void CenterOn(TChild child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            if (!this.Contains(child))
            {
                throw new InvalidOperationException("The specified Box does not contain the specified child.");
            }

            if (!(child is Control))
            {
                throw new ArgumentException("Cannot center on the specified child because it is not of type Control.");
            }

            // Arrange runs first so that the child's Position reflects the current layout, not a
            // stale one.
            this.Arrange();
            var childc = (Control)(object)child;
            // Child positions are in inner-area coordinates before scrolling, which are the same
            // units as the scrollbar values.
            var cloc = childc.Position.Center;

            if (this._sbv.Visible)
            {
                // Example: a child center Y of 500 in a box 200 high gives Value 400. The full box
                // height is used, not the client height. Each hidden axis keeps its value.
                this._sbv.Value = cloc.Y - (this.Position.Height / 2);
            }

            if (this._sbh.Visible)
            {
                this._sbh.Value = cloc.X - (this.Position.Width / 2);
            }
        }

        /// <summary>
        /// Scrolls by the smallest vertical amount that brings the child into view. Horizontally it
        /// always aligns the child's left edge with the view, even when the child is already
        /// visible.
        /// </summary>
        public void ScrollTo(TChild child)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            if (!this.Contains(child))
            {
                throw new InvalidOperationException("The specified Box does not contain the specified child.");
            }

            if (!(child is Control))
            {
                throw new ArgumentException("Cannot scroll to the specified child because it is not of type Control.");
            }

            // Arrange runs first for the same reason as in CenterOn.
            this.Arrange();
            var childc = (Control)(object)child;

            if (this._sbv.Visible)
            {
                // Example: Value 100 and client height 300 show rows 100..400. A child spanning
                // 350..450 has Bottom 450 > 400, so Value becomes 450 - 300 = 150. A child
                // spanning 50..80 sets Value to 50. Only the height of GetClientRect is used, and
                // it is taken at scale 1.
                if (childc.Position.Top < this._sbv.Value)
                {
                    this._sbv.Value = childc.Position.Top;
                }
                else if (childc.Position.Bottom > this._sbv.Value + this.GetClientRect(new Vector(1, 1)).Height)
                {
                    this._sbv.Value = childc.Position.Bottom - this.GetClientRect(new Vector(1, 1)).Height;
                }
            }

            if (this._sbh.Visible)
            {
                // The horizontal axis takes X directly, without the range test used for the
                // vertical one.
                this._sbh.Value = childc.Position.X;
            }
        }

        /// <summary>
        /// Returns the list's own enumerator, so changing the child list while enumerating throws.
        /// The layout loops enumerate through this, so the child list must stay fixed during a
        /// layout pass.
        /// </summary>
        public IEnumerator<TChild> GetEnumerator()
        {
            return this._children.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Unlike AutoPosition, this ignores the AutoSize flag and the parent check. It commits the
        /// computed rect as an API change. Parent boxes call it through IAutoSizeable while docking
        /// or stretching.
        /// </summary>
        public void DoAutoSize()
        {
            var pos = this.Position;
            this.DoAutoSize(ref pos);
            // The position is committed here; SetPosition is the base's setter and is given the
            // API source.
            this.SetPosition(pos, PropertyChangedSource.API);
        }

        /// <summary>
        /// Scrollbars get the box's full state because their strips lie outside the client rect.
        /// Ordinary children get the state limited to the client rect, so a press on a scrollbar
        /// never appears as Over or Down to a child.
        /// </summary>
        InputState IParent.GetClientInputState(IGui child)
        {
            if (child != this._sbv && child != this._sbh)
            {
                return this._clientInputState;
            }

            return this.InputState;
        }

        /// <summary>
        /// Only ordinary children are shifted, and only on axes whose bar is visible. Example:
        /// sbv.Value 120 moves every child up by 120 pixels, so a child at Y 150 appears at 30. A
        /// scrollbar hidden after the user scrolled stops applying its stale value.
        /// </summary>
        Point IParent.GetRelativeChildOffset(IGui child)
        {
            var res = new Point(0, 0);
            if (child != this._sbv && child != this._sbh)
            {
                if (this._sbh.Visible)
                {
                    res.X -= this._sbh.Value;
                }

                if (this._sbv.Visible)
                {
                    res.Y -= this._sbv.Value;
                }
            }

            return res;
        }

        /// <summary>
        /// The scroll offset is added to the absolute inner location of the box, so a child's
        /// absolute origin is the box interior shifted by the scroll.
        /// </summary>
        Point IParent.GetAbsoluteChildOffset(IGui child)
        {
            var parentLoc = this.AbsoluteInnerLocation;
            var offset = ((IParent)this).GetRelativeChildOffset(child);
            return new Point(parentLoc.X + offset.X, parentLoc.Y + offset.Y);
        }

        /// <summary>
        /// The scrollbars come after the children, matching EnumerateChildrenAndScrollbars.
        /// </summary>
        IEnumerable<IGui> IParent.GetChildren()
        {
            return this.EnumerateChildrenAndScrollbars();
        }

        /// <summary>
        /// Checks the siblings that come before stop in list-then-scrollbar order and returns true
        /// as soon as one of them has reacted. If stop is absent, every element is checked.
        /// </summary>
        bool IParent.CheckChildReacted(IGui stop)
        {
            foreach (var child in this.EnumerateChildrenAndScrollbars())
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

        /// <summary>
        /// A lazy iterator over the live list, so the same no-modification rule applies as for
        /// GetEnumerator.
        /// </summary>
        private IEnumerable<IGui> EnumerateChildrenAndScrollbars()
        {
            foreach (var child in this._children)
            {
                yield return child;
            }

            yield return this._sbh;
            yield return this._sbv;
        }

        /// <summary>
        /// Starts from the absolute inner rect and cuts off the scrollbar strips. Example: an inner
        /// rect of (10,10)-(210,160) with the vertical bar's left edge at 194 gives a right edge of
        /// 194. The result is then scaled for comparison with mouse coordinates.
        /// </summary>
        protected IntRect GetClientRect(Vector scale)
        {
            var res = this.AbsoluteInnerPosition;
            if (this._sbh.Visible)
            {
                res.Bottom = this._sbh.AbsolutePosition.Top;
            }

            if (this._sbv.Visible)
            {
                res.Right = this._sbv.AbsolutePosition.Left;
            }

            // Trimming uses unscaled positions and scaling comes last; callers that need plain
            // layout units pass a scale of (1,1).
            return Scaling.Scaled(res, scale);
        }

        /// <summary>
        /// The client rect at scale 1, so the scrollbar strips are excluded from the zone.
        /// </summary>
        protected override IntRect GetAutoHideZone()
        {
            return this.GetClientRect(new Vector(1, 1));
        }

        /// <summary>
        /// The order matters: the base computes this box's own state and reacted flag first, the
        /// client state is derived from them, and only then do the children run. Children read the
        /// client state through GetClientInputState during their own Input.
        /// </summary>
        protected override void UpdateState(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, double volume, out InputState inputState, out bool reacted)
        {
            base.UpdateState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);
            // The client state is written straight into the field so that GetClientInputState can
            // return it during UpdateChildren.
            this.UpdateClientState(mouse, kb, clock, cm, squawker, scale, pos, innerPos, inputState, out this._clientInputState);

            // Children add to reacted by OR, so the box reports a reaction if it or any in-view
            // child reacted.
            this.UpdateChildren(mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, ref reacted);
        }

        /// <summary>
        /// Disabled always passes through. Over and Down pass through only while the mouse lies
        /// inside the scaled client rect. Anything else, including hovering over a scrollbar,
        /// becomes Normal for the children.
        /// </summary>
        protected virtual void UpdateClientState(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, InputState inputState, out InputState clientInputState)
        {
            if (inputState == InputState.Disabled)
            {
                clientInputState = InputState.Disabled;
            }
            else if ((inputState == InputState.Over || inputState == InputState.Down) && this.GetClientRect(scale).Contains(mouse.Location))
            {
                clientInputState = inputState;
            }
            else
            {
                clientInputState = InputState.Normal;
            }
        }

        /// <summary>
        /// Children are visited from the end of the visible list, so the topmost child handles
        /// input first. Wheel scrolling runs after children and scrollbars and is not blocked by a
        /// child's reaction.
        /// </summary>
        protected virtual void UpdateChildren(Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, double volume, ref bool reacted)
        {
            // Backwards is a helper defined elsewhere; here it reverses the visible list so that
            // paint order and input order are opposite.
            foreach (var child in this._visibleChildren.Backwards())
            {
                child.Input(mouse, kb, clock, cm, squawker, scale, volume);
                reacted = reacted || child.Reacted;
            }

            // The scrollbars get input after all children, every time, whether or not they are
            // visible.
            this._sbh.Input(mouse, kb, clock, cm, squawker, scale, volume);
            this._sbv.Input(mouse, kb, clock, cm, squawker, scale, volume);

            // InputState is this box's own state, so wheel scrolling works anywhere over the box,
            // including over the scrollbar strips.
            if (this.UseMouseWheel && (this.InputState == InputState.Over || this.InputState == InputState.Down))
            {
                if (this._sbv.Visible)
                {
                    // The wheel moves by one IncrementCount step per Input call, whatever the size
                    // of WheelVelocity; a positive velocity scrolls toward lower values.
                    if (mouse.WheelVelocity > 0)
                    {
                        this._sbv.Value -= this._sbv.IncrementCount;
                    }
                    else if (mouse.WheelVelocity < 0)
                    {
                        this._sbv.Value += this._sbv.IncrementCount;
                    }
                }
                else
                {
                    // Horizontal wheel scrolling happens only when there is no vertical bar, so a
                    // box that overflows both ways scrolls vertically.
                    if (this._sbh.Visible)
                    {
                        if (mouse.WheelVelocity > 0)
                        {
                            this._sbh.Value -= this._sbh.IncrementCount;
                        }
                        else if (mouse.WheelVelocity < 0)
                        {
                            this._sbh.Value += this._sbh.IncrementCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The overrides below are empty, so any call the base makes to DrawCenter or DrawSprite
        /// paints nothing. DrawChildren calls the base versions itself with the client rect, so the
        /// background fills only the area inside the scrollbars.
        /// </summary>
        protected override void Draw(Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos)
        {
            base.Draw(dis, clock, scale, pos, innerPos);
            this.DrawChildren(dis, clock, scale, pos, innerPos);
        }

        /// <summary>
        /// Left empty on purpose; the background is painted from DrawChildren instead.
        /// </summary>
        protected override void DrawCenter(Display dis, ISprite sprite, Vector scale, IntRect pos)
        {
        }

        protected override void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos)
        {
        }

        /// <summary>
        /// Everything inside the using block runs under a display state pushed by dis.PushState.
        /// The scrollbars are drawn after that block, outside the clip applied to the children.
        /// </summary>
        protected virtual void DrawChildren(Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }

            // The rect is scaled once here and reused for the clip and both background draws.
            var clientRect = this.GetClientRect(scale);
            using (dis.PushState())
            {
                // Clipping to the client rect keeps scrolled children from painting over the
                // border or the scrollbars.
                if (this.ClipChildren)
                {
                    GuiRenderer.Clip(dis, scale, clientRect, this);
                }

                // These values are saved because the stencil branch below changes them and puts
                // them back before the pushed state is released.
                var prevStencilReference = dis.State.StencilReference;
                bool prevStencilWrite    = dis.State.StencilWritingEnable;
                bool prevStencilTest     = dis.State.StencilTestingEnable;

                // The stencil is cleared to 0 and children draw with writing on and reference 1,
                // so the stencil records where they painted. The background is painted after them
                // with testing on, so the stencil decides where it may show.
                if (this.UseStencil)
                {
                    dis.ClearStencilBuffer(0);
                    dis.State.StencilReference = 1;
                    dis.State.StencilWritingEnable = true;
                }

                // Without a stencil, the background is painted first so that the children cover
                // it.
                if (!this.UseStencil)
                {
                    if ((this.DrawFlags & DrawFlags.Center) != 0)
                    {
                        base.DrawCenter(dis, this.GetCurAppearance().Center, scale, clientRect);
                    }

                    if (this.GetCurSprite() != null)
                    {
                        base.DrawSprite(dis, this.GetCurSprite(), scale, clientRect);
                    }
                }

                // List order is paint order, so later children land on top.
                foreach (var child in this._visibleChildren)
                {
                    child.Draw(dis, clock, scale);
                }

                // Children outside the view are not drawn but are told each frame that they are
                // out of view.
                foreach (var child in this._outOfViewChildren)
                {
                    child.OutOfView(dis, clock, scale);
                }

                // Writing goes back to its previous setting before the background is drawn, so the
                // background does not add to the stencil the children wrote.
                if (this.UseStencil)
                {
                    dis.State.StencilWritingEnable = prevStencilWrite;
                    dis.State.StencilTestingEnable = true;

                    if ((this.DrawFlags & DrawFlags.Center) != 0)
                    {
                        base.DrawCenter(dis, this.GetCurAppearance().Center, scale, clientRect);
                    }

                    if (this.GetCurSprite() != null)
                    {
                        base.DrawSprite(dis, this.GetCurSprite(), scale, clientRect);
                    }

                    // The stencil reference and testing flag are only put back inside this branch,
                    // which runs for every stencil box whether or not it has the Center flag.
                    dis.State.StencilReference = prevStencilReference;
                    dis.State.StencilTestingEnable = prevStencilTest;
                }
            }

            // The scrollbars draw after the pushed state is released, so the child clip and
            // stencil settings do not apply to them.
            this._sbh.Draw(dis, clock, scale);
            this._sbv.Draw(dis, clock, scale);
        }

        /// <summary>
        /// When the whole box is out of view, every child is notified, including hidden ones and
        /// ones that would otherwise be in view.
        /// </summary>
        protected override void HandleOutOfView(Display dis, Clock clock, Vector scale)
        {
            base.HandleOutOfView(dis, clock, scale);

            foreach (var child in this._children)
            {
                child.OutOfView(dis, clock, scale);
            }
        }

        /// <summary>
        /// Layout runs in dependency order: children first, because the scrollbar ranges come from
        /// their bounds; scrollbars next, because their values shift child positions; and the
        /// visibility split last.
        /// </summary>
        protected virtual void Arrange()
        {
            if (this._needArrange)
            {
                // Setting child positions here triggers PositionChanged, which sets _needArrange
                // again through OnArrangeForced.
                this.ArrangeChildren();
                this.ArrangeScrollbars(this._sbh, this._sbv);
                this.FindVisibleChildren(this._visibleChildren, this._outOfViewChildren);
                // The flag is cleared only after the layout work, which discards the re-dirtying
                // caused by this pass's own child moves and avoids an endless re-layout.
                this._needArrange = false;
                this.SetNeedAutoPosition();

                // The event fires after the flag is cleared, so a handler that changes layout
                // properties schedules a fresh pass rather than being lost.
                this.InvokeChildrenArranged();
            }
        }

        /// <summary>
        /// Stretched and Tiled layouts check for overflow only when AutoScrollbars is on, which
        /// makes them reserve room for a bar. An unknown mode throws.
        /// </summary>
        protected virtual void ArrangeChildren()
        {
            switch (this.LayoutMode)
            {
                case LayoutMode.Docking: this.ArrangeChildrenDocking(); break;
                case LayoutMode.Positioned: this.ArrangeChildrenPositioned(); break;
                case LayoutMode.Stretched: this.ArrangeChildrenStretched(this.AutoScrollbars, false); break;
                case LayoutMode.Tiled: this.ArrangeChildrenTiled(this.AutoScrollbars, this.AutoScrollbars, false, false); break;
                // In None mode, child positions are left as they are, but the scrollbars and the
                // visibility split are still updated.
                case LayoutMode.None:
                    break;
                default:
                    throw new NotSupportedException("LayoutMode '" + this.LayoutMode + "' not supported.");
            }
        }

        /// <summary>
        /// Visible IArrangeable children, in list order, each claim a strip of the remaining rect.
        /// Example: inner size 300x200 with padding 5 gives a remaining rect of (5,5)-(295,195). A
        /// Left child 50 wide goes to (5,5,50,190), and with ControlPadding.X of 2 the remaining
        /// rect then starts at Left 57.
        /// </summary>
        protected virtual void ArrangeChildrenDocking()
        {
            var ip = this.InnerPosition;
            // Coordinates are relative to the inner area, so the rect starts at (0,0) and not at
            // the box's own location.
            var rest = new IntRect(new Point(0, 0), ip.Size);
            rest.Left += this.BorderPadding.Left;
            rest.Top += this.BorderPadding.Top;
            rest.Right -= this.BorderPadding.Right;
            rest.Bottom -= this.BorderPadding.Bottom;

            // Non-IArrangeable and hidden children take no space and are left where they are.
            foreach (var child in this)
            {
                if (!(child is IArrangeable))
                {
                    continue;
                }

                var ach = (IArrangeable)child;
                if (!ach.Visible)
                {
                    continue;
                }

                // A child with DockMode.None keeps its own position and does not shrink the
                // remaining rect.
                switch (ach.DockMode)
                {
                    // Children not handled by this switch, such as DockMode.None, are skipped
                    // without a position change.
                    case DockMode.None:
                        break;
                    case DockMode.Left:
                        // A Left child keeps its own width and is stretched to the full remaining
                        // height.
                        ach.Position = new IntRect(rest.X, rest.Y, ach.Position.Width, rest.Height);
                        if (ach is IAutoSizeable)
                        {
                            var iach = (IAutoSizeable)ach;
                            if (iach.AutoSize)
                            {
                                // The height cap equals the remaining height and the width cap is
                                // kept, then the child sizes itself.
                                iach.MaxSize = new Size(iach.MaxSize.Width, rest.Height);
                                iach.DoAutoSize();
                                // Position is set again because DoAutoSize can change the width;
                                // the height is forced back to the remaining height.
                                ach.Position = new IntRect(rest.X, rest.Y, ach.Position.Width, rest.Height);
                            }
                        }

                        // The next docked child starts after this one's final width plus the
                        // horizontal spacing.
                        rest.Left += ach.Position.Width + this.ControlPadding.X;
                        break;
                    case DockMode.Top:
                        ach.Position = new IntRect(rest.X, rest.Y, rest.Width, ach.Position.Height);
                        if (ach is IAutoSizeable)
                        {
                            var iach = (IAutoSizeable)ach;
                            if (iach.AutoSize)
                            {
                                iach.MaxSize = new Size(rest.Width, iach.MaxSize.Height);
                                iach.DoAutoSize();
                                ach.Position = new IntRect(rest.X, rest.Y, rest.Width, ach.Position.Height);
                            }
                        }

                        rest.Top += ach.Position.Height + this.ControlPadding.Y;
                        break;
                    case DockMode.Right:
                        // A Right child is placed against the right edge of the remaining rect,
                        // and that edge then moves left by its width plus spacing.
                        ach.Position = new IntRect(rest.Right - ach.Position.Width, rest.Y, ach.Position.Width, rest.Height);
                        if (ach is IAutoSizeable)
                        {
                            var iach = (IAutoSizeable)ach;
                            if (iach.AutoSize)
                            {
                                iach.MaxSize = new Size(iach.MaxSize.Width, rest.Height);
                                iach.DoAutoSize();
                                ach.Position = new IntRect(rest.Right - ach.Position.Width, rest.Y, ach.Position.Width, rest.Height);
                            }
                        }

                        // The width read here is the child's width after autosizing.
                        rest.Right -= ach.Position.Width + this.ControlPadding.X;
                        break;
                    case DockMode.Bottom:
                        ach.Position = new IntRect(rest.X, rest.Bottom - ach.Position.Height, rest.Width, ach.Position.Height);
                        if (ach is IAutoSizeable)
                        {
                            var iach = (IAutoSizeable)ach;
                            if (iach.AutoSize)
                            {
                                iach.MaxSize = new Size(rest.Width, iach.MaxSize.Height);
                                iach.DoAutoSize();
                                ach.Position = new IntRect(rest.X, rest.Bottom - ach.Position.Height, rest.Width, ach.Position.Height);
                            }
                        }

                        rest.Bottom -= ach.Position.Height + this.ControlPadding.Y;
                        break;
                    // Fill takes all of the remaining area.
                    case DockMode.Fill:
                        ach.Position = rest;
                        // After a Fill child, later docked children get a zero-size rect at the
                        // origin; a later Left child, for example, ends up at (0,0) with height 0.
                        rest = new IntRect(0, 0, 0, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Each IArrangeable child, hidden ones included, positions itself against the padded inner
        /// area through DoPosition.
        /// </summary>
        protected virtual void ArrangeChildrenPositioned()
        {
            var area = new IntRect(new Point(0, 0), this.InnerSize);
            area.Left += this.BorderPadding.Left;
            area.Right -= this.BorderPadding.Right;
            area.Top += this.BorderPadding.Top;
            area.Bottom -= this.BorderPadding.Bottom;
            // Children that are not IArrangeable are skipped and keep their current position.
            foreach (var child in this)
            {
                if (child is IArrangeable)
                {
                    ((IArrangeable)child).DoPosition(area);
                }
            }
        }

        /// <summary>
        /// Stacks visible children along one axis and stretches them across the other. With
        /// checkScrolling on, the first child that overflows restarts the whole pass once with
        /// forceScrollbar on, which reserves the bar's thickness. The retry does no further checks,
        /// so there is at most one restart.
        /// </summary>
        protected virtual void ArrangeChildrenStretched(bool checkScrolling, bool forceScrollbar)
        {
            var ip = this.InnerPosition;
            switch (this.LayoutStretchedMode)
            {
                case LayoutStretchedMode.TopToBottom:
                {
                    // Example: inner 200x100, no padding or spacing, children 40 high. The third
                    // child's bottom, 120, exceeds 100, so the pass restarts with a width of 200
                    // minus VerticalScrollbarWidth.
                    if (forceScrollbar)
                    {
                        ip.Width -= this.Settings.VerticalScrollbarWidth;
                    }

                    int curTop = this.BorderPadding.Top;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                // Each child spans the inner width minus both side paddings and
                                // keeps its own height.
                                ach.Position = new IntRect(this.BorderPadding.Left, curTop, ip.Width - this.BorderPadding.Left - this.BorderPadding.Right, ach.Position.Height);
                                if (ach is IAutoSizeable)
                                {
                                    var iach = (IAutoSizeable)ach;
                                    if (iach.AutoSize)
                                    {
                                        // The width cap uses the full inner width, but the
                                        // position set afterwards forces the padded width anyway.
                                        iach.MaxSize = new Size(ip.Width, iach.MaxSize.Height);
                                        iach.DoAutoSize();
                                        ach.Position = new IntRect(this.BorderPadding.Left, curTop, ip.Width - this.BorderPadding.Left - this.BorderPadding.Right, ach.Position.Height);
                                    }
                                }

                                curTop += ach.Position.Height + this.ControlPadding.Y;

                                // The test uses the child's final bottom plus the bottom padding,
                                // so padding alone can cause an overflow.
                                if (checkScrolling)
                                {
                                    if (ach.Position.Bottom + this.BorderPadding.Bottom > ip.Height)
                                    {
                                        // The restart relays every child from the top, so children
                                        // placed before the overflow are moved again.
                                        this.ArrangeChildrenStretched(false, true);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutStretchedMode.BottomToTop:
                {
                    if (forceScrollbar)
                    {
                        ip.Width -= this.Settings.VerticalScrollbarWidth;
                    }

                    // Stacking starts at the bottom and goes upward, so the first child sits
                    // lowest. Overflow occurs when a child's top goes above the top padding.
                    int curBottom = ip.Height - this.BorderPadding.Bottom;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                // The child's own height is read before it is placed so that its
                                // bottom lands on curBottom.
                                ach.Position = new IntRect(this.BorderPadding.Left, curBottom - ach.Position.Height, ip.Width - this.BorderPadding.Left - this.BorderPadding.Right, ach.Position.Height);
                                if (ach is IAutoSizeable)
                                {
                                    var iach = (IAutoSizeable)ach;
                                    if (iach.AutoSize)
                                    {
                                        iach.MaxSize = new Size(ip.Width, iach.MaxSize.Height);
                                        iach.DoAutoSize();
                                        ach.Position = new IntRect(this.BorderPadding.Left, curBottom - ach.Position.Height, ip.Width - this.BorderPadding.Left - this.BorderPadding.Right, ach.Position.Height);
                                    }
                                }

                                curBottom -= ach.Position.Height + this.ControlPadding.Y;

                                if (checkScrolling)
                                {
                                    // A top above the top padding means the content needs
                                    // scrolling upward, so the pass restarts with a bar reserved.
                                    if (ach.Position.Top - this.BorderPadding.Top < 0)
                                    {
                                        this.ArrangeChildrenStretched(false, true);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                // The horizontal modes reserve the horizontal bar's height instead, because the
                // overflow is along the width.
                case LayoutStretchedMode.LeftToRight:
                {
                    if (forceScrollbar)
                    {
                        ip.Height -= this.Settings.HorizontalScrollbarHeight;
                    }

                    // Children flow to the right from the left padding, each with its own width
                    // and the padded inner height.
                    int curLeft = this.BorderPadding.Left;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                ach.Position = new IntRect(curLeft, this.BorderPadding.Top, ach.Position.Width, ip.Height - this.BorderPadding.Top - this.BorderPadding.Bottom);
                                if (ach is IAutoSizeable)
                                {
                                    var iach = (IAutoSizeable)ach;
                                    if (iach.AutoSize)
                                    {
                                        iach.MaxSize = new Size(iach.MaxSize.Width, ip.Height);
                                        iach.DoAutoSize();
                                        ach.Position = new IntRect(curLeft, this.BorderPadding.Top, ach.Position.Width, ip.Height - this.BorderPadding.Top - this.BorderPadding.Bottom);
                                    }
                                }

                                curLeft += ach.Position.Width + this.ControlPadding.X;

                                if (checkScrolling)
                                {
                                    if (ach.Position.Right + this.BorderPadding.Right > ip.Width)
                                    {
                                        this.ArrangeChildrenStretched(false, true);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutStretchedMode.RightToLeft:
                {
                    if (forceScrollbar)
                    {
                        ip.Height -= this.Settings.HorizontalScrollbarHeight;
                    }

                    // Children flow to the left from the right padding, and each child's right
                    // edge lands on curRight.
                    int curRight = ip.Width - this.BorderPadding.Right;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                ach.Position = new IntRect(curRight - ach.Position.Width, this.BorderPadding.Top, ach.Position.Width, ip.Height - this.BorderPadding.Top - this.BorderPadding.Bottom);
                                if (ach is IAutoSizeable)
                                {
                                    var iach = (IAutoSizeable)ach;
                                    if (iach.AutoSize)
                                    {
                                        iach.MaxSize = new Size(iach.MaxSize.Width, ip.Height);
                                        iach.DoAutoSize();
                                        ach.Position = new IntRect(curRight - ach.Position.Width, this.BorderPadding.Top, ach.Position.Width, ip.Height - this.BorderPadding.Top - this.BorderPadding.Bottom);
                                    }
                                }

                                curRight -= ach.Position.Width + this.ControlPadding.Y;

                                if (checkScrolling)
                                {
                                    if (ach.Position.Left - this.BorderPadding.Left < 0)
                                    {
                                        this.ArrangeChildrenStretched(false, true);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                default:
                    throw new NotSupportedException("LayoutStretchedMode '" + this.LayoutStretchedMode + "' not supported.");
            }
        }

        /// <summary>
        /// Flow layout with eight modes: a starting corner and a primary direction. A vertical
        /// overflow restarts with the vertical bar forced and its check off; a horizontal overflow
        /// does the same for the horizontal axis. Each restart turns one check off, so there are at
        /// most two restarts.
        /// </summary>
        protected virtual void ArrangeChildrenTiled(bool checkHScrolling, bool checkVScrolling, bool forceHScrollbar, bool forceVScrollbar)
        {
            var ip = this.InnerPosition;
            // Reserved thickness is taken off before placement so the restarted pass wraps within
            // the narrower area.
            if (forceHScrollbar)
            {
                ip.Height -= this.Settings.HorizontalScrollbarHeight;
            }

            if (forceVScrollbar)
            {
                ip.Width -= this.Settings.VerticalScrollbarWidth;
            }

            switch (this.LayoutTiledMode)
            {
                case LayoutTiledMode.TopLeftHorizontal:
                {
                    // Row-wise flow: children go rightward from the top-left padding and wrap to a
                    // new row when they would cross the right padding. maxHeight is the lowest
                    // bottom seen so far, updated with the current child at the current row's Y
                    // before the wrap test.
                    var cur = new Point(this.BorderPadding.Left, this.BorderPadding.Top);
                    int maxHeight = 0;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                // With wrapping off, every child stays on one row and overflow is
                                // left to the scroll checks.
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.Y + ach.Position.Height > maxHeight)
                                    {
                                        maxHeight = cur.Y + ach.Position.Height;
                                    }

                                    // Example: inner width 100, no padding or spacing, three
                                    // children 40x30. The first two sit at X 0 and 40. The third
                                    // would end at 120 > 100, so it wraps to (0,30).
                                    if (cur.X + ach.Position.Width + this.BorderPadding.Right > ip.Width)
                                    {
                                        cur.X = this.BorderPadding.Left;
                                        cur.Y = maxHeight + this.ControlPadding.Y;
                                    }
                                }

                                ach.Position = new IntRect(cur, ach.Position.Size);
                                cur.X += ach.Position.Width + this.ControlPadding.X;

                                // Vertical overflow is checked before horizontal overflow, so when
                                // both occur the vertical restart happens first and keeps the
                                // horizontal check.
                                if (checkVScrolling)
                                {
                                    if (ach.Position.Bottom + this.BorderPadding.Bottom > ip.Height)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                // The horizontal restart keeps whatever vertical check and force
                                // are already in effect.
                                if (checkHScrolling)
                                {
                                    if (ach.Position.Right + this.BorderPadding.Right > ip.Width)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                // Column-wise flow: children go downward from the top-left and wrap to a new
                // column right of the widest child seen so far.
                case LayoutTiledMode.TopLeftVertical:
                {
                    var cur = new Point(this.BorderPadding.Left, this.BorderPadding.Top);
                    int maxWidth = 0;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.X + ach.Position.Width > maxWidth)
                                    {
                                        maxWidth = cur.X + ach.Position.Width;
                                    }

                                    if (cur.Y + ach.Position.Height + this.BorderPadding.Bottom > ip.Height)
                                    {
                                        cur.X = maxWidth + this.ControlPadding.X;
                                        cur.Y = this.BorderPadding.Top;
                                    }
                                }

                                ach.Position = new IntRect(cur, ach.Position.Size);
                                cur.Y += ach.Position.Height + this.ControlPadding.Y;

                                if (checkVScrolling)
                                {
                                    if (ach.Position.Bottom + this.BorderPadding.Bottom > ip.Height)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                if (checkHScrolling)
                                {
                                    if (ach.Position.Right + this.BorderPadding.Right > ip.Width)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutTiledMode.TopRightHorizontal:
                {
                    // cur.X is the right edge for the next child, so each child is placed at cur.X
                    // minus its width, and rows grow leftward.
                    var cur = new Point(ip.Width - this.BorderPadding.Right, this.BorderPadding.Top);
                    int maxHeight = 0;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.Y + ach.Position.Height > maxHeight)
                                    {
                                        maxHeight = cur.Y + ach.Position.Height;
                                    }

                                    if (cur.X - ach.Position.Width - this.BorderPadding.Left < 0)
                                    {
                                        cur.X = ip.Width - this.BorderPadding.Right;
                                        cur.Y = maxHeight + this.ControlPadding.Y;
                                    }
                                }

                                // The child's right edge lands on cur.X, which keeps the rows
                                // aligned to the right padding.
                                ach.Position = new IntRect(cur.X - ach.Position.Width, cur.Y, ach.Position.Width, ach.Position.Height);
                                cur.X -= ach.Position.Width + this.ControlPadding.X;

                                if (checkVScrolling)
                                {
                                    if (ach.Position.Bottom + this.BorderPadding.Bottom > ip.Height)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                if (checkHScrolling)
                                {
                                    if (ach.Position.Left - this.BorderPadding.Left < 0)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutTiledMode.TopRightVertical:
                {
                    var cur = new Point(ip.Width - this.BorderPadding.Right, this.BorderPadding.Top);
                    // minWidth starts at the inner width and follows the leftmost left edge, so a
                    // wrapped column's right edge is that edge minus the spacing.
                    int minWidth = ip.Width;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.X - ach.Position.Width < minWidth)
                                    {
                                        minWidth = cur.X - ach.Position.Width;
                                    }

                                    if (cur.Y + ach.Position.Height + this.BorderPadding.Bottom > ip.Height)
                                    {
                                        // The new column starts at the top padding, left of every
                                        // child placed so far.
                                        cur.X = minWidth - this.ControlPadding.X;
                                        cur.Y = this.BorderPadding.Top;
                                    }
                                }

                                ach.Position = new IntRect(cur.X - ach.Position.Width, cur.Y, ach.Position.Width, ach.Position.Height);
                                cur.Y += ach.Position.Height + this.ControlPadding.Y;

                                if (checkVScrolling)
                                {
                                    if (ach.Position.Bottom + this.BorderPadding.Bottom > ip.Height)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                if (checkHScrolling)
                                {
                                    if (ach.Position.Left - this.BorderPadding.Left < 0)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutTiledMode.BottomLeftHorizontal:
                {
                    // cur.Y is the bottom edge for the next child. minHeight follows the topmost
                    // top, so wrapped rows stack upward from the bottom padding.
                    var cur = new Point(this.BorderPadding.Left, ip.Height - this.BorderPadding.Bottom);
                    int minHeight = ip.Height;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.Y - ach.Position.Height < minHeight)
                                    {
                                        minHeight = cur.Y - ach.Position.Height;
                                    }

                                    if (cur.X + ach.Position.Width + this.BorderPadding.Right > ip.Width)
                                    {
                                        cur.X = this.BorderPadding.Left;
                                        cur.Y = minHeight - this.ControlPadding.Y;
                                    }
                                }

                                // The child's bottom lands on cur.Y, so each child is placed at
                                // cur.Y minus its height.
                                ach.Position = new IntRect(cur.X, cur.Y - ach.Position.Height, ach.Position.Width, ach.Position.Height);
                                cur.X += ach.Position.Width + this.ControlPadding.X;

                                if (checkVScrolling)
                                {
                                    if (ach.Position.Top - this.BorderPadding.Top < 0)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                if (checkHScrolling)
                                {
                                    if (ach.Position.Right + this.BorderPadding.Right > ip.Width)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutTiledMode.BottomLeftVertical:
                {
                    // Columns fill upward from the bottom-left and wrap rightward past the widest
                    // child seen so far.
                    var cur = new Point(this.BorderPadding.Left, ip.Height - this.BorderPadding.Bottom);
                    int maxWidth = 0;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.X + ach.Position.Width > maxWidth)
                                    {
                                        maxWidth = cur.X + ach.Position.Width;
                                    }

                                    if (cur.Y - ach.Position.Height - this.BorderPadding.Top < 0)
                                    {
                                        cur.X = maxWidth + this.ControlPadding.X;
                                        cur.Y = ip.Height - this.BorderPadding.Bottom;
                                    }
                                }

                                ach.Position = new IntRect(cur.X, cur.Y - ach.Position.Height, ach.Position.Width, ach.Position.Height);
                                cur.Y -= ach.Position.Height + this.ControlPadding.Y;

                                if (checkVScrolling)
                                {
                                    if (ach.Position.Top - this.BorderPadding.Top < 0)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                if (checkHScrolling)
                                {
                                    if (ach.Position.Right + this.BorderPadding.Right > ip.Width)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutTiledMode.BottomRightHorizontal:
                {
                    // Rows fill leftward from the bottom-right corner and stack upward when they
                    // wrap.
                    var cur = new Point(ip.Width - this.BorderPadding.Right, ip.Height - this.BorderPadding.Bottom);
                    int minHeight = ip.Height;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.Y - ach.Position.Height < minHeight)
                                    {
                                        minHeight = cur.Y - ach.Position.Height;
                                    }

                                    if (cur.X - ach.Position.Width - this.BorderPadding.Left < 0)
                                    {
                                        cur.X = ip.Width - this.BorderPadding.Right;
                                        cur.Y = minHeight - this.ControlPadding.Y;
                                    }
                                }

                                ach.Position = new IntRect(cur.X - ach.Position.Width, cur.Y - ach.Position.Height, ach.Position.Width, ach.Position.Height);
                                cur.X -= ach.Position.Width + this.ControlPadding.X;

                                if (checkVScrolling)
                                {
                                    if (ach.Position.Top - this.BorderPadding.Top < 0)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                if (checkHScrolling)
                                {
                                    if (ach.Position.Left - this.BorderPadding.Left < 0)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                case LayoutTiledMode.BottomRightVertical:
                {
                    // Columns fill upward from the bottom-right corner and wrap leftward past the
                    // leftmost child edge seen so far.
                    var cur = new Point(ip.Width - this.BorderPadding.Right, ip.Height - this.BorderPadding.Bottom);
                    int minWidth = ip.Width;
                    foreach (var child in this)
                    {
                        if (child is IArrangeable)
                        {
                            var ach = (IArrangeable)child;
                            if (ach.Visible)
                            {
                                if (this.LayoutTiledWrap)
                                {
                                    if (cur.X - ach.Position.Width < minWidth)
                                    {
                                        minWidth = cur.X - ach.Position.Width;
                                    }

                                    if (cur.Y - ach.Position.Height - this.BorderPadding.Top < 0)
                                    {
                                        cur.X = minWidth - this.ControlPadding.X;
                                        cur.Y = ip.Height - this.BorderPadding.Bottom;
                                    }
                                }

                                ach.Position = new IntRect(cur.X - ach.Position.Width, cur.Y - ach.Position.Height, ach.Position.Width, ach.Position.Height);
                                cur.Y -= ach.Position.Height + this.ControlPadding.Y;

                                if (checkVScrolling)
                                {
                                    if (ach.Position.Top - this.BorderPadding.Top < 0)
                                    {
                                        this.ArrangeChildrenTiled(checkHScrolling, false, forceHScrollbar, true);
                                        return;
                                    }
                                }

                                if (checkHScrolling)
                                {
                                    if (ach.Position.Left - this.BorderPadding.Left < 0)
                                    {
                                        this.ArrangeChildrenTiled(false, checkVScrolling, true, forceVScrollbar);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                default:
                    throw new NotSupportedException("LayoutTiledMode '" + this.LayoutTiledMode + "' not supported.");
            }
        }

        /// <summary>
        /// Returns the union of the visible Control children's rects, each grown by the border
        /// padding, in inner-area coordinates; with no visible Control children it is IntRect.Zero.
        /// Example: padding 5 and children at (5,5,50,40) and (60,5,50,80) grow to (0,0)-(60,50)
        /// and (55,0)-(115,90), which gives (0,0)-(115,90).
        /// </summary>
        protected IntRect GetChildRelativeBounds()
        {
            var res = IntRect.Zero;
            foreach (var child in this)
            {
                if (child is Control && ((Control)(object)child).Visible)
                {
                    var cpos = ((Control)(object)child).Position;
                    cpos.Left   -= this.BorderPadding.Left;
                    cpos.Right  += this.BorderPadding.Right;
                    cpos.Top    -= this.BorderPadding.Top;
                    cpos.Bottom += this.BorderPadding.Bottom;
                    // IntRect.Zero marks that no rect has been taken yet, so the first child's
                    // rect becomes the start of the union.
                    if (res == IntRect.Zero)
                    {
                        res = cpos;
                    }
                    else
                    {
                        res = res.Union(cpos);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Compares the padded content bounds with the inner size. left and top are how far the
        /// content starts before the origin; right and btm are how far it extends past the far
        /// edges. A positive overflow, or a negative start, needs a bar.
        /// </summary>
        protected virtual void ArrangeScrollbars(HorizontalScrollbar sbh, VerticalScrollbar sbv)
        {
            if (this.AutoScrollbars)
            {
                var ip = this.InnerPosition;
                // With no usable inner area, both bars are hidden and their ranges reset.
                if (ip.Width <= 0 || ip.Height <= 0)
                {
                    sbh.Visible = false;
                    sbh.MinValue = 0;
                    sbh.MaxValue = 0;

                    sbv.Visible = false;
                    sbv.MinValue = 0;
                    sbv.MaxValue = 0;

                    return;
                }

                // Example: inner 200x100 with content (0,0)-(180,250) gives left 0, right -20, top
                // 0 and btm 150.
                var cr = this.GetChildRelativeBounds();
                int left  = cr.Left;
                int right = cr.Right - ip.Width;
                int top   = cr.Top;
                int btm   = cr.Bottom - ip.Height;

                // The third clause adds a horizontal bar when there is vertical overflow and the
                // spare width is smaller than the vertical bar. In the example, btm 150 > 0, so
                // the horizontal bar appears if VerticalScrollbarWidth exceeds 20.
                if (left < 0 || right > 0 || (btm > top && right > -this.Settings.VerticalScrollbarWidth))
                {
                    sbh.Visible = true;
                    sbh.MinValue = left;
                    sbh.MaxValue = right;
                    // The bars are placed in inner-area coordinates, the horizontal one as a
                    // full-width strip along the bottom edge.
                    sbh.Position = new IntRect(0, ip.Height - this.Settings.HorizontalScrollbarHeight, ip.Width, this.Settings.HorizontalScrollbarHeight);
                }
                else
                {
                    sbh.Visible = false;
                    sbh.MinValue = 0;
                    sbh.MaxValue = 0;
                }

                // The vertical bar follows the same rules. In the example, btm 150 > 0, so it is
                // shown with range 0..150.
                if (top < 0 || btm > 0 || (right > left && btm > -this.Settings.HorizontalScrollbarHeight))
                {
                    sbv.Visible = true;
                    sbv.MinValue = top;
                    sbv.MaxValue = btm;
                    sbv.Position = new IntRect(ip.Width - this.Settings.VerticalScrollbarWidth, 0, this.Settings.VerticalScrollbarWidth, ip.Height);
                }
                else
                {
                    sbv.Visible = false;
                    sbv.MinValue = 0;
                    sbv.MaxValue = 0;
                }

                // When both bars show, each range grows by the other bar's thickness so that
                // content under that bar can be reached. Both bars are shortened so they do not
                // overlap in the corner.
                if (sbh.Visible && sbv.Visible)
                {
                    sbh.MaxValue += this.Settings.VerticalScrollbarWidth;
                    sbv.MaxValue += this.Settings.HorizontalScrollbarHeight;

                    ip.Width  -= this.Settings.VerticalScrollbarWidth;
                    ip.Height -= this.Settings.HorizontalScrollbarHeight;

                    // The inner size shrinks as well, so the paddle ratios below use the area
                    // actually left for content.
                    sbh.Position = new IntRect(sbh.Position.X, sbh.Position.Y, sbh.Position.Width - this.Settings.VerticalScrollbarWidth, sbh.Position.Height);
                    sbv.Position = new IntRect(sbv.Position.X, sbv.Position.Y, sbv.Position.Width, sbv.Position.Height - this.Settings.HorizontalScrollbarHeight);
                }

                // The paddle size is the visible fraction of the content times the track length.
                // Example: ip width 200, content width 400 and a PaddleArea 180 wide give a paddle
                // of 90.
                if (sbh.Visible)
                {
                    sbh.PaddleSize = (int)((ip.Width / (double)cr.Width) * sbh.PaddleArea.Width);
                }

                if (sbv.Visible)
                {
                    sbv.PaddleSize = (int)((ip.Height / (double)cr.Height) * sbv.PaddleArea.Height);
                }
            }
            else
            {
                sbh.Visible = false;
                sbv.Visible = false;

                sbh.MinValue = 0;
                sbh.MaxValue = 0;

                sbv.MinValue = 0;
                sbv.MaxValue = 0;
            }
        }

        /// <summary>
        /// Auto sizing applies only to a box that has a parent; a box without one keeps its
        /// position here.
        /// </summary>
        protected override void AutoPosition(ref IntRect pos)
        {
            if (this.AutoSize && this.Parent != null)
            {
                this.DoAutoSize(ref pos);
            }
        }

        /// <summary>
        /// The size is the content bounds plus the border sizes at scale 1, plus the thickness of
        /// each visible bar. MinSize and MaxSize clamp each non-zero component in that order, so
        /// MaxSize wins when they conflict. Bounds then pulls the right and bottom edges back.
        /// </summary>
        protected virtual void DoAutoSize(ref IntRect pos)
        {
            // Arrange runs first so that the content bounds and bar visibility come from a current
            // layout.
            this.Arrange();

            var cr = this.GetChildRelativeBounds();

            pos.Width = cr.Width;
            pos.Height = cr.Height;

            // Example: content 115x90 with borders of 2 on each side gives 119x94. MinSize (150,0)
            // then makes it 150x94, and MaxSize (0,80) makes it 150x80.
            pos.Width += this.GetBorderSizeLeft(1) + this.GetBorderSizeRight(1);
            pos.Height += this.GetBorderSizeTop(1) + this.GetBorderSizeBottom(1);

            // A vertical bar takes width, so it is added to the width; the horizontal bar is added
            // to the height.
            if (this._sbv.Visible)
            {
                pos.Width += this.Settings.VerticalScrollbarWidth;
            }

            if (this._sbh.Visible)
            {
                pos.Height += this.Settings.HorizontalScrollbarHeight;
            }

            // A zero component means no minimum on that axis.
            if (this.MinSize.Width != 0)
            {
                if (pos.Width < this.MinSize.Width)
                {
                    pos.Width = this.MinSize.Width;
                }
            }

            if (this.MinSize.Height != 0)
            {
                if (pos.Height < this.MinSize.Height)
                {
                    pos.Height = this.MinSize.Height;
                }
            }

            // Maximums apply after minimums, so a MaxSize below MinSize sets the final size.
            if (this.MaxSize.Width != 0)
            {
                if (pos.Width > this.MaxSize.Width)
                {
                    pos.Width = this.MaxSize.Width;
                }
            }

            if (this.MaxSize.Height != 0)
            {
                if (pos.Height > this.MaxSize.Height)
                {
                    pos.Height = this.MaxSize.Height;
                }
            }

            // Only the right and bottom edges are clamped, so Bounds can trim the rect but never
            // moves its top-left corner.
            if (this.Bounds != IntRect.Zero)
            {
                if (pos.Right > this.Bounds.Right)
                {
                    pos.Right = this.Bounds.Right;
                }

                if (pos.Bottom > this.Bounds.Bottom)
                {
                    pos.Bottom = this.Bounds.Bottom;
                }
            }
        }

        /// <summary>
        /// Tests each child's absolute rect against the absolute inner area, not the client rect,
        /// so a child lying only under a scrollbar still counts as in view. Hidden IArrangeable
        /// children go in neither list.
        /// </summary>
        protected virtual void FindVisibleChildren(IList<TChild> visibleChildren, IList<TChild> outOfViewChildren)
        {
            var ip = this.AbsoluteInnerPosition;
            visibleChildren.Clear();
            outOfViewChildren.Clear();
            foreach (var child in this._children)
            {
                if (child is IArrangeable)
                {
                    var ca = (IArrangeable)child;
                    if (ca.Visible)
                    {
                        // AbsolutePosition includes the current scroll offset, which is why
                        // scrolling alone calls this method again.
                        if (ca.AbsolutePosition.IntersectsWith(ip))
                        {
                            visibleChildren.Add(child);
                        }
                        else
                        {
                            outOfViewChildren.Add(child);
                        }
                    }
                }
                else
                {
                    // Children that are not IArrangeable have no position to test, so they are
                    // always in view.
                    visibleChildren.Add(child);
                }
            }
        }

        private void OnArrangeForced(object sender, EventArgs e)
        {
            this.OnArrangeForced();
        }

        /// <summary>
        /// Only marks the layout dirty; the work waits for the next Input, Draw, CenterOn, ScrollTo
        /// or DoAutoSize. Overrides that skip this base call stop child moves and resizes from
        /// re-laying out the box.
        /// </summary>
        protected virtual void OnArrangeForced()
        {
            this._needArrange = true;
        }

        /// <summary>
        /// Keeps the scrollbars on the box's renderer, since they are not in the child list.
        /// </summary>
        private void OnGuiRendererChanged(object sender, PropertyChangedEventArgs e)
        {
            this._sbh.GuiRenderer = this.GuiRenderer;
            this._sbv.GuiRenderer = this.GuiRenderer;
        }

        private void OnScrolled(object sender, PropertyChangedEventArgs e)
        {
            this.OnScrolled(e.Source);
        }

        /// <summary>
        /// The visible split is redone on every scroll, from any source. Only changes whose source
        /// is not Auto raise ScrollLocChanged.
        /// </summary>
        protected virtual void OnScrolled(PropertyChangedSource source)
        {
            this.FindVisibleChildren(this._visibleChildren, this._outOfViewChildren);
            // Auto-sourced scrollbar changes still update visibility but stay silent to listeners.
            if (source != PropertyChangedSource.Auto)
            {
                this.InvokeScrollLocChanged(source);
            }
        }

        /// <summary>
        /// Each Invoke method raises its event only when handlers are attached, with this box as
        /// the sender.
        /// </summary>
        private void InvokeChildAdded(TChild child)
        {
            if (this.ChildAdded != null)
            {
                this.ChildAdded(this, new ChildEventArgs<TChild>(child));
            }
        }

        private void InvokeChildRemoved(TChild child)
        {
            if (this.ChildRemoved != null)
            {
                this.ChildRemoved(this, new ChildEventArgs<TChild>(child));
            }
        }

        private void InvokeOrderChanged()
        {
            if (this.OrderChanged != null)
            {
                this.OrderChanged(this, EventArgs.Empty);
            }
        }

        private void InvokeChildrenArranged()
        {
            if (this.ChildrenArranged != null)
            {
                this.ChildrenArranged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The PropertyChangedEventArgs carry the source, so handlers can tell API writes from Auto
        /// ones.
        /// </summary>
        private void InvokeLayoutModeChanged(PropertyChangedSource source)
        {
            if (this.LayoutModeChanged != null)
            {
                this.LayoutModeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeLayoutStretchedModeChanged(PropertyChangedSource source)
        {
            if (this.LayoutStretchedModeChanged != null)
            {
                this.LayoutStretchedModeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeLayoutTiledModeChanged(PropertyChangedSource source)
        {
            if (this.LayoutTiledModeChanged != null)
            {
                this.LayoutTiledModeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeLayoutTiledWrapChanged(PropertyChangedSource source)
        {
            if (this.LayoutTiledWrapChanged != null)
            {
                this.LayoutTiledWrapChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeBorderPaddingChanged(PropertyChangedSource source)
        {
            if (this.BorderPaddingChanged != null)
            {
                this.BorderPaddingChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeControlPaddingChange(PropertyChangedSource source)
        {
            if (this.ControlPaddingChanged != null)
            {
                this.ControlPaddingChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeAutoScrollbarsChanged(PropertyChangedSource source)
        {
            if (this.AutoScrollbarsChanged != null)
            {
                this.AutoScrollbarsChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeUseStencilChanged(PropertyChangedSource source)
        {
            if (this.UseStencilChanged != null)
            {
                this.UseStencilChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeUseMouseWheelChanged(PropertyChangedSource source)
        {
            if (this.UseMouseWheelChanged != null)
            {
                this.UseMouseWheelChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeScrollLocChanged(PropertyChangedSource source)
        {
            if (this.ScrollLocChanged != null)
            {
                this.ScrollLocChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeAutoSizeChanged(PropertyChangedSource source)
        {
            if (this.AutoSizeChanged != null)
            {
                this.AutoSizeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeMinSizeChanged(PropertyChangedSource source)
        {
            if (this.MinSizeChanged != null)
            {
                this.MinSizeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeMaxSizeChanged(PropertyChangedSource source)
        {
            if (this.MaxSizeChanged != null)
            {
                this.MaxSizeChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeBoundsChanged(PropertyChangedSource source)
        {
            if (this.BoundsChanged != null)
            {
                this.BoundsChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        private void InvokeClipChildrenChanged(PropertyChangedSource source)
        {
            if (this.ClipChildrenChanged != null)
            {
                this.ClipChildrenChanged(this, new PropertyChangedEventArgs(source));
            }
        }

        /// <summary>
        /// A mode change always dirties the layout, because every mode places children differently
        /// and None stops placing them.
        /// </summary>
        protected void SetLayoutMode(LayoutMode value, PropertyChangedSource source)
        {
            var prev = this.p_layoutMode;
            this.p_layoutMode = value;
            if (prev != this.p_layoutMode)
            {
                this.InvokeLayoutModeChanged(source);
                this._needArrange = true;
            }
        }

        /// <summary>
        /// The stretched mode is stored even when it is not in use. It dirties the layout only
        /// under Stretched; otherwise it takes effect when LayoutMode switches, and that switch
        /// dirties the layout itself.
        /// </summary>
        protected void SetLayoutStretchedMode(LayoutStretchedMode value, PropertyChangedSource source)
        {
            var prev = this.p_layoutStretchedMode;
            this.p_layoutStretchedMode = value;
            if (prev != this.p_layoutStretchedMode)
            {
                this.InvokeLayoutStretchedModeChanged(source);
                if (this.LayoutMode == LayoutMode.Stretched)
                {
                    this._needArrange = true;
                }
            }
        }

        protected void SetLayoutTiledMode(LayoutTiledMode value, PropertyChangedSource source)
        {
            var prev = this.p_layoutTiledMode;
            this.p_layoutTiledMode = value;
            if (prev != this.p_layoutTiledMode)
            {
                this.InvokeLayoutTiledModeChanged(source);
                if (this.LayoutMode == LayoutMode.Tiled)
                {
                    this._needArrange = true;
                }
            }
        }

        protected void SetLayoutTiledWrap(bool value, PropertyChangedSource source)
        {
            var prev = this.p_layoutTiledWrap;
            this.p_layoutTiledWrap = value;
            if (prev != this.p_layoutTiledWrap)
            {
                this.InvokeLayoutTiledWrapChanged(source);
                if (this.LayoutMode == LayoutMode.Tiled)
                {
                    this._needArrange = true;
                }
            }
        }

        /// <summary>
        /// Padding feeds every layout mode except None, so None skips the re-layout.
        /// </summary>
        protected void SetBorderPadding(BorderPadding value, PropertyChangedSource source)
        {
            var prev = this.p_borderPadding;
            this.p_borderPadding = value;
            if (prev != this.p_borderPadding)
            {
                this.InvokeBorderPaddingChanged(source);
                if (this.LayoutMode != LayoutMode.None)
                {
                    this._needArrange = true;
                }
            }
        }

        protected void SetControlPadding(ControlPadding value, PropertyChangedSource source)
        {
            var prev = this.p_controlPadding;
            this.p_controlPadding = value;
            if (prev != this.p_controlPadding)
            {
                this.InvokeControlPaddingChange(source);
                if (this.LayoutMode != LayoutMode.None)
                {
                    this._needArrange = true;
                }
            }
        }

        /// <summary>
        /// Toggling AutoScrollbars always re-lays out, because it changes both the overflow checks
        /// and the bar visibility.
        /// </summary>
        protected void SetAutoScrollbars(bool value, PropertyChangedSource source)
        {
            var prev = this.p_autoScrollbars;
            this.p_autoScrollbars = value;
            if (prev != this.p_autoScrollbars)
            {
                this.InvokeAutoScrollbarsChanged(source);
                this._needArrange = true;
            }
        }

        /// <summary>
        /// The stencil setting is read by each DrawChildren call, so no re-layout is needed.
        /// </summary>
        protected void SetUseStencil(bool value, PropertyChangedSource source)
        {
            var prev = this.p_useStencil;
            this.p_useStencil = value;
            if (prev != this.p_useStencil)
            {
                this.InvokeUseStencilChanged(source);
            }
        }

        protected void SetUseMouseWheel(bool value, PropertyChangedSource source)
        {
            var prev = this.p_useMouseWheel;
            this.p_useMouseWheel = value;
            if (prev != this.p_useMouseWheel)
            {
                this.InvokeUseMouseWheelChanged(source);
            }
        }

        /// <summary>
        /// Both bar values are written, and the event depends on the location read back from the
        /// bars afterwards rather than on the requested point. Each write also goes through
        /// OnScrolled through ValueChanged.
        /// </summary>
        protected void SetScrollLoc(Point value, PropertyChangedSource source)
        {
            var prev = this.ScrollLoc;
            this._sbh.Value = value.X;
            this._sbv.Value = value.Y;
            // Comparing what the bars hold before and after means a write that leaves both values
            // unchanged raises no event.
            if (prev != this.ScrollLoc)
            {
                this.InvokeScrollLocChanged(source);
            }
        }

        /// <summary>
        /// AutoSize and the size limits affect this box's own size, not its children's layout, so
        /// they set the auto-position flag instead of _needArrange.
        /// </summary>
        protected void SetAutoSize(bool value, PropertyChangedSource source)
        {
            var prev = this.p_autoSize;
            this.p_autoSize = value;
            if (prev != this.p_autoSize)
            {
                this.InvokeAutoSizeChanged(source);
                this.SetNeedAutoPosition();
            }
        }

        /// <summary>
        /// MinSize takes effect at the next DoAutoSize, which the auto-position flag requests.
        /// </summary>
        protected void SetMinSize(Size value, PropertyChangedSource source)
        {
            var prev = this.p_minSize;
            this.p_minSize = value;
            if (prev != this.p_minSize)
            {
                this.InvokeMinSizeChanged(source);
                this.SetNeedAutoPosition();
            }
        }

        protected void SetMaxSize(Size value, PropertyChangedSource source)
        {
            var prev = this.p_maxSize;
            this.p_maxSize = value;
            if (prev != this.p_maxSize)
            {
                this.InvokeMaxSizeChanged(source);
                this.SetNeedAutoPosition();
            }
        }

        /// <summary>
        /// Bounds clamps only the right and bottom edges in DoAutoSize, so a change requests a new
        /// auto-position.
        /// </summary>
        protected void SetBounds(IntRect value, PropertyChangedSource source)
        {
            var prev = this.p_bounds;
            this.p_bounds = value;
            if (prev != this.p_bounds)
            {
                this.InvokeBoundsChanged(source);
                this.SetNeedAutoPosition();
            }
        }

        /// <summary>
        /// Clipping is read by each DrawChildren call, so only the event is needed.
        /// </summary>
        protected void SetClipChildren(bool value, PropertyChangedSource source)
        {
            var prev = this.p_clipChildren;
            this.p_clipChildren = value;
            if (prev != this.p_clipChildren)
            {
                this.InvokeClipChildrenChanged(source);
            }
        }
    }
}
