namespace Halfling.Graphics
{
	/// <summary>
	/// A delegate for OpenGl display lists.
	/// </summary>
	internal delegate void GLDisplayListDelegate();
}
