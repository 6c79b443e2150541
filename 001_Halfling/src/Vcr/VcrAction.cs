namespace Halfling.Vcr
{
	/// <summary>
	/// A recorded action; it is given the recorder that runs it, so it can record its opposite in
	/// the linked recorder.
	/// </summary>
	public delegate void VcrAction(Vcr vcr);
}
