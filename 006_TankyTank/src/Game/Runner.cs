/*
 * Runs a match as a controller state that drives an optional server game and an optional client
 * game through input, update and draw on each tick. It also turns the end of a match into a stack
 * of end-of-game screens. Activation sets a fixed update interval from the rules. End sets a
 * negative interval with auto-pause and pushes the end dialog and scoreboard. The games are
 * disposed only when this state is popped, so after End the client still draws and can scroll its
 * view.
 */
using System;
using Halfling.Application;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Audio;

namespace TankyTank.Game
{
	internal class Runner : State
	{
		private App app;
		private ServerGame server;
		private ClientGame client;
		private EndStateCallback endStateCallback;
		private string scenarioName;
		/// <summary>
		/// Set by End; Input waits half a second past this before letting the ended client scroll.
		/// </summary>
		private Time endTime = Time.Zero;
		private bool autoPause;
		private bool isEnded;

		/// <summary>
		/// Counts logical updates, and only while the match has not ended.
		/// </summary>
		private int frames = 0;

		private PlayList playList;

		public Runner(App app, ServerGame server, ClientGame client, EndStateCallback endStateCallback, string scenarioName, bool playMusic)
		{
			this.app = app;
			this.server = server;
			this.client = client;
			this.endStateCallback = endStateCallback;
			this.scenarioName = scenarioName;
			app.Window.Deactivated += onWindowDeactivated;

			app.StopMenuMusic();
			this.playList = new PlayList(app.Squawker, app.Assets.GameMusic);
			this.playList.Volume = Constants.GetVolumeFactor(app.Settings.MusicVolume);
			// The playlist is always built so Update can keep adjusting its volume, but it only
			// starts when music is wanted and there is at least one track.
			if (playList.Count > 0 && playMusic)
			{
				playList.Randomize(app.Rand);
				playList.Play();
			}
		}

		public void End(GameEnd end)
		{
			// The isEnded guard makes End take effect once; later calls do nothing.
			if (!isEnded)
			{
				isEnded = true;
				endTime = app.Clock.Time;

				if (server != null)
				{
					server.EndGame(end.Cause, end.EndID);
				}
				if (client != null)
				{
					client.EndGame();
				}

				// Records a completed scenario name at most once, so the settings list gets no
				// duplicates.
				if (scenarioName != null && end.Cause == GameEndCause.ScenarioCompleted && !app.Settings.CompletedScenarios.Contains(scenarioName))
				{
					app.Settings.CompletedScenarios.Add(scenarioName);
				}

				// A menu bar on top is removed first, so the end dialog and scoreboard stack
				// directly above the runner.
				if (app.Controller.PeekState() == app.Assets.MenuBar)
				{
					app.Controller.PopState();
				}

				app.Assets.Scoreboard.Game = client;
				app.Assets.Scoreboard.Game = null;
				app.Assets.GameEndDialog.EndStateCallback = endStateCallback;
				// Captured before the playlist is stopped below, so the dialog learns whether
				// music was playing.
				app.Assets.GameEndDialog.PlayMusic = playList.IsPlaying;
				app.Controller.PushState(app.Assets.GameEndDialog);
				app.Assets.Scoreboard.DoPosition(app.Display);
				app.Controller.PushState(app.Assets.Scoreboard);
				app.Assets.Scoreboard.DoPosition(app.Display);

				app.Assets.GameEndDialog.Cause = end.Cause;
				if (end.Cause == GameEndCause.Mode || end.Cause == GameEndCause.ScenarioCompleted)
				{
					app.Assets.GameEndDialog.Text = client.Mode.GetEndText(end.Cause, end.EndID);
				}

				app.Controller.UpdateInterval = new Time(-1);
				app.Controller.AutoPause = true;

				if (playList.IsPlaying)
				{
					playList.Stop();
				}
			}
		}

		public ServerGame Server
		{
			get
			{
				return server;
			}

			set
			{
				server = value;
			}
		}

		public ClientGame Client
		{
			get
			{
				return client;
			}

			set
			{
				client = value;
			}
		}

