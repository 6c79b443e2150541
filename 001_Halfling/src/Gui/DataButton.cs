/*
 * A list button that holds one serialisable data value and shows that value's ToString as its
 * label. Buttons can be sorted by that value. Writes through SetData raise DataChanged only when
 * the value really changes, tagged with the source of the change.
 */
using System;
using Halfling.Graphics;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using System.Collections.Generic;

namespace Halfling.Gui
{
	public class DataButton<TData> : ListButton, IComparable<DataButton<TData>>
	{
		[Serial, Optional]
		public TData Data
		{
			get { return p_data; }
			// Public writes are tagged as coming from the API; subclasses can call SetData with
			// another source.
			set {SetData(value,PropertyChangedSource.API);}
		}
		private TData p_data;

		public DataButton(Halfling.Graphics.Display dis, TData data) : this(dis, Button.ButtonSettings.Default, data) {}


		public DataButton(Halfling.Graphics.Display dis, ButtonSettings settings, TData data) : base(dis, settings)
		{
			Data = data;

			// The label is set only here, so later changes to Data do not update Text.
			Text = data.ToString();
		}

		#region IComparable<DataButton<TData>> Members

		/// <summary>
		/// Explicit implementation, so it is only reachable through IComparable, for example when
		/// the buttons are sorted.
		/// </summary>
		int IComparable<DataButton<TData>>.CompareTo(DataButton<TData> other)
		{
			return Comparer<TData>.Default.Compare(Data, other.Data);
		}

		#endregion

		#region PropertyChangedEvents
		public event EventHandler<PropertyChangedEventArgs> DataChanged;

		private void InvokeDataChanged(PropertyChangedSource source)
		{
			if (DataChanged != null) { DataChanged(this, new PropertyChangedEventArgs(source)); }
		}
		protected void SetData(TData value, PropertyChangedSource source)
		{
			TData oldValue = p_data;
			p_data = value;

			// The old value is captured before the overwrite. With the default equality comparer,
			// setting an equal value raises no event.
			if (!EqualityComparer<TData>.Default.Equals(oldValue, p_data)) { InvokeDataChanged(source); }
		}
		#endregion
	}
}
