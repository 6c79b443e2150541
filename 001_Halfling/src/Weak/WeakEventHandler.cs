using System;
using System.Reflection;

namespace Halfling.Weak
{
	/// <summary>
	/// An event handler that holds the handler's target object weakly, so subscribing it to a
	/// long-lived event does not keep the target alive. Once the target is collected, raising the
	/// event does nothing. It converts to the same EventHandler every time, so += and -= match.
	/// </summary>
	public class WeakEventHandler<T>
	{
		private readonly System.WeakReference _target;
		private readonly MethodInfo _method;
		private readonly EventHandler<T> _staticHandler;
		private readonly EventHandler<T> _handler;

		public WeakEventHandler(EventHandler<T> handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			if (handler.Target == null)
			{
				// A static method has no target to hold weakly.
				_staticHandler = handler;
			}
			else
			{
				_target = new System.WeakReference(handler.Target);
				_method = handler.Method;
			}
			_handler = Invoke;
		}

		private void Invoke(object sender, T e)
		{
			if (_staticHandler != null)
			{
				_staticHandler(sender, e);
				return;
			}
			object target = _target.Target;
			if (target != null)
			{
				try
				{
					_method.Invoke(target, new object[] { sender, e });
				}
				catch (TargetInvocationException ex)
				{
					throw ex.InnerException;
				}
			}
		}

		public static implicit operator EventHandler<T>(WeakEventHandler<T> handler)
		{
			return handler == null ? null : handler._handler;
		}
	}
}
