using System;
using Halfling.Gui;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// In-game message box that the game modes drive through IClientGame: a text and an optional
	/// okay button whose click the mode receives.
	/// </summary>
	class InfoBox : AutoMenu
	{
		Label text;
		Button okay;

		public InfoBox(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			VolumeController = app.Settings;
			// Drawn over the running game.
			AutoClear = false;

			text = (Label)GetTaggedGui("text");
			okay = (Button)GetTaggedGui("okay");

			okay.Clicked += onOkayClicked;
		}

		public event EventHandler OkayClicked;

		/// <summary>
		/// Shows or hides the whole box; a hidden box neither draws nor reacts to input.
		/// </summary>
		public bool Visible
		{
			get { return ((Control)Root).Visible; }
			set { ((Control)Root).Visible = value; }
		}

		public string Text
		{
			get { return text.Text; }
			set { text.Text = value; }
		}

		public bool OkayVisible
		{
			get { return okay.Visible; }
			set { okay.Visible = value; }
		}

		public string OkayText
		{
			get { return okay.Text; }
			set { okay.Text = value; }
		}

		void onOkayClicked(object sender, EventArgs e)
		{
			if (OkayClicked != null)
			{
				OkayClicked(this, EventArgs.Empty);
			}
		}
	}
}
