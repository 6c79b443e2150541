using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Input
{
	/// <summary>
	/// Represents a touch surface such as a touchscreen or trackpad.
	/// </summary>
	public abstract class TouchSurface : IDisposable, IGenericInputDevice
	{
		#region Properties

		/// <summary>
		/// The active touches on the touch surface.
		/// </summary>
		public abstract IEnumerable<Touch> Touches { get; }

		/// <summary>
		/// Gets the number of active touches.
		/// </summary>
		public abstract int TouchCount { get; }

		/// <summary>
		/// Returns a sequence of 2D generic analogs representing the locations of the touches.
		/// </summary>
		public IEnumerable<GenericAnalog2D> GenericTouchLocations
		{
			// The Select is lazy, so each enumeration reads Touches afresh and reflects the
			// touches present then, not when the property was read.
			get { return Touches.Select(touch => touch.GenericLocation); }
		}

		/// <summary>
		/// Gets a sequence of 2D generic analogs representing the velocities of the touches.
		/// </summary>
		public IEnumerable<GenericAnalog2D> GenericTouchVelocities
		{
			get { return Touches.Select(touch => touch.GenericVelocity); }
		}

		#endregion

		#region Events
		#region TouchStarted
		/// <summary>
		/// Occurs when a touch begins.
		/// </summary>
		public event EventHandler<TouchEventArgs> TouchStarted;

		/// <summary>
		/// Invokes the TouchStarted event.
		/// </summary>
		/// <param name="touch">The touch that began.</param>
		protected void InvokeTouchStarted(Touch touch)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a NullReferenceException.
			var handler = TouchStarted;
			if (handler != null) handler(this, new TouchEventArgs(touch));
		}
		#endregion
		#region TouchMoved
		/// <summary>
		/// Occurs when a touch moves.
		/// </summary>
		public event EventHandler<TouchEventArgs> TouchMoved;

		/// <summary>
		/// Invokes the TouchMoved event.
		/// </summary>
		/// <param name="touch">The touch that moved.</param>
		protected void InvokeTouchMoved(Touch touch)
		{
			var handler = TouchMoved;
			if (handler != null) handler(this, new TouchEventArgs(touch));
		}
		#endregion
		#region TouchEnded
		/// <summary>
		/// Occurs when a touch ends.
		/// </summary>
		public event EventHandler<TouchEventArgs> TouchEnded;

		/// <summary>
		/// Invokes the TouchEnded event.
		/// </summary>
		/// <param name="touch">The touch that ended.</param>
		protected void InvokeTouchEnded(Touch touch)
		{
			var handler = TouchEnded;
			if (handler != null) handler(this, new TouchEventArgs(touch));
		}
		#endregion
		#endregion

		#region Methods

		#region Polling

		/// <summary>
		/// Updates the state of the touch surface.
		/// </summary>
		public abstract void Poll();

		#endregion

		#region Debugging

		/// <summary>
		/// Gets the debug text.
		/// </summary>
		/// <returns>The debug text</returns>
		public abstract string GetDebugText();
		#endregion

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
			// Stops a finalizer declared by a derived class from running again after an explicit
			// Dispose.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The base holds nothing to release; derived classes override this, and Dispose() passes
		/// true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion

		#region IGenericInputDevice

		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons()
		{
			// A touch surface exposes no buttons; this yields an empty sequence rather than null.
			yield break;
		}

		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs()
		{
			// Flattens every touch's analogs into one sequence, which is empty when no touches are
			// active.
			return this.Touches.SelectMany(touch => ((IGenericInputDevice)touch).GetGenericAnalogs());
		}

		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds()
		{
			return Touches.SelectMany(touch => ((IGenericInputDevice)touch).GetGenericAnalog2Ds());
		}
		#endregion
		#endregion
	}
}
