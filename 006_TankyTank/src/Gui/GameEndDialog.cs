using System;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;

namespace TankyTank.Gui
{
	/// <summary>
	/// Shown over the ended match: tells why it ended and, on OK, calls EndStateCallback, which
	/// sets the screen to return to. Plays the game-end music while open if PlayMusic is set.
	/// </summary>
	class GameEndDialog : AutoMenu
	{
		App app;
		PlayList playList;

		Label text;
		Button ok;

		// Texts shown for each cause until Text replaces them.
		[Serial] string unknownText;
		[Serial] string userQuitText;
		[Serial] string hostQuitText;
		[Serial] string hostNotRespondingText;
		[Serial] string modeText;
		[Serial] string scenarioCompletedText;

		GameEndCause cause;

		public GameEndDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			AutoClear = false;

			text = (Label)GetTaggedGui("text");
			ok = (Button)GetTaggedGui("ok");

			ok.Clicked += onOkClicked;
		}

		public EndStateCallback EndStateCallback { get; set; }

		/// <summary>
		/// Read when the dialog is pushed: the music plays only if the match music was playing.
		/// </summary>
		public bool PlayMusic { get; set; }

		/// <summary>
		/// Setting the cause shows that cause's text; a later Text set replaces it.
		/// </summary>
		public GameEndCause Cause
		{
			get { return cause; }
			set
			{
				cause = value;
				text.Text = getCauseText(value);
			}
		}

		public string Text
		{
			get { return text.Text; }
			set { text.Text = value; }
		}

		string getCauseText(GameEndCause value)
		{
			switch (value)
			{
				case GameEndCause.UserQuit:
					return userQuitText;
				case GameEndCause.HostQuit:
					return hostQuitText;
				case GameEndCause.HostNotResponding:
					return hostNotRespondingText;
				case GameEndCause.Mode:
					return modeText;
				case GameEndCause.ScenarioCompleted:
					return scenarioCompletedText;
				default:
					return unknownText;
			}
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			// Made on first use: the music is loaded before this dialog, but app.Assets is only
			// set once loading is done.
			if (playList == null)
			{
				playList = new PlayList(app.Squawker, app.Assets.GameEndMusic);
			}

			if (PlayMusic && playList.Count > 0)
			{
				playList.Volume = Constants.GetVolumeFactor(app.Settings.MusicVolume);
				playList.Randomize(app.Rand);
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

			// The match stopped the menu music; the screens after it play it again.
			app.PlayMenuMusic();
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			// The ended match stays visible beneath the dialog.
			drawParent();
			base.Draw(con, drawParent);
		}

		protected override void Input(Controller con, StateMethodInvoker inputParent)
		{
			base.Input(con, inputParent);
			// The match beneath lets the view scroll once it has ended.
			inputParent();
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			updateParent();
		}

		void onOkClicked(object sender, EventArgs e)
		{
			EndStateCallback();
		}
	}
}
