/*
 * Draws a selectable button with a check sprite placed on one side of its inner area, taking the
 * remaining space for its text. Drawing runs the base button first, then picks the check sprite
 * from Settings by the pair Selected and InputState and places it by CheckPosition.
 * GetCurCheckboxPos and GetCurTextPos scale CheckSize the same way, so the checkbox and text
 * rectangles share one edge. Changing CheckPosition raises CheckPositionChanged only when the
 * stored value really changes.
 */
using System;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Gui {
	public class CheckButton
		: SelectableButton {
		
		#region Fields

		/// <summary>
		/// Backing value for CheckPosition; it is written only through SetCheckPosition, so change
		/// events stay in step with it.
		/// </summary>
		CheckPosition p_checkPosition;

		#endregion

		#region Events

		public event EventHandler<PropertyChangedEventArgs> CheckPositionChanged;

		#endregion

		#region Properties

		[Serial]
		[Optional]
		public CheckPosition CheckPosition {
			get { return p_checkPosition; }
			// Setting through the property reports the change as coming from the API.
			set { SetCheckPosition(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Groups the base button look with the check size and the eight check sprites, one for
		/// each pair of selected state and input state.
		/// </summary>
		[AutoSerializable]
		[DeserializeOnce]
		public class CheckButtonSettings {

			#region Fields

			private static CheckButtonSettings _default;

			#endregion

			#region Properties

			/// <summary>
			/// Built lazily on first read and then returned as the same shared instance. Selected
			/// sprites reuse the centre of the default input pressed appearance (the disabled one
			/// for Disabled), and deselected sprites reuse the centre of the default normal
			/// appearance.
			/// </summary>
			public static CheckButtonSettings Default {
				get {
					if (_default == null) {
						_default = new CheckButtonSettings {
							ButtonSettings = ButtonSettings.Default,
							CheckSize = new System.Drawing.Size(24, 24),
							StateNoneSelectedSprite = ControlSettings.DefaultInput.StateDownAppearance.Center,
							StateOverSelectedSprite = ControlSettings.DefaultInput.StateDownAppearance.Center,
							StateDownSelectedSprite = ControlSettings.DefaultInput.StateDownAppearance.Center,
							StateDisabledSelectedSprite = ControlSettings.DefaultInput.StateDisabledAppearance.Center,
							StateNoneDeselectedSprite = ControlSettings.Default.StateNoneAppearance.Center,
							StateOverDeselectedSprite = ControlSettings.Default.StateNoneAppearance.Center,
							StateDownDeselectedSprite = ControlSettings.Default.StateNoneAppearance.Center,
							StateDisabledDeselectedSprite = ControlSettings.Default.StateDisabledAppearance.Center
						};
					}
					return _default;
				}
			}

			#endregion

			#region Implementation of AutoSerializable

			[Serial]
			public ButtonSettings ButtonSettings;

			/// <summary>
			/// Unscaled check size; both layout methods multiply it by the draw scale before use.
			/// </summary>
			[Serial]
			public System.Drawing.Size CheckSize;

			[Serial]
			public ISprite StateNoneSelectedSprite;

			[Serial]
			public ISprite StateOverSelectedSprite;

			[Serial]
			public ISprite StateDownSelectedSprite;

			[Serial]
			public ISprite StateDisabledSelectedSprite;

			[Serial]
			public ISprite StateNoneDeselectedSprite;

			[Serial]
			public ISprite StateOverDeselectedSprite;

			[Serial]
			public ISprite StateDownDeselectedSprite;

			[Serial]
			public ISprite StateDisabledDeselectedSprite;

			#endregion

		}

		[Serial(Read = false)]
		public CheckButtonSettings Settings { get; private set; }

		#endregion

		#region Construction

		public CheckButton(Display dis)
			: this(dis, CheckButtonSettings.Default) {
		}
		/// <summary>
		/// Settings goes through ThrowIfNull inside the base call because no statement can run
		/// before the base constructor reads its ButtonSettings.
		/// </summary>
		public CheckButton(Display dis, CheckButtonSettings settings)
			: base(dis, ThrowIfNull(settings, "settings").ButtonSettings) {
				Settings = settings;
			}

		#endregion

		#region Methods

		#region Drawing

		protected override void Draw(Display dis, Clock clock, Vector scale, IntRect pos, IntRect innerPos) {
			base.Draw(dis, clock, scale, pos, innerPos);
			// Called after base.Draw, so the checkbox is drawn after the button's own content.
			DrawCheckbox(dis, scale, pos, innerPos);
		}

		/// <summary>
		/// Resolves sprite and rectangle for the current state and hands them to the overload
		/// below, which subclasses can replace to draw differently.
		/// </summary>
		protected virtual void DrawCheckbox(Display dis, Vector scale, IntRect pos, IntRect innerPos) {
			DrawCheckbox(dis, GetCurCheckboxSprite(), scale, GetCurCheckboxPos(scale, innerPos));
		}

		protected virtual void DrawCheckbox(Display dis, ISprite sprite, Vector scale, IntRect pos) {
			DrawTile(dis, sprite, scale, pos, 9);
		}

		#endregion

		/// <summary>
		/// Selected picks the set of four sprites and InputState picks one within it; an input
		/// state outside the four listed throws rather than drawing nothing.
		/// </summary>
		private Graphics.ISprite GetCurCheckboxSprite() {
			if (Selected) {
				switch (InputState) {
					case InputState.Normal:
						return Settings.StateNoneSelectedSprite;
					case InputState.Over:
						return Settings.StateOverSelectedSprite;
					case InputState.Down:
						return Settings.StateDownSelectedSprite;
					case InputState.Disabled:
						return Settings.StateDisabledSelectedSprite;
					default:
						throw new NotSupportedException("Unknown input state '" + InputState + "'.");
				}
			} else {
				switch (InputState) {
					case InputState.Normal:
						return Settings.StateNoneDeselectedSprite;
					case InputState.Over:
						return Settings.StateOverDeselectedSprite;
					case InputState.Down:
						return Settings.StateDownDeselectedSprite;
					case InputState.Disabled:
						return Settings.StateDisabledDeselectedSprite;
					default:
						throw new NotSupportedException("Unknown input state '" + InputState + "'.");
				}
			}
		}

		/// <summary>
		/// The check keeps its scaled size and is pinned to the chosen edge, centred along the
		/// other axis. Example: CheckSize 24x24 at scale 1.5 gives 36x36; with CheckPosition Left
		/// and innerPos Left 10, Top 20, Height 100, the result is (10, 20 + (100 - 36) / 2 = 52,
		/// 36, 36).
		/// </summary>
		protected virtual IntRect GetCurCheckboxPos(Vector scale, IntRect innerPos) {
			// The casts truncate, so a 24-pixel check at scale 1.3 becomes 31 pixels, not 31.2.
			var checkSize = new System.Drawing.Size((int) (Settings.CheckSize.Width*scale.X), (int) (Settings.CheckSize.Height*scale.Y));
			switch (CheckPosition) {
				case CheckPosition.Left:
					return new IntRect(
						innerPos.Left,
						innerPos.Top + (innerPos.Height - checkSize.Height)/2,
						checkSize.Width,
						checkSize.Height);
				case CheckPosition.Top:
					return new IntRect(
						innerPos.Left + (innerPos.Width - checkSize.Width)/2,
						innerPos.Top,
						checkSize.Width,
						checkSize.Height);
				case CheckPosition.Right:
					return new IntRect(
						innerPos.Right - checkSize.Width,
						innerPos.Top + (innerPos.Height - checkSize.Height)/2,
						checkSize.Width,
						checkSize.Height);
				case CheckPosition.Bottom:
					return new IntRect(
						innerPos.Left + (innerPos.Width - checkSize.Width)/2,
						innerPos.Bottom - checkSize.Height,
						checkSize.Width,
						checkSize.Height);
				default:
					throw new NotSupportedException("Unknown check position '" + CheckPosition + "'.");
			}
		}

		/// <summary>
		/// Cuts the check's scaled width or height off the same edge GetCurCheckboxPos uses, so
		/// text and check do not overlap. Example: Left position with a 36-wide check moves the
		/// text's left edge from innerPos.Left to innerPos.Left + 36.
		/// </summary>
		protected override IntRect GetCurTextPos(Vector scale, IntRect innerPos) {
			var checkSize = new System.Drawing.Size((int)(Settings.CheckSize.Width * scale.X), (int)(Settings.CheckSize.Height * scale.Y));
			switch (CheckPosition) {
				case CheckPosition.Left:
					return IntRect.FromEdges(
						innerPos.Left + checkSize.Width,
						innerPos.Top,
						innerPos.Right,
						innerPos.Bottom);
				case CheckPosition.Top:
					return IntRect.FromEdges(
						innerPos.Left,
						innerPos.Top + checkSize.Height,
						innerPos.Right,
						innerPos.Bottom);
				case CheckPosition.Right:
					return IntRect.FromEdges(
						innerPos.Left,
						innerPos.Top,
						innerPos.Right - checkSize.Width,
						innerPos.Bottom);
				case CheckPosition.Bottom:
					return IntRect.FromEdges(
						innerPos.Left,
						innerPos.Top,
						innerPos.Right,
						innerPos.Bottom - checkSize.Height);
				default:
					throw new NotSupportedException("Unknown check position '" + CheckPosition + "'.");
			}
		}

		#region Events

		/// <summary>
		/// Copies nothing; the null check skips raising when no handler is attached.
		/// </summary>
		private void InvokeCheckPositionChanged(PropertyChangedSource source) {
			if (CheckPositionChanged != null) {
				CheckPositionChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		#endregion

		#region Set

		/// <summary>
		/// Stores the value before comparing, so handlers that read CheckPosition already see the
		/// new value, and assigning the same value raises no event.
		/// </summary>
		protected void SetCheckPosition(CheckPosition value, PropertyChangedSource source) {
			CheckPosition oldCheckPosition = p_checkPosition;
			p_checkPosition = value;
			if (oldCheckPosition != p_checkPosition) {
				InvokeCheckPositionChanged(source);
			}
		}

		#endregion

		#endregion

	}
}
