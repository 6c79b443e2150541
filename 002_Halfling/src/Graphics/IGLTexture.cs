namespace Halfling.Graphics
{
	/// <summary>
	/// A texture that can be bound for OpenGl drawing.
	/// </summary>
	internal interface IGLTexture
	{
		/// <summary>
		/// Binds the texture for OpenGl drawing.
		/// </summary>
		void Bind();
	}
}
