namespace Halfling
{
	/// <summary>
	/// A typed weak reference: it does not keep its target alive.
	/// </summary>
	public class WeakReference<T> where T : class
	{
		private readonly System.WeakReference _reference;

		public WeakReference(T target)
		{
			_reference = new System.WeakReference(target);
		}

		/// <summary>
		/// The target, or null once it has been collected.
		/// </summary>
		public T Target
		{
			get { return (T)_reference.Target; }
		}

		public bool IsAlive
		{
			get { return _reference.IsAlive; }
		}
	}
}
