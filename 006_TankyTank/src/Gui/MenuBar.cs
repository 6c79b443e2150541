/*
 * Drives an in-game bar that overlays a running game, shows the current zoom, and offers hide,
 * zoom, options and exit. Draw paints the game state below first and then the bar. Input goes to
 * the game unless the bar's GUI reacted or AutoPause is set; in those cases the bar handles zoom
 * keys itself. With AutoPause set, Update also stops calling the game, which freezes it. Both the
 * exit button and a window close request end the runner with a UserQuit result.
 */
using System;
using System.ComponentModel;
using Halfling;
using Halfling.Graphics;
using Halfling.Application;
using Halfling.Input;
using Halfling.TreeData;
using Halfling.Gui;
using TankyTank.Game;

namespace TankyTank.Gui
{
	class MenuBar : AutoMenu
	{
		App app;
		ClientGame game;
		Runner runner;
		/// <summary>
		/// When true, the game below gets neither input nor updates.
		/// </summary>
		bool autoPause;

		Button hide;
		Label zoom;
		Button zoomIn;
		Button zoomOut;
		Button options;
		Button exit;

		/// <summary>
		/// The label's initial text is kept as a format string, so if it reads "Zoom: {0}" and Zoom
		/// is 2, the label shows "Zoom: 2".
		/// </summary>
		string zoomFormat;

		public MenuBar(App app, INode node, Runner runner, ClientGame game)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			this.game = game;
			this.runner = runner;
			VolumeController = app.Settings;
			// Draw shows the game first, so the bar must not clear it.
			AutoClear = false;

			hide = (Button)GetTaggedGui("hide");
			zoom = (Label)GetTaggedGui("zoom");
			zoomIn = (Button)GetTaggedGui("zoomin");
			zoomOut = (Button)GetTaggedGui("zoomout");
			options = (Button)GetTaggedGui("options");
			exit = (Button)GetTaggedGui("exit");

			zoomFormat = zoom.Text;

			hide.Clicked += onHideClicked;
			zoomOut.Clicked += onZoomOutClicked;
			zoomIn.Clicked += onZoomInClicked;
			options.Clicked += onOptionsClicked;
			exit.Clicked += onExitClicked;
		}

		public Runner Runner
		{
			get { return runner; }
			set { runner = value; }
		}

		public ClientGame Game
		{
			get { return game; }
			set { game = value; }
		}
		
		public bool AutoPause
		{
			get { return autoPause; }
			set { autoPause = value; }
		}

		protected override void Input(Controller con, StateMethodInvoker inputParent)
		{
			base.Input(con, inputParent);
			// When the bar consumed the input or the game is paused, the input never reaches the
			// game. Equals, W or wheel up zoom in, and Minus, S or wheel down zoom out. The two
			// checks are separate, so both can fire in one frame.
			if (Root.Reacted || autoPause) {
				// Handle key/mouse input ourselves so it doesn't interfere with the staterunner
				if (app.Keyboard.KeyWasPressed(Key.Equals)
				    || app.Keyboard.KeyWasPressed(Key.W)
				    || app.Mouse.WheelVelocity > 0)
				{
					app.Settings.ZoomIn();
				}
				if (app.Keyboard.KeyWasPressed(Key.Minus)
				    || app.Keyboard.KeyWasPressed(Key.S)
				    || app.Mouse.WheelVelocity < 0)
				{
					app.Settings.ZoomOut();
				}
			} else
				inputParent();
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			// The label text is rebuilt every frame from the stored format, so zoom changes from
			// keys, buttons or elsewhere all show up.
			zoom.Text = string.Format(zoomFormat, app.Settings.Zoom);
			drawParent();
			base.Draw(con, drawParent);
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			if (!autoPause)
				updateParent();
		}
		
		void onHideClicked(object sender, EventArgs e)
		{
			// Hiding pops this bar's state, which leaves the game below running without the
			// overlay.
			app.Controller.PopState();
		}

		void onZoomOutClicked(object sender, EventArgs e)
		{
			app.Settings.ZoomOut();
		}

		void onZoomInClicked(object sender, EventArgs e)
		{
			app.Settings.ZoomIn();
		}

		void onOptionsClicked(object sender, EventArgs e)
		{
			app.Controller.PushState(app.Assets.OptionsDialog);
		}

		void onExitClicked(object sender, EventArgs e)
		{
			// Builds the game-end record from the current game's player and team init data. The
			// runner and game fields must be set before this is clicked.
			runner.End(new GameEnd(GameEndCause.UserQuit, 0, game.Players.GetInitData(), game.Teams.GetInitData()));
		}

		protected override void Activated(Controller con)
		{
			base.Activated(con);
			// The close handler is only attached while the bar is active, and Deactivated removes
			// it, so repeated activations never stack duplicate handlers.
			con.ExitRequested += ExitRequested;
		}
		
		protected override void Deactivated(Controller con)
		{
			base.Deactivated(con);
			con.ExitRequested -= ExitRequested;
		}
		
		void ExitRequested(Object obj, CancelEventArgs e)
		{
			runner.End(new GameEnd(GameEndCause.UserQuit, 0, game.Players.GetInitData(), game.Teams.GetInitData()));
			// Cancelling stops the controller's own exit, so a window close goes through the
			// normal game end instead.
			e.Cancel = true;
		}

	}
}
