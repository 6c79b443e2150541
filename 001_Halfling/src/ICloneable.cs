namespace Halfling
{
	/// <summary>
	/// A type that can copy itself, with the copy typed.
	/// </summary>
	public interface ICloneable<T>
	{
		T Clone();
	}
}
