namespace Halfling
{
	/// <summary>
	/// Holds a value in a reference, so it can be shared, changed in place or passed by ref.
	/// </summary>
	public class Wrapper<T>
	{
		public T Value;

		public Wrapper(T value)
		{
			Value = value;
		}
	}
}
