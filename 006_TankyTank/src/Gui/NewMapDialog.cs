using System;
using System.Drawing;
using System.Globalization;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.MapEdit;

namespace TankyTank.Gui
{
	/// <summary>
	/// Asks for the width and height, in tiles, of a new map; Create closes the dialog and passes
	/// the size to Callback.
	/// </summary>
	class NewMapDialog : AutoMenu
	{
		App app;

		InputButton width;
		InputButton height;
		Button create;
		Button cancel;

		// The smallest and largest side, in tiles, a new map may have.
		[Serial] int minSize;
		[Serial] int maxSize;

		public NewMapDialog(App app, INode node, CreateMapCallback callback)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			Callback = callback;
			VolumeController = app.Settings;
			// The editor stays visible around the dialog.
			AutoClear = false;

			width = (InputButton)GetTaggedGui("width");
			height = (InputButton)GetTaggedGui("height");
			create = (Button)GetTaggedGui("create");
			cancel = (Button)GetTaggedGui("cancel");

			width.CharFilter = CharFilters.Numeric;
			height.CharFilter = CharFilters.Numeric;

			width.TextChanged += onSizeChanged;
			height.TextChanged += onSizeChanged;
			create.Clicked += onCreateClicked;
			cancel.Clicked += onCancelClicked;

			onSizeChanged(this, null);
		}

		public CreateMapCallback Callback { get; set; }

		/// <summary>
		/// Reads one side of the map: true when the text is a whole number from min to max.
		/// </summary>
		internal static bool TryParseSide(string text, int min, int max, out int side)
		{
			return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out side)
				&& side >= min && side <= max;
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			drawParent();
			base.Draw(con, drawParent);
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			updateParent();
		}

		void onSizeChanged(object sender, PropertyChangedEventArgs e)
		{
			int side;
			create.Enabled = TryParseSide(width.Text, minSize, maxSize, out side)
				&& TryParseSide(height.Text, minSize, maxSize, out side);
		}

		void onCreateClicked(object sender, EventArgs e)
		{
			int w, h;
			if (!TryParseSide(width.Text, minSize, maxSize, out w) || !TryParseSide(height.Text, minSize, maxSize, out h))
			{
				return;
			}

			// Popped first, so the new map is made with the editor on top again.
			app.Controller.PopState();

			if (Callback != null)
			{
				Callback(new Size(w, h));
			}
		}

		void onCancelClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
