using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using Halfling.Timing;

namespace Halfling.Windows
{
	/// <summary>
	/// An application window: its geometry, its events, and the loop that runs the application.
	/// </summary>
	public abstract class Window
	{
		public event EventHandler<EventArgs> Activated;
		public event EventHandler<EventArgs> Deactivated;
		public event EventHandler<EventArgs> Minimized;
		public event EventHandler<EventArgs> Restored;
		public event EventHandler<EventArgs> Resized;
		public event EventHandler<EventArgs> Closed;
		/// <summary>
		/// Raised when the user asks to close the window; setting Cancel keeps it open.
		/// </summary>
		public event EventHandler<CancelEventArgs> Closing;

		public abstract Size Size { get; set; }
		public abstract Point Location { get; set; }
		public abstract string Caption { get; set; }
		public abstract bool Maximized { get; set; }

		public abstract void Close();
		public abstract string GetDebugText();

		/// <summary>
		/// Processes the window's pending events, raising the events above.
		/// </summary>
		protected abstract void HandleEvents();

		/// <summary>
		/// Runs the application: after every result of the iterator, including the short waits
		/// yielded while paused, the window's events are handled and the suggested time is slept.
		/// Returns when the iterator ends.
		/// </summary>
		/// <param name="args">The command-line args.</param>
		/// <param name="iterator">The application's main loop.</param>
		public void ApplicationMain(string[] args, IEnumerable<ApplicationMainIterationResult> iterator)
		{
			if (iterator == null) throw new ArgumentNullException("iterator");

			foreach (ApplicationMainIterationResult result in iterator)
			{
				HandleEvents();
				if (result.SuggestedSleepTime > Time.Zero)
					Thread.Sleep((TimeSpan)result.SuggestedSleepTime);
			}
		}

		protected void InvokeActivated() { if (Activated != null) Activated(this, EventArgs.Empty); }
		protected void InvokeDeactivated() { if (Deactivated != null) Deactivated(this, EventArgs.Empty); }
		protected void InvokeMinimized() { if (Minimized != null) Minimized(this, EventArgs.Empty); }
		protected void InvokeRestored() { if (Restored != null) Restored(this, EventArgs.Empty); }
		protected void InvokeResized() { if (Resized != null) Resized(this, EventArgs.Empty); }
		protected void InvokeClosed() { if (Closed != null) Closed(this, EventArgs.Empty); }

		/// <summary>
		/// Returns true when a handler cancelled the close.
		/// </summary>
		protected bool InvokeClosing()
		{
			var e = new CancelEventArgs();
			if (Closing != null) Closing(this, e);
			return e.Cancel;
		}
	}
}