		public int LogicalFrames
		{
			get
			{
				return frames;
			}
		}

		public bool IsEnded
		{
			get
			{
				return isEnded;
			}
		}

		public bool AutoPause
		{
			get
			{
				return autoPause;
			}

			set
			{
				autoPause = value;
			}
		}

		public PlayList PlayList
		{
			get
			{
				return playList;
			}
		}

		protected override void Activated(Controller con)
		{
			// With 60 updates per second this gives an interval of 1/60 s.
			app.Controller.UpdateInterval = new Time(1.0 / app.Rules.General.UpdatesPerSecond);
			app.Controller.AutoPause = false;
			app.Controller.ResetUpdateTiming();

			con.ExitRequested += ExitRequested;
		}

		protected override void Deactivated(Controller con)
		{
			con.ExitRequested -= ExitRequested;
		}

		protected override void Pushed(Controller con)
		{
			con.Display.DisplayModeChanged += Resized;
			// Runs once at push so the popups are placed for the current display before any mode
			// change.
			Resized(con.Display, EventArgs.Empty);
		}

		protected override void Popped(Controller con)
		{
			con.Display.DisplayModeChanged -= Resized;
			// Disposal waits for the pop rather than End, so both games stay drawable behind the
			// end screens.
			disposeGames();
		}

		private void disposeGames()
		{
			if (server != null)
			{
				server.Dispose();
				server = null;
			}
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
		}

		protected override void Input(Controller con, StateMethodInvoker inputParent)
		{
			if (!isEnded)
			{
				if (server != null)
				{
					server.Input();
				}
				if (client != null)
				{
					client.Input();
				}

				// The top-of-stack check keeps keys from acting while a menu or dialog covers the
				// runner; the object cast compares references.
				if (app.Keyboard.KeyWasPressed(Key.Slash) && (object)app.Controller.PeekState() == this)
				{
					showMenuBar();
				}
				if (app.Keyboard.KeysWerePressed(Key.U, Key.Escape) && (object)app.Controller.PeekState() == this)
				{
					End(new GameEnd(GameEndCause.UserQuit, 0, client.Players.GetInitData(), client.Teams.GetInitData()));
				}
			}
			else if (client != null && app.Clock.Time > endTime + new Time(0.5))
			{
				client.ScrollView();
			}
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			app.Display.Clear((IntColor)app.Rules.General.BackgroundColor, 1, 0);

			if (client != null)
			{
				client.Draw();
			}
			if (server != null)
			{
				server.Draw();
			}
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			playList.Volume = Constants.GetVolumeFactor(app.Settings.MusicVolume);
			if (!isEnded)
			{
				if (server != null)
				{
					server.Update();
				}
				if (client != null)
				{
					client.Update();
				}
				// Timing is reset once, right after the first logical update, so the schedule
				// counts from the end of that update.
				if (frames == 0)
				{
					app.Controller.ResetUpdateTiming();
				}
				frames++;
			}
		}

		private void ExitRequested(object obj, System.ComponentModel.CancelEventArgs e)
		{
			showMenuBar();
			// Cancelling keeps the application open and shows the menu bar instead.
			e.Cancel = true;
		}

		private void Resized(object obj, EventArgs e)
		{
			var d = (Display)obj;
			app.Assets.Scoreboard.DoPosition(d);
			app.Assets.InfoBox.DoPosition(d);
			app.Assets.SelectTankPopup.DoPosition(d);
		}

		private void showMenuBar()
		{
			app.Assets.MenuBar.Runner = this;
			app.Assets.MenuBar.Game = client;
			app.Assets.MenuBar.AutoPause = autoPause;
			app.Controller.PushState(app.Assets.MenuBar);
		}

		private void onWindowDeactivated(object sender, EventArgs e)
		{
			// Pauses only when auto-pause is on and the runner is the top state, so an open menu
			// is not pushed again.
			if (autoPause && (object)app.Controller.PeekState() == this)
			{
				showMenuBar();
			}
		}
	}
}
