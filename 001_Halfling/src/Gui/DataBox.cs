/*
 * A list box whose items are buttons that each carry a data value; it can read back the selected
 * values or find the buttons holding a given value.
 */
using System.Collections.Generic;
using Halfling.Serialization;

namespace Halfling.Gui
{
	public class DataBox<TData> : ListBox<DataButton<TData>>
	{
		public IEnumerable<TData> SelectedData
		{
			// Lazy iterator: it walks SelectedChildren again on each enumeration and yields each
			// selected button's Data in that order.
			get { foreach (var child in SelectedChildren) yield return child.Data; }
		}

		/// <summary>
		/// Uses Box.BoxSettings.Default for callers that pass no settings.
		/// </summary>
		public DataBox(Halfling.Graphics.Display dis) : this(dis, Box.BoxSettings.Default) {}
		public DataBox(Halfling.Graphics.Display dis, Box.BoxSettings settings) : base(dis, settings) {}

		public IEnumerable<DataButton<TData>> GetChildren(TData data)
		{
			foreach (var child in this)
			{
				TData cdata = (child).Data;

				// Uses the child's own Equals, and every matching button is yielded, not just the
				// first.
				if (cdata.Equals(data)) { yield return child; }
			}
		}
	}
}
