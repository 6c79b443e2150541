using Halfling.Graphics;

namespace Halfling.Gui
{
	/// <summary>
	/// A listing box where all children of the box must be
	/// <see cref="SelectableButton"/>.
	/// </summary>
	public class ListBox : ListBox<SelectableButton>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ListBox"/> class with
		/// default <see cref="Box.BoxSettings"/>.
		/// </summary>
		/// <param name="dis">
		/// The <see cref="Display"/> which will be used to draw the list box.
		/// </param>
		public ListBox(Display dis)
			: base(dis)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="ListBox"/> class.
		/// </summary>
		/// <param name="dis">
		/// The <see cref="Display"/> which will be used to draw the list box.
		/// </param>
		/// <param name="settings">
		/// The <see cref="Box.BoxSettings"/> with which this control will be
		/// "constructed".
		/// </param>
		public ListBox(Display dis, Box.BoxSettings settings)
			: base(dis, settings)
		{ }
	}
}
