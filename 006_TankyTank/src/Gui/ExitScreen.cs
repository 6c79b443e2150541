/*
 * A confirmation overlay built from a GUI node, whose buttons tagged "yes" and "no" are wired to
 * their handlers when it is constructed. The screen beneath stays in view because clearing is
 * turned off and Draw paints the parent first.
 */
using System;
using Halfling.Application;
using Halfling.Gui;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// Asks whether to quit; Yes ends the application, No returns to the menu beneath.
	/// </summary>
	class ExitScreen : AutoMenu
	{
		App app;

		Button yes;
		Button no;

		public ExitScreen(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			AutoClear = false;

			yes = (Button)GetTaggedGui("yes");
			no = (Button)GetTaggedGui("no");

			yes.Clicked += onYesClicked;
			no.Clicked += onNoClicked;
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			// The parent is drawn before this menu, so the prompt lands on top of it.
			drawParent();
			base.Draw(con, drawParent);
		}

		void onYesClicked(object sender, EventArgs e)
		{
			app.Controller.Exit();
		}

		void onNoClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
