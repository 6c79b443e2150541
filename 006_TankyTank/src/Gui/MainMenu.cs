/*
 * Builds the title menu from a GUI tree node and sends each of its twelve tagged buttons to one
 * action: start a singleplayer game, open a dialog, or switch to another screen through
 * app.Controller. Most handlers pass an App asset to the controller, either with PushState or with
 * SetState. The LAN handler also builds a lobby manager, and the tutorial handler looks up a
 * scenario on disk first. The menu holds no state of its own beyond the App reference and the
 * buttons.
 */
using System;
using Halfling;
using Halfling.Graphics;
using Halfling.Application;
using Halfling.Input;
using Halfling.TreeData;
using Halfling.Gui;
using Halfling.Network;
using TankyTank.Game;
using TankyTank.Modes;
using TankyTank.Lobby;

namespace TankyTank.Gui
{
	class MainMenu : AutoMenu
	{
		App app;

		Button tutorial;
		Button quickmatch;
		Button quickmatchSettings;
		Button customMatch;
		Button scenario;
		Button internet;
		Button lan;
		Button connectTo;
		Button mapEdit;
		Button options;
		Button credits;
		Button exit;

		/// <summary>
		/// Each tag must name a Button in the node tree, or construction fails at the cast or at
		/// the Clicked subscription.
		/// </summary>
		public MainMenu(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			tutorial = (Button)GetTaggedGui("tutorial");
			tutorial.Clicked += onTutorialClicked;

			quickmatch = (Button)GetTaggedGui("quickmatch");
			quickmatch.Clicked += onQuickMatchClicked;

			quickmatchSettings = (Button)GetTaggedGui("quickmatchsettings");
			quickmatchSettings.Clicked += onQuickMatchSettingsClicked;

			customMatch = (Button)GetTaggedGui("custommatch");
			customMatch.Clicked += onCustomMatchClicked;

			scenario = (Button)GetTaggedGui("scenario");
			scenario.Clicked += onScenarioClicked;

			internet = (Button)GetTaggedGui("internet");
			internet.Clicked += onInternetClicked;

			lan = (Button)GetTaggedGui("lan");
			lan.Clicked += onLanClicked;

			connectTo = (Button)GetTaggedGui("connectto");
			connectTo.Clicked += onConnectToClicked;

			mapEdit = (Button)GetTaggedGui("mapedit");
			mapEdit.Clicked += onMapEditClicked;

			options = (Button)GetTaggedGui("options");
			options.Clicked += onOptionsClicked;

			credits = (Button)GetTaggedGui("credits");
			credits.Clicked += onCreditsClicked;

			exit = (Button)GetTaggedGui("exit");
			exit.Clicked += onExitClicked;
		}

		void onTutorialClicked(object sender, EventArgs e)
		{
			// The HUD is switched on before the search, so it stays on even when no tutorial is
			// found and the exception below is thrown.
			app.Settings.ShowHud = true;
			// Scans the scenario definitions in the scenarios folder and starts the first one
			// whose IsTutorial is set, with SetTutorialEndState as the end callback. Later
			// tutorial definitions are ignored.
			foreach (var def in ModeLoader.GetScenarioDefs(app.Serializer, new AbsolutePath(Constants.ScenariosFolder)))
				if (def.IsTutorial)
				{
					Starter.HostSingleplayerScenario(app, def, app.SetTutorialEndState);
					return;
				}
			throw new ApplicationException("Unable to find tutorial scenario.");
		}

		void onQuickMatchClicked(object sender, EventArgs e)
		{
			// Starts right away with the saved quickmatch settings in app.Settings, so no dialog
			// is shown first.
			Starter.HostSingleplayerQuickmatch(app, app.SetQuickmatchEndState, app.Settings.Quickmatch);
		}

		void onQuickMatchSettingsClicked(object sender, EventArgs e)
		{
			// The dialog's mode is set on every click, so it always opens in singleplayer from
			// this menu.
			app.Assets.QuickmatchSettingsDialog.HostMode = HostMode.Singleplayer;
			app.Controller.PushState(app.Assets.QuickmatchSettingsDialog);
		}

		void onCustomMatchClicked(object sender, EventArgs e)
		{
			// Same pattern as the quickmatch settings: the host dialog is set to singleplayer
			// before it is pushed.
			app.Assets.HostDialog.Mode = HostMode.Singleplayer;
			app.Controller.PushState(app.Assets.HostDialog);
		}

		void onScenarioClicked(object sender, EventArgs e)
		{
			app.Controller.SetState(app.Assets.ScenarioDialog);
		}

		void onInternetClicked(object sender, EventArgs e)
		{
			app.Controller.SetState(app.Assets.SelectLobby);
		}

		void onLanClicked(object sender, EventArgs e)
		{
			// The messenger is handed both to the LAN manager and to the lobby, so the two share
			// one channel.
			var comm = app.GetNetworkMessenger();
			var manager = new LanLobbyManager(app, comm);

			// The lobby gets its comm and manager before it becomes the current state.
			app.Assets.Lobby.SetupComm(comm, manager);
			app.Controller.SetState(app.Assets.Lobby);
		}

		void onConnectToClicked(object sender, EventArgs e)
		{
			app.Controller.SetState(app.Assets.ConnectToDialog);
		}

		void onMapEditClicked(object sender, EventArgs e)
		{
			app.Controller.SetState(app.Assets.MapEditor);
		}

		void onOptionsClicked(object sender, EventArgs e)
		{
			app.Controller.PushState(app.Assets.OptionsDialog);
		}

		void onCreditsClicked(object sender, EventArgs e)
		{
			app.Controller.PushState(app.Assets.CreditsDialog);
		}

		void onExitClicked(object sender, EventArgs e)
		{
			app.Controller.PushState(app.Assets.ExitScreen);
		}
	}
}
