using System;
using System.Drawing;
using System.Text;
using Halfling.Geometry.Dim2;
using Halfling.Windows;
using Tao.Sdl;

namespace Halfling.Input
{
	/// <summary>
	/// The SDL mouse: buttons and location from SDL_GetMouseState, the wheel from the window's
	/// events. Poll once per frame, after the window has handled its events.
	/// </summary>
	public sealed class StandardMouse : Mouse
	{
		private readonly SDLWindow _window;
		private Point _location;
		private Point _velocity;
		private int _wheelVelocity;
		private byte _buttons;
		private byte _prevButtons;
		private bool _hideCursor;
		private bool _trapped;
		private IntRect? _trapArea;

		public StandardMouse(SDLWindow window, bool hideCursor)
		{
			if (window == null) throw new ArgumentNullException("window");
			_window = window;
			HideCursor = hideCursor;
		}

		/// <summary>
		/// Setting the location moves the pointer there.
		/// </summary>
		public override Point Location
		{
			get { return _location; }
			set
			{
				Sdl.SDL_WarpMouse((short)value.X, (short)value.Y);
				_location = value;
			}
		}

		/// <summary>
		/// Gets the move between the last two polls.
		/// </summary>
		public override Point Velocity { get { return _velocity; } }

		/// <summary>
		/// Gets the wheel notches turned between the last two polls, positive for up.
		/// </summary>
		public override int WheelVelocity { get { return _wheelVelocity; } }

		public override bool HideCursor
		{
			get { return _hideCursor; }
			set
			{
				Sdl.SDL_ShowCursor(value ? Sdl.SDL_DISABLE : Sdl.SDL_ENABLE);
				_hideCursor = value;
			}
		}

		public override void Poll()
		{
			_prevButtons = _buttons;
			int x, y;
			_buttons = Sdl.SDL_GetMouseState(out x, out y);

			var location = new Point(x, y);
			if (_trapArea.HasValue)
			{
				// The pointer is kept inside the trap area by moving it back to the nearest point
				// in it.
				IntRect area = _trapArea.Value;
				var inside = new Point(
					Math.Max(area.Left, Math.Min(area.Right - 1, x)),
					Math.Max(area.Top, Math.Min(area.Bottom - 1, y)));
				if (inside != location)
				{
					Sdl.SDL_WarpMouse((short)inside.X, (short)inside.Y);
					location = inside;
				}
			}
			_velocity = new Point(location.X - _location.X, location.Y - _location.Y);
			_location = location;

			_wheelVelocity = _window.WheelVelocity;
			_window.ResetWheelVelocity();

			UpdateGenericDevices();
		}

		public override bool ButtonIsDown(MouseButton b) { return (_buttons & GetMask(b)) != 0; }
		public override bool ButtonWasDown(MouseButton b) { return (_prevButtons & GetMask(b)) != 0; }

		/// <summary>
		/// Keeps the pointer in the window.
		/// </summary>
		public override void Trap()
		{
			Sdl.SDL_WM_GrabInput(Sdl.SDL_GRAB_ON);
			_trapped = true;
			_trapArea = null;
		}

		/// <summary>
		/// Keeps the pointer in an area of the window.
		/// </summary>
		public override void Trap(IntRect area)
		{
			if (area.Width <= 0 || area.Height <= 0)
				throw new ArgumentException("The trap area is empty.", "area");
			Sdl.SDL_WM_GrabInput(Sdl.SDL_GRAB_ON);
			_trapped = true;
			_trapArea = area;
		}

		public override void Untrap()
		{
			Sdl.SDL_WM_GrabInput(Sdl.SDL_GRAB_OFF);
			_trapped = false;
			_trapArea = null;
		}

		public override string GetDebugText()
		{
			var sb = new StringBuilder("");
			sb.Append(GetType().Name + "\n");
			sb.Append("  location: " + Location + "\n");
			sb.Append("  state: " + ButtonIsDown(MouseButton.Left) + " " + ButtonIsDown(MouseButton.Right) + " " + ButtonIsDown(MouseButton.Middle) + "\n");
			sb.Append("  wheel: " + WheelVelocity + "\n");
			if (_trapped)
				sb.Append("  trapped" + (_trapArea.HasValue ? " in " + _trapArea.Value : "") + "\n");
			return sb.ToString();
		}

		/// <summary>
		/// Releases the pointer and shows the cursor again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_trapped)
				Untrap();
			if (_hideCursor)
				HideCursor = false;
			base.Dispose(disposing);
		}

		private static byte GetMask(MouseButton b)
		{
			switch (b)
			{
				case MouseButton.Left: return Sdl.SDL_BUTTON(Sdl.SDL_BUTTON_LEFT);
				case MouseButton.Right: return Sdl.SDL_BUTTON(Sdl.SDL_BUTTON_RIGHT);
				case MouseButton.Middle: return Sdl.SDL_BUTTON(Sdl.SDL_BUTTON_MIDDLE);
			}
			throw new NotSupportedException("Unknown mouse button '" + b + "'.");
		}
	}
}
