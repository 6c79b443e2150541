using System;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;
using TankyTank.Lobby;

namespace TankyTank.Gui
{
	/// <summary>
	/// Joins a hosted game through a Joiner, showing each step of the join over the screen beneath
	/// and the reason when the join fails.
	/// </summary>
	class Connector : AutoMenu
	{
		App app;
		Joiner joiner;

		// Set once the join has failed; then the button only goes back. connected tells whether
		// the host's connection is still open, which Cancel must then close.
		bool finished;
		bool connected;

		Label status;
		Button cancel;
		string cancelText;

		// {0} = the game's name or address.
		[Serial] string connectingFormat;
		[Serial] string acceptedText;
		[Serial] string mapReceivedText;
		[Serial] string timedOutText;
		[Serial] string disconnectedText;
		// {0} = the error's message.
		[Serial] string errorFormat;
		[Serial] string backText;

		// The reasons a host gives for turning the join down.
		[Serial] string deniedUnknownText;
		[Serial] string deniedIncompatibleRulesText;
		// {0} = the host's version.
		[Serial] string deniedIncompatibleExeVersionFormat;
		[Serial] string deniedDuplicatePlayerNameText;
		// {0} = the game's player limit.
		[Serial] string deniedTooManyPlayersFormat;
		[Serial] string deniedNoGameText;

		public Connector(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			// The screen the join started from stays visible beneath.
			AutoClear = false;

			status = (Label)GetTaggedGui("status");
			cancel = (Button)GetTaggedGui("cancel");
			cancelText = cancel.Text;

			cancel.Clicked += onCancelClicked;
		}

		/// <summary>
		/// Joins a game listed in a lobby.
		/// </summary>
		public void ConnectTo(MultiplayerMode mode, LobbyGameData game)
		{
			start(mode, game.Name);
			joiner.StartJoin(game.Target);
		}

		/// <summary>
		/// Joins the game at "address[:port]"; without a port, this game's own port is used.
		/// </summary>
		public void ConnectTo(MultiplayerMode mode, string target)
		{
			start(mode, target);
			joiner.StartJoin(target);
		}

		/// <summary>
		/// A Joiner serves one attempt, so each join gets a new one, which returns to the screen
		/// of its mode when the game ends.
		/// </summary>
		void start(MultiplayerMode mode, string name)
		{
			EndStateCallback endState;
			switch (mode)
			{
				case MultiplayerMode.Internet: endState = app.SetInternetEndState; break;
				case MultiplayerMode.LAN: endState = app.SetLANEndState; break;
				case MultiplayerMode.DirectConnect: endState = app.SetDCEndState; break;
				default: throw new NotSupportedException("Unknown multiplayer mode '" + mode + "'.");
			}

			joiner = new Joiner(app, endState);
			joiner.JoinAccepted += onJoinAccepted;
			joiner.MapReceived += onMapReceived;
			joiner.GameStarted += onGameStarted;
			joiner.JoinDenied += onJoinDenied;
			joiner.JoinTimedOut += onJoinTimedOut;
			joiner.JoinExceptioned += onJoinExceptioned;
			joiner.Disconnected += onDisconnected;

			finished = false;
			connected = false;
			cancel.Text = cancelText;
			status.Text = string.Format(connectingFormat, name);
			app.Controller.PushState(this);
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			drawParent();
			base.Draw(con, drawParent);
		}

		void onJoinAccepted(object sender, EventArgs e)
		{
			connected = true;
			status.Text = acceptedText;
		}

		void onMapReceived(object sender, EventArgs e)
		{
			status.Text = mapReceivedText;
		}

		void onGameStarted(object sender, EventArgs e)
		{
			// The game has replaced every screen by now.
			joiner = null;
		}

		void onJoinDenied(object sender, JoinDeniedEventArgs e)
		{
			fail(getDenyText(e.JoinDeny));
		}

		string getDenyText(JoinDeny jd)
		{
			switch (jd.Cause)
			{
				case JoinDenyCause.IncompatibleRules: return deniedIncompatibleRulesText;
				case JoinDenyCause.IncompatibleExeVersion: return string.Format(deniedIncompatibleExeVersionFormat, jd.Info1);
				case JoinDenyCause.DuplicatePlayerName: return deniedDuplicatePlayerNameText;
				case JoinDenyCause.TooManyPlayers: return string.Format(deniedTooManyPlayersFormat, jd.Info1);
				case JoinDenyCause.NoGame: return deniedNoGameText;
				default: return deniedUnknownText;
			}
		}

		void onJoinTimedOut(object sender, EventArgs e)
		{
			fail(timedOutText);
		}

		void onJoinExceptioned(object sender, JoinExceptionedEventArgs e)
		{
			fail(string.Format(errorFormat, e.Exception.Message));
		}

		void onDisconnected(object sender, DisconnectedEventArgs e)
		{
			connected = false;
			fail(disconnectedText);
		}

		void fail(string text)
		{
			finished = true;
			status.Text = text;
			cancel.Text = backText;
		}

		void onCancelClicked(object sender, EventArgs e)
		{
			Joiner j = joiner;
			joiner = null;

			// Popped first: cancelling closes connections, and a screen beneath may react to that
			// by changing the state itself.
			app.Controller.PopState();

			// A join that failed before connecting has nothing left to close.
			if (j != null && (!finished || connected))
			{
				j.Cancel();
			}
		}
	}
}
