using System;
using Halfling.Application;
using Halfling.Gui;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// Shows a message over the screen beneath; OK closes it, then calls Callback if one is set.
	/// </summary>
	class MessageDialog : AutoMenu
	{
		App app;

		Button ok;

		public MessageDialog(App app, INode node, MessageCallback callback)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			Callback = callback;
			VolumeController = app.Settings;
			AutoClear = false;

			ok = (Button)GetTaggedGui("ok");
			ok.Clicked += onOkClicked;
		}

		public MessageCallback Callback { get; set; }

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

			if (Callback != null)
			{
				Callback();
			}
		}
	}
}
