using System;
using System.Collections.Generic;
using Halfling.Application;
using Halfling.Gui;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// Lists why a map does not suit the chosen mode, one line per error; OK closes it.
	/// </summary>
	class MapErrorsDialog : AutoMenu
	{
		App app;

		Box errors;
		Button ok;

		INode itemNode;

		public MapErrorsDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			AutoClear = false;

			errors = (Box)GetTaggedGui("errors");
			ok = (Button)GetTaggedGui("ok");
			itemNode = GetTaggedNode("errors").FindAtPath("Item");

			ok.Clicked += onOkClicked;
		}

		/// <summary>
		/// The errors shown the next time the dialog opens.
		/// </summary>
		public IList<string> Errors { get; set; }

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			errors.Clear();
			if (Errors != null)
			{
				foreach (string error in Errors)
				{
					var item = (Label)DeserializeGui(app.Serializer, itemNode);
					item.Text = error;
					errors.Add(item);
				}
			}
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

		void onOkClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
