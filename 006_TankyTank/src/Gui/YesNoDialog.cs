using System;
using Halfling.Application;
using Halfling.Gui;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// Asks a question over the screen beneath; Yes or No closes the dialog, then reports the
	/// answer to Callback.
	/// </summary>
	class YesNoDialog : AutoMenu
	{
		App app;

		Button yes;
		Button no;

		public YesNoDialog(App app, INode node, YesNoCallback callback)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			Callback = callback;
			VolumeController = app.Settings;
			// The screen beneath stays visible around the dialog.
			AutoClear = false;

			yes = (Button)GetTaggedGui("yes");
			no = (Button)GetTaggedGui("no");

			yes.Clicked += onYesClicked;
			no.Clicked += onNoClicked;
		}

		public YesNoCallback Callback { get; set; }

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			drawParent();
			base.Draw(con, drawParent);
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			updateParent();
		}

		void onYesClicked(object sender, EventArgs e)
		{
			close(true);
		}

		void onNoClicked(object sender, EventArgs e)
		{
			close(false);
		}

		void close(bool yesClicked)
		{
			// Popped first, so a callback that pushes another screen puts it on top of the one
			// beneath.
			app.Controller.PopState();

			if (Callback != null)
			{
				Callback(yesClicked);
			}
		}
	}
}
