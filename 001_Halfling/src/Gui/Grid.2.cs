/*
 * A generic container that lays out children in a grid of fixed-size cells, addressed by column
 * and then row, and adds horizontal and vertical scrollbars when the content overflows. Children
 * sit in column lists in _children, and column widths and row heights live in parallel lists.
 * Adding, removing or resizing cells, changing padding, and a child's position or visibility
 * changing only set _needArrange. Arrange then does the layout lazily at the start of Input and
 * Draw: it places each child in its cell, decides the scrollbars, and splits children into visible
 * and out-of-view lists that input and drawing walk. Scrolling shifts children through
 * IParent.GetRelativeChildOffset and re-sorts only the visibility lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Gui {
	/// <summary>
	/// Child alignment
	/// First x is column, second is row
	/// </summary>
	public class Grid<TChild> : Control, IParent, IAutoSizeable
		where TChild : class, IGui, IArrangeable
	{
		/// <summary>
		/// Raised from the indexer setter with the child and its column and row.
		/// </summary>
		public event System.EventHandler<GridChildEventArgs<TChild>> ChildAdded;
		public event System.EventHandler<GridChildEventArgs<TChild>> ChildRemoved;
		public event System.EventHandler<GridColumnEventArgs> ColumnAdded;
		public event System.EventHandler<GridColumnEventArgs> ColumnRemoved;
		public event System.EventHandler<GridColumnEventArgs> ColumnResized;
		public event System.EventHandler<GridRowEventArgs> RowAdded;
		public event System.EventHandler<GridRowEventArgs> RowRemoved;
		public event System.EventHandler<GridRowEventArgs> RowResized;
		/// <summary>
		/// The property events carry the change source: API for the public setters, Auto for the
		/// IAutoSizeable ones.
		/// </summary>
		public event System.EventHandler<PropertyChangedEventArgs> BorderPaddingChanged;
		public event System.EventHandler<PropertyChangedEventArgs> ControlPaddingChanged;
		public event System.EventHandler<PropertyChangedEventArgs> AutoScrollbarsChanged;
		public event System.EventHandler<PropertyChangedEventArgs> UseStencilChanged;
		public event System.EventHandler<PropertyChangedEventArgs> UseMouseWheelChanged;
		public event System.EventHandler<PropertyChangedEventArgs> ScrollLocChanged;
		public event System.EventHandler<PropertyChangedEventArgs> AutoSizeChanged;
		public event System.EventHandler<PropertyChangedEventArgs> MinSizeChanged;
		public event System.EventHandler<PropertyChangedEventArgs> MaxSizeChanged;
		public event System.EventHandler<PropertyChangedEventArgs> BoundsChanged;
		public event System.EventHandler<PropertyChangedEventArgs> ClipChildrenChanged;

		/// <summary>
		/// _children holds one list per column, so its count always matches _colWidths.
		/// </summary>
		public int ColumnCount {
			get { return _colWidths.Count; }
		}

		/// <summary>
		/// Each column list holds RowCount entries, with null marking an empty cell.
		/// </summary>
		public int RowCount {
			get { return _rowHeights.Count; }
		}

		/// <summary>
		/// A read-only wrapper over the list that FindVisibleChildren refills, so it reflects the
		/// latest arrange or scroll.
		/// </summary>
		public ReadOnlyCollection<TChild> VisibleChildren {
			get { return _visibleChildren.AsReadOnly(); }
		}

		/// <summary>
		/// Column comes first; an index out of range throws from the inner List. Assigning the
		/// child a cell already holds detaches it and attaches it again, raising ChildRemoved and
		/// then ChildAdded.
		/// </summary>
		public TChild this[int col, int row] {
			get { return _children [col] [row]; }
			set {
				var oldChild = _children [col] [row];
				if (oldChild != null) {
					// Detach first so the old child no longer reports this grid as parent or
					// forces rearranges through its events.
					oldChild.SettableParent = null;
					((IArrangeable)oldChild).PositionChanged -= OnArrangeForced;
					((IArrangeable)oldChild).VisibleChanged -= OnArrangeForced;
					// Raised while the cell still holds the old child.
					InvokeChildRemoved (oldChild, col, row);
					_needArrange = true;
					_children [col] [row] = null;
				}

				// Assigning null only empties the cell.
				if (value != null) {
					value.SettableParent = this;
					((IArrangeable)value).PositionChanged += OnArrangeForced;
					((IArrangeable)value).VisibleChanged += OnArrangeForced;
					// Raised before the cell is assigned, so a handler reading this cell at that
					// point sees null.
					InvokeChildAdded (value, col, row);
					_needArrange = true;
					_children [col] [row] = value;
				}
			}
		}

        [Serial, Optional]
		public BorderPadding BorderPadding { get { return p_borderPadding; } set { SetBorderPadding (value, PropertyChangedSource.API); } }
        [Serial, Optional]
		public ControlPadding ControlPadding { get { return p_controlPadding; } set { SetControlPadding (value, PropertyChangedSource.API); } }
        [Serial, Optional]
		public bool AutoScrollbars { get { return p_autoScrollbars; } set { SetAutoScrollbars (value, PropertyChangedSource.API); } }
        [Serial, Optional]
		public bool UseStencil { get { return p_useStencil; } set { SetUseStencil (value, PropertyChangedSource.API); } }
        [Serial, Optional]
		public bool UseMouseWheel { get { return p_useMouseWheel; } set { SetUseMouseWheel (value, PropertyChangedSource.API); } }
        /// <summary>
        /// Not stored: read from the two scrollbar values, and set by writing both of them.
        /// </summary>
        [Serial, Optional]
		public Point ScrollLoc { get { return new Point (_sbh.Value, _sbv.Value); } set { SetScrollLoc (value, PropertyChangedSource.API); } }
		/// <summary>
		/// When scrollbars are hidden, ArrangeScrollbars resets their ranges to zero, so this
		/// becomes an empty rectangle at the origin.
		/// </summary>
		public IntRect ScrollRange { get { return IntRect.FromEdges (_sbh.MinValue, _sbv.MinValue, _sbh.MaxValue, _sbv.MaxValue); } }
        [Serial, Optional]
		public bool AutoSize { get { return p_autoSize; } set { SetAutoSize (value, PropertyChangedSource.API); } }
        [Serial, Optional]
		public Size MinSize { get { return p_minSize; } set { SetMinSize (value, PropertyChangedSource.API); } }
		/// <summary>
		/// The explicit interface setters use the same setters with source Auto, so listeners can
		/// tell automatic changes from API calls.
		/// </summary>
		Size IAutoSizeable.MinSize { get { return p_minSize; } set { SetMinSize (value, PropertyChangedSource.Auto); } }
        [Serial, Optional]
		public Size MaxSize { get { return p_maxSize; } set { SetMaxSize (value, PropertyChangedSource.API); } }
		Size IAutoSizeable.MaxSize { get { return p_maxSize; } set { SetMaxSize (value, PropertyChangedSource.Auto); } }
        [Serial, Optional]
		public IntRect Bounds { get { return p_bounds; } set { SetBounds (value, PropertyChangedSource.API); } }
		IntRect IAutoSizeable.Bounds { get { return p_bounds; } set { SetBounds (value, PropertyChangedSource.Auto); } }
        [Serial, Optional (true)]
		public bool ClipChildren { get { return p_clipChildren; } set { SetClipChildren (value, PropertyChangedSource.API); } }

        /// <summary>
        /// Hides the base Settings with the grid's own, which also supplies the scrollbar thickness
        /// used during arranging.
        /// </summary>
        [Serial (Read = false)]
		public new Grid.GridSettings Settings { get; private set; }

		public Grid (Display dis)
			: this (dis, Grid.GridSettings.Default) {}

		/// <summary>
		/// Settings is checked for null before its ControlSettings reach the base constructor. Both
		/// scrollbars start hidden; ArrangeScrollbars decides when to show them.
		/// </summary>
		public Grid (Display dis, Grid.GridSettings settings)
			: base (Control.ThrowIfNull (settings, "settings").ControlSettings) {
			Settings = settings;
			Static = true;

			_sbh = new HorizontalScrollbar (dis, settings.HorizontalScrollbarSettings) {
				DrawFlags = settings.HorizontalScrollbarDrawFlags,
				Holdable = settings.HorizontalScrollbarHoldable,
				IncrementCount = settings.HorizontalScrollbarIncrementCount,
				Visible = false,
				PaddleShape = PaddleShape.Custom
			};
			// Scrolling re-sorts the visible children through OnScrolled.
			_sbh.ValueChanged += OnScrolled;
			((IGui)_sbh).SettableParent = this;

			_sbv = new VerticalScrollbar (dis, settings.VerticalScrollbarSettings) {
				DrawFlags = settings.VerticalScrollbarDrawFlags,
				Holdable = settings.VerticalScrollbarHoldable,
				IncrementCount = settings.VerticalScrollbarIncrementCount,
				Visible = false,
				PaddleShape = PaddleShape.Custom
			};
			_sbv.ValueChanged += OnScrolled;
			((IGui)_sbv).SettableParent = this;

			// Makes the first Input or Draw lay out the grid.
			_needArrange = true;

			// A new size changes scrollbar needs and which children are in view, so it forces a
			// rearrange.
			SizeChanged += OnArrangeForced;
			GuiRendererChanged += OnGuiRendererChanged;
		}

		/// <summary>
		/// Arrange runs first so child positions, scrollbars and visibility lists are current
		/// before input is handled.
		/// </summary>
		public override void Input (Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, double volume) {
			Arrange ();
			base.Input (mouse, kb, clock, cm, squawker, scale, volume);
		}

		public override void Draw (Display dis, Clock clock, Vector scale) {
			Arrange ();
			base.Draw (dis, clock, scale);
		}

		public void AddColumn (int width) {
			InsertColumn (ColumnCount, width);
		}

		/// <summary>
		/// A null sequence throws before any column is added; otherwise columns are appended in
		/// order, each raising ColumnAdded.
		/// </summary>
		public void AddColumnRange (IEnumerable<int> widths) {
			if (widths == null) {
				throw new System.ArgumentNullException ("widths");
			}

			foreach (int width in widths) {
				AddColumn (width);
			}
		}

		/// <summary>
		/// index may range from 0 to ColumnCount. The new column is padded with RowCount nulls so
		/// that every column keeps the same length; with 3 rows, inserting at index 1 adds a list
		/// of three nulls there.
		/// </summary>
		public virtual void InsertColumn (int index, int width) {
			_colWidths.Insert (index, width);
			_children.Insert (index, new List<TChild> (RowCount));
			for (int i = 0; i < RowCount; ++i) {
				_children [index].Add (null);
			}
			InvokeColumnAdded (index);
			_needArrange = true;
		}

		/// <summary>
		/// Cells are cleared through the indexer first, so each child is detached and ChildRemoved
		/// fires before ColumnRemoved.
		/// </summary>
		public virtual void RemoveColumnAt (int index) {
			for (int i = 0; i < RowCount; ++i) {
				this [index, i] = null;
			}
			_colWidths.RemoveAt (index);
			_children.RemoveAt (index);
			InvokeColumnRemoved (index);
			_needArrange = true;
		}

		public int GetColumnWidth (int col) {
			return _colWidths [col];
		}

		/// <summary>
		/// There is no equality check, so ColumnResized fires even when the width is unchanged.
		/// </summary>
		public void SetColumnWidth (int col, int width) {
			_colWidths [col] = width;
			_needArrange = true;
			InvokeColumnResized (col);
		}

		public void AddRow (int height) {
			InsertRow (RowCount, height);
		}

		public void AddRowRange (IEnumerable<int> heights) {
			if (heights == null) {
				throw new System.ArgumentNullException ("heights");
			}

			foreach (int height in heights) {
				AddRow (height);
			}
		}

		/// <summary>
		/// A null is inserted at the same index in every column list to keep the columns aligned.
		/// </summary>
		public virtual void InsertRow (int index, int height) {
			_rowHeights.Insert (index, height);
			for (int i = 0; i < ColumnCount; ++i) {
				_children [i].Insert (index, null);
			}
			InvokeRowAdded (index);
			_needArrange = true;
		}

		/// <summary>
		/// Children are detached through the indexer before the row entries are removed from each
		/// column.
		/// </summary>
		public virtual void RemoveRowAt (int index) {
			for (int i = 0; i < ColumnCount; ++i) {
				this [i, index] = null;
			}
			_rowHeights.RemoveAt (index);
			for (int i = 0; i < ColumnCount; ++i) {
				_children [i].RemoveAt (index);
			}
			InvokeRowRemoved (index);
			_needArrange = true;
		}

		public int GetRowHeight (int row) {
			return _rowHeights [row];
		}

		public void SetRowHeight (int row, int height) {
			_rowHeights [row] = height;
			_needArrange = true;
			InvokeRowResized (row);
		}

		/// <summary>
		/// Columns go first, from last to first, which detaches every child. The rows are then
		/// removed while there are no columns left, so only their heights are dropped and
		/// RowRemoved raised.
		/// </summary>
		public virtual void Clear () {
			while (ColumnCount > 0) {
				RemoveColumnAt (ColumnCount - 1);
			}

			while (RowCount > 0) {
				RemoveRowAt (RowCount - 1);
			}
		}

		/// <summary>
		/// Returns the cell rectangle relative to the grid's inner area, before any scroll offset.
		/// x is the left border, plus one ControlPadding.X per preceding column, plus the preceding
		/// widths. With a left border of 4, padding 2, widths [10,20,30] and col 2: x = 4 + 4 + 30
		/// = 38, and w = 30.
		/// </summary>
		public IntRect GetCellPosition (int col, int row) {
			int x = BorderPadding.Left + col * ControlPadding.X;
			int y = BorderPadding.Top + row * ControlPadding.Y;
			int w = _colWidths [col];
			int h = _rowHeights [row];
			for (int i = 0; i < col; ++i) {
				x += _colWidths [i];
			}
			for (int i = 0; i < row; ++i) {
				y += _rowHeights [i];
			}
			return new IntRect (x, y, w, h);
		}

		/// <summary>
		/// Arranges first so scrollbar visibility is current. It then sets each visible scrollbar
		/// so the cell's center lands mid-view; a center y of 150 in a 100-high grid sets the
		/// vertical value to 100.
		/// </summary>
		public void CenterOn (int col, int row) {
			if (_needArrange) {
				Arrange ();
			}

			Point relPosition = GetCellPosition (col, row).Center;
			if (_sbv.Visible) {
				_sbv.Value = relPosition.Y - Position.Height / 2;
			}

			if (_sbh.Visible) {
				_sbh.Value = relPosition.X - Position.Width / 2;
			}
		}

		/// <summary>
		/// Like CenterOn, but it aligns the cell's top-left with the view's top-left. Axes whose
		/// scrollbar is hidden are left alone.
		/// </summary>
		public void ScrollTo (int col, int row) {
			if (_needArrange) {
				Arrange ();
			}

			Point relPosition = GetCellPosition (col, row).TopLeft;
			if (_sbv.Visible) {
				_sbv.Value = relPosition.Y;
			}

			if (_sbh.Visible) {
				_sbh.Value = relPosition.X;
			}
		}

		/// <summary>
		/// Unlike AutoPosition, it runs whatever AutoSize and Parent are, and applies the result as
		/// an API change.
		/// </summary>
		public void DoAutoSize () {
			IntRect pos = Position;
			DoAutoSize (ref pos);
			SetPosition (pos, PropertyChangedSource.API);
		}

		/// <summary>
		/// Scrollbars get the grid's own state. Cell children get the client state, which is Normal
		/// while the mouse is over a scrollbar rather than the client rect.
		/// </summary>
		InputState IParent.GetClientInputState (IGui child) {
			// We don't want our slider to stop working when we click on it
			if (child == _sbv || child == _sbh) {
				return InputState;
			} else {
				// But we want the children to stop working when we click on the scrollbars
				return _clientInputState;
			}
		}

		/// <summary>
		/// Cell children are shifted by the scroll values of visible scrollbars only. A vertical
		/// value of 40 moves a child whose cell starts at y 50 to y 10.
		/// </summary>
		Point IParent.GetRelativeChildOffset (IGui child) {
			Point result = new Point (0, 0);

			// Don't include the scrollbar offsets in the
			// scrollbars themselves
			if (child != _sbv && child != _sbh) {
				if (_sbh.Visible) {
					result.X -= _sbh.Value;
				}
				if (_sbv.Visible) {
					result.Y -= _sbv.Value;
				}
			}

			return result;
		}

		Point IParent.GetAbsoluteChildOffset (IGui child) {
			Point parent = AbsoluteInnerLocation;
			Point relative = ((IParent)this).GetRelativeChildOffset (child);
			return new Point (parent.X + relative.X, parent.Y + relative.Y);
		}

		/// <summary>
		/// Column-major order over non-empty cells, then the horizontal and vertical scrollbars.
		/// </summary>
		IEnumerable<IGui> IParent.GetChildren () {
			return EnumerateChildrenAndScrollbars ();
		}

		/// <summary>
		/// True if any child before stop reacted, false once stop is reached. If stop is not a
		/// child, every child is checked.
		/// </summary>
		bool IParent.CheckChildReacted (IGui stop) {
			foreach (IGui child in EnumerateChildrenAndScrollbars()) {
				if (child == stop) {
					return false;
				} else if (child.Reacted) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Scrollbars are yielded whether visible or not, so callers see them in every enumeration.
		/// </summary>
		private IEnumerable<IGui> EnumerateChildrenAndScrollbars () {
			for (int c = 0; c < ColumnCount; ++c) {
				for (int r = 0; r < RowCount; ++r) {
					TChild child = this [c, r];
					if (child != null) {
						yield return child;
					}
				}
			}
			yield return _sbh;
			yield return _sbv;
		}

		/// <summary>
		/// The absolute inner rectangle, cut at the top of the horizontal scrollbar and the left of
		/// the vertical one when they are visible, then scaled.
		/// </summary>
		protected Halfling.Geometry.Dim2.IntRect GetClientRect (Vector scale) {
			IntRect pos = AbsoluteInnerPosition;
			if (_sbh.Visible) {
				pos.Bottom = _sbh.AbsolutePosition.Top;
			}

			if (_sbv.Visible) {
				pos.Right = _sbv.AbsolutePosition.Left;
			}

			return Scaling.Scaled (pos, scale);
		}

		protected override IntRect GetAutoHideZone () {
			return GetClientRect (new Vector (1, 1));
		}

		/// <summary>
		/// base.UpdateState produces the grid's input state, which the client state and the child
		/// updates then depend on.
		/// </summary>
		protected override void UpdateState (Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, double volume, out InputState inputState, out bool reacted) {
			base.UpdateState (mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, out inputState, out reacted);

			UpdateClientState (mouse, kb, clock, cm, squawker, scale, pos, innerPos, inputState, out _clientInputState);
			UpdateChildren (mouse, kb, clock, cm, squawker, scale, pos, innerPos, volume, ref reacted);
		}

		/// <summary>
		/// Over or Down pass through only while the mouse is inside the scaled client rect, so
		/// hovering a scrollbar leaves children Normal.
		/// </summary>
		protected virtual void UpdateClientState (Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, InputState inputState, out InputState clientInputState) {
			// The client area doesn't get inputs from the scrollbars
			// so it stays the same if the above state is the same as the
			// current state
			if (inputState == InputState.Disabled) {
				clientInputState = InputState.Disabled;
			} else if ((inputState == InputState.Over || inputState == InputState.Down) && GetClientRect (scale).Contains (mouse.Location)) {
				clientInputState = inputState;
			} else {
				clientInputState = InputState.Normal;
			}
		}

		/// <summary>
		/// Visible children get input in reverse draw order, so the last drawn, which sits on top,
		/// gets it first. Scrollbars come after them.
		/// </summary>
		protected virtual void UpdateChildren (Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, Vector scale, IntRect pos, IntRect innerPos, double volume, ref bool reacted) {
			for (int i = _visibleChildren.Count - 1; i >= 0; --i) {
				_visibleChildren [i].Input (mouse, kb, clock, cm, squawker, scale, volume);
				reacted = reacted || _visibleChildren [i].Reacted;
			}
			_sbh.Input (mouse, kb, clock, cm, squawker, scale, volume);
			_sbv.Input (mouse, kb, clock, cm, squawker, scale, volume);

			// The wheel scrolls vertically when that bar is visible and horizontally only
			// otherwise. A positive velocity moves back by one IncrementCount.
			if (UseMouseWheel && (InputState == InputState.Over || InputState == InputState.Down)) {
				if (_sbv.Visible) {
					if (mouse.WheelVelocity > 0) {
						_sbv.Value -= _sbv.IncrementCount;
					} else if (mouse.WheelVelocity < 0) {
						_sbv.Value += _sbv.IncrementCount;
					}
				} else if (_sbh.Visible) {
					if (mouse.WheelVelocity > 0) {
						_sbh.Value -= _sbh.IncrementCount;
					} else if (mouse.WheelVelocity < 0) {
						_sbh.Value += _sbh.IncrementCount;
					}
				}
			}
		}

		protected override void Draw (Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos) {
			base.Draw (dis, clock, scale, pos, innerPos);
			DrawChildren (dis, clock, scale, pos, innerPos);
		}

		/// <summary>
		/// Left empty so the base Draw paints no background; DrawChildren paints it inside the
		/// client rect through base.DrawCenter and base.DrawSprite.
		/// </summary>
		protected override void DrawCenter (Display dis, ISprite sprite, Vector scale, IntRect pos) {}
		protected override void DrawSprite (Display dis, ISprite sprite, Vector scale, IntRect pos) {}

		/// <summary>
		/// Everything up to the scrollbars runs inside a pushed display state scoped by using. The
		/// scrollbars are drawn after that scope and so outside the child clip.
		/// </summary>
		protected virtual void DrawChildren (Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos) {
			if (dis == null) {
				throw new System.ArgumentNullException ("dis");
			}

			IntRect clientRect = GetClientRect (scale);
			using (dis.PushState ()) {
				if (ClipChildren) {
					GuiRenderer.Clip (dis, scale, clientRect, this);
				}

				// The caller's stencil settings are saved so the stencil path can put them back.
				var oldStencilRef = dis.State.StencilReference;
				bool oldStencilWriteEnabled = dis.State.StencilWritingEnable;
				bool oldStencilEnabled = dis.State.StencilTestingEnable;

				// Clears the stencil buffer to 0 and enables writing with reference 1 while the
				// children draw.
				if (UseStencil) {
					dis.ClearStencilBuffer (0);
					dis.State.StencilReference = 1;
					dis.State.StencilWritingEnable = true;
				}

				// Without the stencil, the background is drawn before the children so they appear
				// over it.
				if (!UseStencil) {
					if ((DrawFlags & DrawFlags.Center) != 0) {
						base.DrawCenter (dis, GetCurAppearance ().Center, scale, clientRect);
					}

					if (GetCurSprite () != null) {
						base.DrawSprite (dis, GetCurSprite (), scale, clientRect);
					}
				}

				for (int i = 0; i < _visibleChildren.Count; ++i) {
					_visibleChildren [i].Draw (dis, clock, scale);
				}
				// Out-of-view children still get OutOfView every frame.
				foreach (TChild c in _outOfViewChildren) {
					c.OutOfView (dis, clock, scale);
				}

				// With the stencil, the background is drawn after the children with stencil
				// testing on, using the reference the children drew with. The saved values are
				// restored afterwards.
				if (UseStencil) {
					dis.State.StencilWritingEnable = oldStencilWriteEnabled;
					dis.State.StencilTestingEnable = true;

					if ((DrawFlags & DrawFlags.Center) != 0) {
						base.DrawCenter (dis, GetCurAppearance ().Center, scale, clientRect);
					}

					if (GetCurSprite () != null) {
						base.DrawSprite (dis, GetCurSprite (), scale, clientRect);
					}

					dis.State.StencilReference = oldStencilRef;
					dis.State.StencilTestingEnable = oldStencilEnabled;
				}
			}

			_sbh.Draw (dis, clock, scale);
			_sbv.Draw (dis, clock, scale);
		}

		/// <summary>
		/// When the grid itself is out of view, every child in every cell gets OutOfView, including
		/// children whose Visible is false.
		/// </summary>
		protected override void HandleOutOfView (Display dis, Clock clock, Vector scale) {
			base.HandleOutOfView (dis, clock, scale);
			foreach (List<TChild> colList in _children) {
				foreach (TChild child in colList) {
					if (child != null) {
						child.OutOfView (dis, clock, scale);
					}
				}
			}
		}

		/// <summary>
		/// The order matters: cell positions first, then scrollbars, which need the content bounds,
		/// then visibility, which compares positions. The flag is cleared only after these steps,
		/// so any PositionChanged raised while children are repositioned is discarded instead of
		/// forcing another pass.
		/// </summary>
		protected virtual void Arrange () {
			if (_needArrange) {
				ArrangeChildren ();
				ArrangeScrollbars ();
				FindVisibleChildren (_visibleChildren, _outOfViewChildren);
				_needArrange = false;
				SetNeedAutoPosition ();
			}
		}

		/// <summary>
		/// Each child is sized to fill its whole cell.
		/// </summary>
		protected virtual void ArrangeChildren () {
			for (int c = 0; c < ColumnCount; ++c) {
				for (int r = 0; r < RowCount; ++r) {
					if (this [c, r] != null) {
						IntRect childSize = GetCellPosition (c, r);
						this [c, r].Position = childSize;
					}
				}
			}
		}

		/// <summary>
		/// The total content size from the origin: both borders, one padding between each pair of
		/// cells, and all cell sizes. With borders 4 and 4, padding 2 and widths [10,20,30]: width
		/// = 8 + 4 + 60 = 72.
		/// </summary>
		private IntRect GetChildRelativeBounds () {
			int width = BorderPadding.Left + BorderPadding.Right + (ColumnCount - 1) * ControlPadding.X;
			for (int i = 0; i < ColumnCount; ++i) {
				width += _colWidths [i];
			}

			int height = BorderPadding.Top + BorderPadding.Bottom + (RowCount - 1) * ControlPadding.Y;
			for (int i = 0; i < RowCount; ++i) {
				height += _rowHeights [i];
			}

			return new IntRect (0, 0, width, height);
		}

		/// <summary>
		/// Turning AutoScrollbars off, or an empty inner area, hides both bars and zeroes their
		/// ranges.
		/// </summary>
		protected virtual void ArrangeScrollbars () {
			if (!AutoScrollbars) {
				_sbh.Visible = false;
				_sbv.Visible = false;
				_sbh.MinValue = 0;
				_sbh.MaxValue = 0;
				_sbv.MinValue = 0;
				_sbv.MaxValue = 0;
				return;
			}

			IntRect pos = InnerPosition;
			if (pos.Width <= 0 || pos.Height <= 0) {
				_sbh.Visible = false;
				_sbh.MinValue = 0;
				_sbh.MaxValue = 0;
				_sbv.Visible = false;
				_sbv.MinValue = 0;
				_sbv.MaxValue = 0;
				return;
			}

			// A positive max means the content is larger than the view on that axis, and the max
			// is the furthest scroll value.
			IntRect childrenBounds = GetChildRelativeBounds ();
			int horiMin = childrenBounds.Left;
			int horiMax = childrenBounds.Right - pos.Width;
			int vertMin = childrenBounds.Top;
			int vertMax = childrenBounds.Bottom - pos.Height;

			// Horizontal overflow shows the bar. So does vertical overflow when the vertical bar
			// would leave too little width: in a 100×100 view with 95×200 content and a vertical
			// bar 10 wide, horiMax is -5, which is greater than -10, so both bars show.
			if (horiMin < 0 || horiMax > 0 || (vertMax > vertMin && horiMax > -Settings.VerticalScrollbarWidth)) {
				_sbh.Visible = true;
				_sbh.MinValue = horiMin;
				_sbh.MaxValue = horiMax;
				// The horizontal bar spans the bottom of the inner area, the vertical bar the
				// right edge; both are positioned relative to the inner area.
				_sbh.Position = new IntRect (0, pos.Height - Settings.HorizontalScrollbarHeight, pos.Width, Settings.HorizontalScrollbarHeight);
			} else {
				_sbh.Visible = false;
				_sbh.MinValue = 0;
				_sbh.MaxValue = 0;
			}

			if (vertMin < 0 || vertMax > 0 || (horiMax > horiMin && vertMax > -Settings.HorizontalScrollbarHeight)) {
				_sbv.Visible = true;
				_sbv.MinValue = vertMin;
				_sbv.MaxValue = vertMax;
				_sbv.Position = new IntRect (pos.Width - Settings.VerticalScrollbarWidth, 0, Settings.VerticalScrollbarWidth, pos.Height);
			} else {
				_sbv.Visible = false;
				_sbv.MinValue = 0;
				_sbv.MaxValue = 0;
			}

			// With both bars visible, each range grows by the other bar's thickness so content
			// behind it can be reached. The view shrinks by the same amounts, and the bars are
			// shortened so they do not overlap in the corner. In the example above, the horizontal
			// max becomes -5 + 10 = 5.
			if (_sbh.Visible && _sbv.Visible) {
				_sbh.MaxValue += Settings.VerticalScrollbarWidth;
				_sbv.MaxValue += Settings.HorizontalScrollbarHeight;
				pos.Width -= Settings.VerticalScrollbarWidth;
				pos.Height -= Settings.HorizontalScrollbarHeight;

				_sbh.Position = new IntRect (_sbh.Position.X, _sbh.Position.Y, _sbh.Position.Width - Settings.VerticalScrollbarWidth, _sbh.Position.Height);
				_sbv.Position = new IntRect (_sbv.Position.X, _sbv.Position.Y, _sbv.Position.Width, _sbv.Position.Height - Settings.HorizontalScrollbarHeight);
			}

			if (_sbh.Visible) {
				// The paddle is proportional to the visible share of the content: a view of 90
				// over content of 95 with a paddle area 80 wide gives 75.
				_sbh.PaddleSize = (int)((double)pos.Width / childrenBounds.Width * _sbh.PaddleArea.Width);
			}

			if (_sbv.Visible) {
				_sbv.PaddleSize = (int)((double)pos.Height / childrenBounds.Height * _sbv.PaddleArea.Height);
			}
		}

		/// <summary>
		/// Applies only when AutoSize is on and the grid has a parent.
		/// </summary>
		protected override void AutoPosition (ref IntRect pos) {
			if (AutoSize && Parent != null) {
				DoAutoSize (ref pos);
			}
		}

		/// <summary>
		/// Arranges first so scrollbar visibility is known. The size is content plus border sizes
		/// at scale 1, plus the thickness of each visible bar.
		/// </summary>
		protected virtual void DoAutoSize (ref IntRect pos) {
			Arrange ();
			Halfling.Geometry.Dim2.IntRect childBounds = GetChildRelativeBounds ();
			pos.Width = childBounds.Width + GetBorderSizeLeft (1) + GetBorderSizeRight (1);
			pos.Height = childBounds.Height + GetBorderSizeTop (1) + GetBorderSizeBottom (1);

			if (_sbv.Visible) {
				pos.Width += Settings.VerticalScrollbarWidth;
			}
			if (_sbh.Visible) {
				pos.Height += Settings.HorizontalScrollbarHeight;
			}

			// A zero component of MinSize or MaxSize means no limit on that axis. Max is applied
			// after min, so with a min of 50 and a max of 40 the result is 40.
			if (MinSize.Width != 0) {
				if (pos.Width < MinSize.Width) {
					pos.Width = MinSize.Width;
				}
			}
			if (MinSize.Height != 0) {
				if (pos.Height < MinSize.Height) {
					pos.Height = MinSize.Height;
				}
			}
			if (MaxSize.Width != 0) {
				if (pos.Width > MaxSize.Width) {
					pos.Width = MaxSize.Width;
				}
			}
			if (MaxSize.Height != 0) {
				if (pos.Height > MaxSize.Height) {
					pos.Height = MaxSize.Height;
				}
			}
			// A zero Bounds means unbounded; otherwise the right and bottom edges are kept within
			// it.
			if (Bounds != IntRect.Zero) {
				if (pos.Right > Bounds.Right) {
					pos.Right = Bounds.Right;
				}
				if (pos.Bottom > Bounds.Bottom) {
					pos.Bottom = Bounds.Bottom;
				}
			}
		}

		/// <summary>
		/// Both lists are cleared and refilled in column-major order. Children with Visible false
		/// go into neither list. The rest are split by whether their absolute position intersects
		/// the grid's absolute inner area.
		/// </summary>
		protected virtual void FindVisibleChildren (IList<TChild> visibleChildren, IList<TChild> outOfViewChildren) {
			IntRect containerSize = AbsoluteInnerPosition;
			visibleChildren.Clear ();
			outOfViewChildren.Clear ();
			for (int c = 0; c < ColumnCount; ++c) {
				for (int r = 0; r < RowCount; ++r) {
					var child = this [c, r];
					if (child != null && child.Visible) {
						if (child.AbsolutePosition.IntersectsWith (containerSize)) {
							visibleChildren.Add (child);
						} else {
							outOfViewChildren.Add (child);
						}
					}
				}
			}
		}

		#region Change events
		/// <summary>
		/// Adapts the event signature to the virtual hook.
		/// </summary>
		private void OnArrangeForced (object sender, System.EventArgs e) {
			OnArrangeForced ();
		}

		/// <summary>
		/// Only marks the layout dirty; the work happens on the next Arrange.
		/// </summary>
		protected virtual void OnArrangeForced () {
			_needArrange = true;
		}

		/// <summary>
		/// Keeps both scrollbars drawn by the grid's current renderer.
		/// </summary>
		private void OnGuiRendererChanged (object sender, PropertyChangedEventArgs e) {
			_sbh.GuiRenderer = GuiRenderer;
			_sbv.GuiRenderer = GuiRenderer;
		}

		private void OnScrolled (object sender, PropertyChangedEventArgs e) {
			OnScrolled (e.Source);
		}

		/// <summary>
		/// Scrolling moves children without changing cells, so only visibility is recomputed.
		/// ScrollLocChanged is raised except for Auto-sourced changes.
		/// </summary>
		protected virtual void OnScrolled (PropertyChangedSource source) {
			FindVisibleChildren (_visibleChildren, _outOfViewChildren);
			if (source != PropertyChangedSource.Auto) {
				InvokeScrollLocChanged (source);
			}
		}
		#endregion

		#region Invoke events
		/// <summary>
		/// Each Invoke helper checks for subscribers first, so no event args are created when
		/// nobody listens.
		/// </summary>
		private void InvokeChildAdded (TChild child, int col, int row) {
			if (ChildAdded != null) {
				ChildAdded.Invoke (this, new GridChildEventArgs<TChild> (child, col, row));
			}
		}

		private void InvokeChildRemoved (TChild child, int col, int row) {
			if (ChildRemoved != null) {
				ChildRemoved.Invoke (this, new GridChildEventArgs<TChild> (child, col, row));
			}
		}

		private void InvokeColumnAdded (int col) {
			if (ColumnAdded != null) {
				ColumnAdded.Invoke (this, new GridColumnEventArgs (col));
			}
		}

		private void InvokeColumnRemoved (int col) {
			if (ColumnRemoved != null) {
				ColumnRemoved.Invoke (this, new GridColumnEventArgs (col));
			}
		}

		private void InvokeColumnResized (int col) {
			if (ColumnResized != null) {
				ColumnResized.Invoke (this, new GridColumnEventArgs (col));
			}
		}

		private void InvokeRowAdded (int row) {
			if (RowAdded != null) {
				RowAdded.Invoke (this, new GridRowEventArgs (row));
			}
		}

		private void InvokeRowRemoved (int row) {
			if (RowRemoved != null) {
				RowRemoved.Invoke (this, new GridRowEventArgs (row));
			}
		}

		private void InvokeRowResized (int row) {
			if (RowResized != null) {
				RowResized.Invoke (this, new GridRowEventArgs (row));
			}
		}

		private void InvokeBorderPaddingChanged (PropertyChangedSource source) {
			if (BorderPaddingChanged != null) {
				BorderPaddingChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeControlPaddingChange (PropertyChangedSource source) {
			if (ControlPaddingChanged != null) {
				ControlPaddingChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeAutoScrollbarsChanged (PropertyChangedSource source) {
			if (AutoScrollbarsChanged != null) {
				AutoScrollbarsChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeUseStencilChanged (PropertyChangedSource source) {
			if (UseStencilChanged != null) {
				UseStencilChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeUseMouseWheelChanged (PropertyChangedSource source) {
			if (UseMouseWheelChanged != null) {
				UseMouseWheelChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeScrollLocChanged (PropertyChangedSource source) {
			if (ScrollLocChanged != null) {
				ScrollLocChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeAutoSizeChanged (PropertyChangedSource source) {
			if (AutoSizeChanged != null) {
				AutoSizeChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeMinSizeChanged (PropertyChangedSource source) {
			if (MinSizeChanged != null) {
				MinSizeChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeMaxSizeChanged (PropertyChangedSource source) {
			if (MaxSizeChanged != null) {
				MaxSizeChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeBoundsChanged (PropertyChangedSource source) {
			if (BoundsChanged != null) {
				BoundsChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}

		private void InvokeClipChildrenChanged (PropertyChangedSource source) {
			if (ClipChildrenChanged != null) {
				ClipChildrenChanged.Invoke (this, new PropertyChangedEventArgs (source));
			}
		}
		#endregion

		#region Setters
		/// <summary>
		/// The setters store the value and act only if it differs from the old one. Padding and
		/// AutoScrollbars change the layout, so they also set _needArrange.
		/// </summary>
		protected void SetBorderPadding (BorderPadding value, PropertyChangedSource source) {
			BorderPadding old = p_borderPadding;
			p_borderPadding = value;
			if (old != p_borderPadding) {
				InvokeBorderPaddingChanged (source);
				_needArrange = true;
			}
		}

		protected void SetControlPadding (ControlPadding value, PropertyChangedSource source) {
			ControlPadding old = p_controlPadding;
			p_controlPadding = value;
			if (old != p_controlPadding) {
				InvokeControlPaddingChange (source);
				_needArrange = true;
			}
		}

		protected void SetAutoScrollbars (bool value, PropertyChangedSource source) {
			bool old = p_autoScrollbars;
			p_autoScrollbars = value;
			if (old != p_autoScrollbars) {
				InvokeAutoScrollbarsChanged (source);
				_needArrange = true;
			}
		}

		/// <summary>
		/// Stencil, mouse wheel and clipping are read each frame, so changing them needs no
		/// rearrange.
		/// </summary>
		protected void SetUseStencil (bool value, PropertyChangedSource source) {
			bool old = p_useStencil;
			p_useStencil = value;
			if (old != p_useStencil) {
				InvokeUseStencilChanged (source);
			}
		}

		protected void SetUseMouseWheel (bool value, PropertyChangedSource source) {
			bool old = p_useMouseWheel;
			p_useMouseWheel = value;
			if (old != p_useMouseWheel) {
				InvokeUseMouseWheelChanged (source);
			}
		}

		/// <summary>
		/// The combined location is compared before and after. The scrollbars' own ValueChanged
		/// also reach OnScrolled, which refreshes the visible children.
		/// </summary>
		protected void SetScrollLoc (Point value, PropertyChangedSource source) {
			Point old = ScrollLoc;
			_sbh.Value = value.X;
			_sbv.Value = value.Y;
			if (old != ScrollLoc) {
				InvokeScrollLocChanged (source);
			}
		}

		/// <summary>
		/// Auto-size inputs request a new auto position rather than a rearrange.
		/// </summary>
		protected void SetAutoSize (bool value, PropertyChangedSource source) {
			bool old = p_autoSize;
			p_autoSize = value;
			if (old != p_autoSize) {
				InvokeAutoSizeChanged (source);
				SetNeedAutoPosition ();
			}
		}

		protected void SetMinSize (Size value, PropertyChangedSource source) {
			Size old = p_minSize;
			p_minSize = value;
			if (old != p_minSize) {
				InvokeMinSizeChanged (source);
				SetNeedAutoPosition ();
			}
		}

		protected void SetMaxSize (Size value, PropertyChangedSource source) {
			Size old = p_maxSize;
			p_maxSize = value;
			if (old != p_maxSize) {
				InvokeMaxSizeChanged (source);
				SetNeedAutoPosition ();
			}
		}

		protected void SetBounds (IntRect value, PropertyChangedSource source) {
			IntRect old = p_bounds;
			p_bounds = value;
			if (old != p_bounds) {
				InvokeBoundsChanged (source);
				SetNeedAutoPosition ();
			}
		}

		protected void SetClipChildren (bool value, PropertyChangedSource source) {
			bool old = p_clipChildren;
			p_clipChildren = value;
			if (old != p_clipChildren) {
				InvokeClipChildrenChanged (source);
			}
		}
		#endregion

		/// <summary>
		/// Indexed as [column][row].
		/// </summary>
		private readonly List<List<TChild>> _children = new List<List<TChild>> ();
		/// <summary>
		/// Filled in column-major order, which is the draw order; input walks it in reverse.
		/// </summary>
		private readonly List<TChild> _visibleChildren = new List<TChild> ();
		private readonly List<TChild> _outOfViewChildren = new List<TChild> ();
		private readonly List<int> _colWidths = new List<int> ();
		private readonly List<int> _rowHeights = new List<int> ();
		/// <summary>
		/// The input state given to cell children, computed in UpdateClientState.
		/// </summary>
		private InputState _clientInputState;
		private bool _needArrange;
		private BorderPadding p_borderPadding = new BorderPadding (0, 0, 0, 0);
		private ControlPadding p_controlPadding = new ControlPadding (0, 0);
		private readonly HorizontalScrollbar _sbh;
		private readonly VerticalScrollbar _sbv;
		private bool p_autoScrollbars;
		private bool p_useStencil;
		private bool p_useMouseWheel = true;
		private Size p_minSize = Size.Empty;
		/// <summary>
		/// The int.MaxValue default acts as no maximum; a zero component also means none.
		/// </summary>
		private Size p_maxSize = new Size (int.MaxValue, int.MaxValue);
		/// <summary>
		/// Zero means no bounds in DoAutoSize.
		/// </summary>
		private IntRect p_bounds = IntRect.Zero;
		private bool p_autoSize;
		private bool p_clipChildren = true;
	}
}
