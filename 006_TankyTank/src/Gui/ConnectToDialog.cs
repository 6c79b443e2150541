using System;
using Halfling.Application;
using Halfling.Gui;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// Joins a game by its host's address, kept in the settings for the next time; after the game
	/// the player comes back here.
	/// </summary>
	class ConnectToDialog : AutoMenu
	{
		App app;

		InputButton address;
		InputButton playerName;
		Button connect;
		Button back;

		public ConnectToDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			address = (InputButton)GetTaggedGui("address");
			playerName = (InputButton)GetTaggedGui("playername");
			connect = (Button)GetTaggedGui("connect");
			back = (Button)GetTaggedGui("back");

			address.TextChanged += onAddressChanged;
			playerName.TextChanged += onPlayerNameChanged;
			connect.Clicked += onConnectClicked;
			back.Clicked += onBackClicked;
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			address.Text = app.Settings.ConnectToTarget;
			playerName.Text = app.Settings.PlayerName;
			setConnectEnabled();

			// Coming back from a game, the menu music starts again.
			app.PlayMenuMusic();
		}

		void setConnectEnabled()
		{
			// As in the lobby, joining needs a player name.
			connect.Enabled = address.Text.Trim() != "" && playerName.Text != "";
		}

		void onAddressChanged(object sender, EventArgs e)
		{
			app.Settings.ConnectToTarget = address.Text;
			setConnectEnabled();
		}

		void onPlayerNameChanged(object sender, EventArgs e)
		{
			// The Joiner sends the name from the settings.
			app.Settings.PlayerName = playerName.Text;
			setConnectEnabled();
		}

		void onConnectClicked(object sender, EventArgs e)
		{
			if (connect.Enabled)
			{
				app.Assets.Connector.ConnectTo(MultiplayerMode.DirectConnect, address.Text.Trim());
			}
		}

		void onBackClicked(object sender, EventArgs e)
		{
			app.Controller.SetState(app.Assets.MainMenu);
		}
	}
}
