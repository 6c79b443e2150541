/*
 * Defines the base for mouse devices. Subclasses supply polling, position, velocity, wheel and
 * button state, and cursor trapping. The base works out press and release edges from the current
 * and previous button state. It wraps the inputs as generic devices: the location, velocity and
 * wheel wrappers, and one button wrapper per MouseButton, are made on first request and cached.
 * UpdateGenericDevices then pushes fresh values into only those wrappers that already exist.
 */
namespace Halfling.Input {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Halfling.Geometry.Dim2;

	public abstract class Mouse : IDisposable, IGenericInputDevice {
		public abstract Point Location { get; set; }
		GenericAnalog2D _genericLoc;
		/// <summary>
		/// Made on first access and seeded with the current location converted to a Vector; after
		/// that, UpdateGenericDevices keeps it current.
		/// </summary>
		public GenericAnalog2D GenericLocation {
			get {
				if(_genericLoc == null) {
					_genericLoc = new GenericAnalog2D("Mouse Location");
					_genericLoc.UpdateState((Vector)this.Location);
				}
				return _genericLoc;
			}
		}

		public abstract Point Velocity { get; }
		GenericAnalog2D _genericVelocity;
		/// <summary>
		/// Lazily made and seeded in the same way as GenericLocation, but from Velocity.
		/// </summary>
		public GenericAnalog2D GenericVelocity {
			get {
				if(_genericVelocity == null) {
					_genericVelocity = new GenericAnalog2D("Mouse Velocity");
					_genericVelocity.UpdateState((Vector)this.Velocity);
				}
				return _genericVelocity;
			}
		}

		public abstract int WheelVelocity { get; }
		GenericAnalog _genericWheelPos;
		/// <summary>
		/// Wraps WheelVelocity as a one-dimensional analog, made lazily like the 2D wrappers.
		/// </summary>
		public GenericAnalog GenericWheelVelocity {
			get {
				if(_genericWheelPos == null) {
					_genericWheelPos = new GenericAnalog("Mouse RelativeWheelPos");
					_genericWheelPos.UpdateState(this.WheelVelocity);
				}
				return _genericWheelPos;
			}
		}

		public abstract bool HideCursor { get; set; }

		#region IDisposable Members
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }
		#endregion

		public abstract void Poll();
		public abstract bool ButtonIsDown(MouseButton b);
		public abstract bool ButtonWasDown(MouseButton b);
		/// <summary>
		/// A press is an edge: down now and not down at the previous poll. For example, was down
		/// false and is down true gives true, while a held button gives false.
		/// </summary>
		public bool ButtonWasPressed(MouseButton b) { return this.ButtonIsDown(b) && !this.ButtonWasDown(b); }
		/// <summary>
		/// The mirror of a press: up now but down at the previous poll.
		/// </summary>
		public bool ButtonWasReleased(MouseButton b) { return !this.ButtonIsDown(b) && this.ButtonWasDown(b); }
		public abstract void Trap();
		public abstract void Trap(IntRect area);
		public abstract void Untrap();

		/// <summary>
		/// Same caching as the keyboard: the button is seeded with the previous state and then the
		/// current state, and the instance is reused for that button.
		/// </summary>
		public GenericButton GetGenericButton(MouseButton b) {
			if(_genericButtons.ContainsKey(b))
				return _genericButtons[b];

			var gb = new GenericButton("Mouse " + b);
			gb.UpdateState(this.ButtonWasDown(b));
			gb.UpdateState(this.ButtonIsDown(b));
			_genericButtons.Add(b, gb);
			return gb;
		}

		readonly Dictionary<MouseButton, GenericButton> _genericButtons = new Dictionary<MouseButton, GenericButton>();

		/// <summary>
		/// Buttons take ButtonIsDown. Each analog wrapper is updated only if its property has been
		/// read, because a null field means no one has asked for that wrapper yet.
		/// </summary>
		protected void UpdateGenericDevices() {
			foreach(var kvp in _genericButtons) {
				var key = kvp.Key;
				kvp.Value.UpdateState(ButtonIsDown(key));
			}

			if(_genericLoc != null) _genericLoc.UpdateState((Vector)this.Location);
			if(_genericVelocity != null) _genericVelocity.UpdateState((Vector)this.Velocity);
			if(_genericWheelPos != null) _genericWheelPos.UpdateState(this.WheelVelocity);
		}

		public abstract string GetDebugText();

		/// <summary>
		/// Reading the Generic properties here makes those wrappers if they are missing, so from
		/// then on UpdateGenericDevices refreshes them. Yields left, right and middle first, then
		/// any buttons the analogs expose.
		/// </summary>
		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() {
			yield return this.GetGenericButton(MouseButton.Left);
			yield return this.GetGenericButton(MouseButton.Right);
			yield return this.GetGenericButton(MouseButton.Middle);
			foreach(var button in ((IGenericInputDevice)this.GenericLocation).GetGenericButtons()) yield return button;
			foreach(var button in ((IGenericInputDevice)this.GenericVelocity).GetGenericButtons()) yield return button;
			foreach(var button in ((IGenericInputDevice)this.GenericWheelVelocity).GetGenericButtons()) yield return button;
			yield break;
		}

		/// <summary>
		/// The wheel comes first, then whatever one-dimensional analogs the location and velocity
		/// wrappers expose.
		/// </summary>
		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() {
			yield return this.GenericWheelVelocity;
			foreach(var analog in ((IGenericInputDevice)this.GenericLocation).GetGenericAnalogs()) yield return analog;
			foreach(var analog in ((IGenericInputDevice)this.GenericVelocity).GetGenericAnalogs()) yield return analog;
			yield break;
		}

		/// <summary>
		/// Only location and velocity are two-dimensional inputs.
		/// </summary>
		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() {
			yield return this.GenericLocation;
			yield return this.GenericVelocity;
			yield break;
		}
	}
}
