namespace Halfling
{
	/// <summary>
	/// Operating system families.
	/// </summary>
	public enum OSPlatform
	{
		Unknown,
		Windows,
		Linux,
		MacOSX
	}
}
