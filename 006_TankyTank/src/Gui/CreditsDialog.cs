using System;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Gui;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// Shows the credits, playing the credits music in place of the menu music while open.
	/// </summary>
	class CreditsDialog : AutoMenu
	{
		App app;
		PlayList playList;

		Button back;

		public CreditsDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			back = (Button)GetTaggedGui("back");
			back.Clicked += onBackClicked;
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			app.StopMenuMusic();

			// Made on first use: the music is loaded before this dialog, but app.Assets is only
			// set once loading is done.
			if (playList == null)
			{
				playList = new PlayList(app.Squawker, app.Assets.CreditsMusic);
			}

			if (playList.Count > 0)
			{
				playList.Volume = Constants.GetVolumeFactor(app.Settings.MusicVolume);
				playList.Play();
			}
		}

		protected override void Popped(Controller con)
		{
			base.Popped(con);

			if (playList.IsPlaying)
			{
				playList.Stop();
			}

			app.PlayMenuMusic();
		}

		void onBackClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
