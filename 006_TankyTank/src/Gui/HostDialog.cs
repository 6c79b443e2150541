/*
 * Runs the host-game setup screen, built from a serialized tree of GUI nodes whose tagged controls
 * the constructor fetches and wires to handlers. Each time the screen is pushed it restores the
 * player name, colour, game mode, map and bot rows from app.Settings.HostDefaults. Picking a map
 * goes through the shared load-map dialog, whose chosen game mode decides which mode settings
 * panel is shown. Starting writes every choice back to HostDefaults and then hands off to Starter
 * for single or multiplayer. Set Mode before pushing the screen, and call SetupComm before
 * starting a multiplayer game, since chat and the multiplayer start both use the lobby manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Net.Sockets;
using System.Net;
using Halfling;
using Halfling.Gui;
using Halfling.Application;
using Halfling.Input;
using Halfling.Graphics;
using Halfling.Network;
using Halfling.Serialization;
using TankyTank.Game;
using TankyTank.AI;
using TankyTank.Lobby;
using TankyTank.Game.Maps;
using TreeData = Halfling.TreeData;
using TankyTank.Modes;

namespace TankyTank.Gui
{
	/// <summary>
	/// Bot rows are kept twice: as child boxes of bots and as entries in botGuis, always added and
	/// removed at the same index, so a row's position in one list is its position in the other.
	/// </summary>
	class HostDialog : AutoMenu
	{
		/// <summary>
		/// Each tagged control is cast to a fixed type, so a layout that binds a tag to another
		/// kind of control throws here. The item nodes are templates that are deserialized later
		/// for each new chat line or bot row.
		/// </summary>
		public HostDialog(App app, TreeData.INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			map = (Button)GetTaggedGui("map");
			minimap = (Control)GetTaggedGui("minimap");
			bots = (Box)GetTaggedGui("bots");
			botAdd = (Button)GetTaggedGui("botadd");
			gameName = (InputButton)GetTaggedGui("gamename");
			playerOptions = (Control)GetTaggedGui("playeroptions");
			playerName = (InputButton)GetTaggedGui("playername");
			playerColor = (DataBox<IntColor>)GetTaggedGui("playercolor");
			settingsButton = (Button)GetTaggedGui("settingsbutton");
			aiplayersButton = (Button)GetTaggedGui("aiplayersbutton");
			settingsTab = (Box)GetTaggedGui("settingstab");
			aiplayersTab = (Box)GetTaggedGui("aiplayerstab");
			start = (Button)GetTaggedGui("start");
			cancel = (Button)GetTaggedGui("cancel");
			chatbox = (Control)GetTaggedGui("chatbox");
			chat = (Box)GetTaggedGui("chat");
			chatInput = (Button)GetTaggedGui("chatinput");
			chatSend = (Button)GetTaggedGui("chatsend");

			chatItemNode = GetTaggedNode("chat").FindAtPath("Item");
			chatInfoItemNode = GetTaggedNode("chat").FindAtPath("InfoItem");
			botItemNode = GetTaggedNode("bots").FindAtPath("Item");

			map.Clicked += onMapClicked;
			gameName.TextChanged += onGameNameChanged;
			playerName.TextChanged += onPlayerNameChanged;
			settingsButton.Clicked += onSettingsClicked;
			aiplayersButton.Clicked += onAIPlayersClicked;
			start.Clicked += onStartClicked;
			cancel.Clicked += onCancelClicked;
			chatInput.TextChanged += onChatInputChanged;
			chatSend.Clicked += onChatSendClicked;
			botAdd.Clicked += onBotAddClicked;

			// The initial texts from the layout are kept as format strings before any code
			// overwrites them: the game name format takes the player name as {0}, and the map
			// format takes the file name as {0} and the mode name as {1}.
			defaultMapText = map.Text;
			gameNameFormat = gameName.Text;
			mapTextFormat = map.Text;

			// Opens the screen on the settings tab.
			onSettingsClicked(settingsButton, EventArgs.Empty);

			loadColors();
		}

		/// <summary>
		/// Needs a selected map, because mapPath and gameModeGui are read here; setStartEnabled
		/// only enables Start once a map is set.
		/// </summary>
		public void StartGame(Game.EndStateCallback endStateCallback)
		{
			app.Settings.PlayerName = playerName.Text;
			app.Settings.PlayerColor = (Color)playerColor.SelectedChildren[0].Data;

			// Host Game

			app.Settings.HostDefaults.GameMode = gameMode;
			app.Settings.HostDefaults.MapName = mapPath.FilenameWithoutExtension;
			gameModeGui.SaveSettings(app.Settings.HostDefaults.ModeDefaults.MakeAtPath("mode_" + app.Assets.Modes[gameMode].ShortName), app.Serializer);

			// The saved bot list is rebuilt from scratch so that removed rows do not stay in the
			// defaults.
			app.Settings.HostDefaults.BotDefaults.Clear();

			for (int i = 0; i < botGuis.Count; i++)
			{
				var botDefault = new Settings.BotDefaultSettings();
				var bg = botGuis[i];
				botDefault.Type = bg.Types.IndexOf(bg.Types.SelectedChildren[0]);
				// Tank index 0 is the "random" entry, so saving index - 1 stores -1 for random.
				// Team buttons 1..8 sit at indices 0..7, so index 2 is saved as team 3. Pushed
				// undoes both shifts.
				botDefault.Tank = bg.Tanks.IndexOf(bg.Tanks.SelectedChildren[0]) - 1;
				botDefault.Team = bg.Teams.IndexOf(bg.Teams.SelectedChildren[0]) + 1;
				app.Settings.HostDefaults.BotDefaults.Add(botDefault);
			}

			switch (mode)
			{
				case HostMode.Singleplayer:
					Starter.HostSingleplayer(
						app,
						endStateCallback,
						mapPath,
						gameModeGui.Teams,
						gameMode,
						app.Settings.HostDefaults.ModeDefaults.FindAtPath("mode_" + app.Assets.Modes[gameMode].ShortName),
						enumerateBotInfos());
					break;

				// Internet lobbies send game traffic as Garaunteed; other lobby managers send it
				// as Untracked.
				case HostMode.Multiplayer:
					Starter.HostMultiplayer(
						app,
						endStateCallback,
						mapPath,
						gameName.Text,
						gameModeGui.Teams,
						gameMode,
						app.Settings.HostDefaults.ModeDefaults.FindAtPath("mode_" + app.Assets.Modes[gameMode].ShortName),
						enumerateBotInfos(),
						lm.ChannelManager,
						lm is InternetLobbyManager ? TransmitMode.Garaunteed : TransmitMode.Untracked);
					break;

				default: throw new NotSupportedException("Unknown HostMode '" + mode + "'.");
			}
		}

		/// <summary>
		/// Hooks the lobby events and copies the lobby's existing chat lines into this screen's
		/// chat box, so the conversation carries on here.
		/// </summary>
		public void SetupComm(LobbyManager lm, Box lobbyChat)
		{
			this.lm = lm;

			lm.ChatReceived += onChatReceived;
			lm.PlayerJoined += onPlayerJoined;
			lm.PlayerLeft += onPlayerLeft;
			lm.GameHostingStarted += onHostingStarted;

			// Set up the text box

			chat.Clear();

			// Each child of lobbyChat is cast to Label, so any other kind of child throws.
			foreach (Label labelSource in lobbyChat)
			{
				var labelFake = new Label(app.Display, labelSource.Settings);
				app.Serializer.TreeFill(labelFake, chatItemNode, false);
				// The text is set after TreeFill applies the chat item template, so the copied
				// line is what remains.
				labelFake.Text = labelSource.Text;
				chat.Add(labelFake);
			}
		}

		/// <summary>
		/// The game name format is filled with the saved player name; for example "{0}'s game" with
		/// the name "Host" gives "Host's game".
		/// </summary>
		public string GetDefaultGameName()
		{
			return string.Format(gameNameFormat, app.Settings.PlayerName);
		}

		/// <summary>
		/// Besides toggling the game name and chat visibility, mode is read by Pushed (IP line),
		/// onMapSelected (multiplayer flag for the settings panel) and the start paths.
		/// </summary>
		public HostMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;

				switch (mode)
				{
					case HostMode.Singleplayer:
						gameName.Visible = false;
						chatbox.Visible = false;
						break;

					case HostMode.Multiplayer:
						gameName.Visible = true;
						chatbox.Visible = true;
						break;

					default: throw new NotImplementedException("Unknown host mode '" + mode + "'.");
				}
			}
		}

		/// <summary>
		/// A lazy iterator that runs only when the starter enumerates it. It uses the same index
		/// shifts as StartGame, but the team is 0 whenever the mode has no teams.
		/// </summary>
		IEnumerable<Starter.HostBotInfo> enumerateBotInfos()
		{
			foreach (BotGui bg in botGuis)
			{
				int type = bg.Types.IndexOf(bg.Types.SelectedChildren[0]);
				int tank = bg.Tanks.IndexOf(bg.Tanks.SelectedChildren[0]) - 1;
				int team = gameModeGui.Teams > 0 ? bg.Teams.IndexOf(bg.Teams.SelectedChildren[0]) + 1 : 0;
				yield return new Starter.HostBotInfo(type, tank, team);
			}
		}

		/// <summary>
		/// Adds one colour button per entry in Constants.AvailableColors, labelled with that
		/// colour's name.
		/// </summary>
		void loadColors()
		{
			TreeData.INode itemNode = GetTaggedNode("playercolor").FindAtPath("Item");

			foreach (Color color in Constants.AvailableColors)
			{
				var cb = (ColorButton)DeserializeGui(app.Serializer, itemNode, "");
				cb.Color = color;
				cb.Text = color.Name;
				playerColor.Add(cb);
			}
		}

		protected override void Pushed(Halfling.Application.Controller con)
		{
			base.Pushed(con);

			bots.Clear();
			botGuis.Clear();
			gameName.Text = GetDefaultGameName();
			playerName.Text = app.Settings.PlayerName;
			onChatInputChanged(chatInput, EventArgs.Empty);
			// Colours are compared by ARGB value, because System.Drawing.Color equality also
			// compares names and would miss a named colour against the same unnamed value.
			foreach (ColorButton child in playerColor)
			{
				if (child.Color.ToArgb() == app.Settings.PlayerColor.ToArgb())
				{
					child.Selected = true;
					break;
				}
			}

			// An out-of-range saved mode falls back to mode 0.
			if (app.Settings.HostDefaults.GameMode >= 0 && app.Settings.HostDefaults.GameMode < app.Assets.Modes.Length)
			{
				app.Assets.LoadMapDialog.GameMode = app.Settings.HostDefaults.GameMode;
			}
			else
			{
				app.Assets.LoadMapDialog.GameMode = 0;
			}
			// -1 matches no mode, so the next onMapSelected always counts as a mode change and
			// rebuilds the settings panel.
			gameMode = -1;

			// Load the map path from settings.
			var loadedDefaultMapPath = new AbsolutePath(
				Constants.MapFileFolder,
				app.Assets.Modes[app.Assets.LoadMapDialog.GameMode].MapsPath,
				app.Settings.HostDefaults.MapName + "." + Constants.MapFileExtension
				);

			// The saved map is selected only if its file still exists. Otherwise the map label,
			// minimap and settings panel are cleared, and Start stays disabled.
			if (File.Exists(loadedDefaultMapPath))
			{
				// Does exist.
				onMapSelected(loadedDefaultMapPath);
			}
			else
			{
				// Does not exist.
				mapPath = null;
				map.Text = unknownMapText;
				minimap.StateNoneSprite = null;
				settingsTab.Clear();
			}

			// Bots
			for (int i = 0; i < app.Settings.HostDefaults.BotDefaults.Count; i++)
			{
				var defaults = app.Settings.HostDefaults.BotDefaults[i];

				// bots and botGuis were cleared above, so the row added here is at index i.
				onBotAddClicked(botAdd, EventArgs.Empty);

				BotGui bg = botGuis[i];

				bg.Types.SetSelected(bg.Types[defaults.Type], true);
				bg.Tanks.SetSelected(bg.Tanks[defaults.Tank + 1], true);
				// Reverses StartGame's shifts: tank -1 selects index 0 (random), and team 1
				// selects index 0.
				bg.Teams.SetSelected(bg.Teams[defaults.Team - 1], true);
			}

			setStartEnabled();

			// Shows the first IPv4 address of the local host as an info line; if there is none,
			// the address formats as an empty string.
			if (mode == HostMode.Multiplayer)
			{
				string ipStr = Dns.GetHostName();
				IPAddress ipAddress = null;

				foreach (IPAddress address in Dns.GetHostEntry(ipStr).AddressList)
				{
					//we want IPv4
					if (address.AddressFamily == AddressFamily.InterNetwork)
					{
						ipAddress = address;
						break;
					}
				}

				showInfoText(string.Format(yourIPFormat, ipAddress));
			}

			// Scrolling waits for Input, which moves to the last chat line once the chat holds any
			// items.
			_needScroll = true;
		}

		/// <summary>
		/// Only the chat handler is unhooked here.
		/// </summary>
		protected override void Popped(Halfling.Application.Controller con)
		{
			base.Popped(con);

			if (lm != null)
			{
				lm.ChatReceived -= onChatReceived;
			}
		}

		protected override void Input(Halfling.Application.Controller con, StateMethodInvoker inputParent)
		{
			base.Input(con, inputParent);

			// F6 or Escape exits the whole application, not just this screen.
			if (app.Keyboard.KeysWerePressed(new Key[] { Key.F6, Key.Escape }))
			{
				app.Controller.Exit();
			}

			if (lm != null)
			{
				// Quickchat keys send a ready-made line, but only once a lobby manager exists.
				string quickchat = app.Assets.Quickchats.GetQuickchat(app.Keyboard);
				if (quickchat != null)
				{
					lm.SendChat(quickchat);
				}
			}

			if (_needScroll)
			{
				if (chat.Count > 0)
				{
					chat.ScrollTo(chat[chat.Count - 1]);
					_needScroll = false;
				}
			}
		}

		/// <summary>
		/// In single player the hidden game name must still be non-empty, which Pushed ensures by
		/// filling in the default name.
		/// </summary>
		void setStartEnabled()
		{
			if (start != null && playerName != null && gameName != null)
			{
				start.Enabled = mapPath != null && playerName.Text != "" && gameName.Text != "";
			}
		}

		/// <summary>
		/// Adds a line built from the info template, and scrolls to it only if the view was already
		/// at the bottom, so a reader who scrolled up stays where they are.
		/// </summary>
		void showInfoText(string text)
		{
			var newLabel = (Label)DeserializeGui(app.Serializer, chatInfoItemNode, "");
			newLabel.Text = text;
			chat.Add(newLabel);
			if (chat.ScrollLoc == chat.ScrollRange.BottomRight)
			{
				chat.ScrollTo(newLabel);
			}
		}

		/// <summary>
		/// Pushes the shared map dialog with this screen's callback, then presets its mode and map
		/// to the current choice, if there is one.
		/// </summary>
		void onMapClicked(object sender, EventArgs e)
		{
			app.Assets.LoadMapDialog.Callback = onMapSelected;
			app.Controller.PushState(app.Assets.LoadMapDialog);
			
			if (mapPath != null)
			{
				app.Assets.LoadMapDialog.GameMode = gameMode;
				app.Assets.LoadMapDialog.Map = mapPath.FilenameWithoutExtension;
			}
		}

		/// <summary>
		/// The mode settings panel is rebuilt only when the dialog's mode differs from gameMode.
		/// After Pushed, that is always true for the first map.
		/// </summary>
		void onMapSelected(AbsolutePath mapPath)
		{
			this.mapPath = mapPath;

			// Only if game mode has changed
			if (gameMode != app.Assets.LoadMapDialog.GameMode)
			{
				gameMode = app.Assets.LoadMapDialog.GameMode;
				ModeDef modeDef = app.Assets.Modes[gameMode];

				//  Load new gui and revent to defaults.
				gameModeGui = ModeLoader.CreateSettingsGui(modeDef, app.Serializer, app.Display, app.Mouse, app.Keyboard, app.Clock, app.CursorManager, app.Squawker, app.Settings, app.GuiRenderer, mode == HostMode.Multiplayer);
				settingsTab.Clear();
				settingsTab.Add(gameModeGui.Root);
				// The new panel loads its saved values for this mode, then the team and tank
				// handlers are run once so that existing bot rows match the new rules.
				gameModeGui.LoadSettings(app.Settings.HostDefaults.ModeDefaults.MakeAtPath("mode_" + modeDef.ShortName), app.Serializer);

				gameModeGui.TeamsChanged += onTeamsChanged;
				gameModeGui.AllowTankSelectionChanged += onAllowTankSelectionChanged;
				onTeamsChanged(gameModeGui, EventArgs.Empty);
				onAllowTankSelectionChanged(gameModeGui, EventArgs.Empty);
			}
			else
			{
				gameMode = app.Assets.LoadMapDialog.GameMode;
			}

			string loadedFilename = mapPath.Filename;
			// Removes the extension and its dot: for "arena.tmap" with the extension "tmap", the
			// length is 10 - 4 - 1 = 5, giving "arena".
			string loadedFilenameNoExtension = loadedFilename.Substring(0, loadedFilename.Length - Constants.MapFileExtension.Length - 1);
			map.Text = string.Format(mapTextFormat, loadedFilenameNoExtension, app.Assets.Modes[gameMode].Name);
			minimap.StateNoneSprite = Map.LoadMinimapTexture(app, mapPath);

			setStartEnabled();
		}

		void onGameNameChanged(object sender, EventArgs e)
		{
			setStartEnabled();
		}

		void onPlayerNameChanged(object sender, EventArgs e)
		{
			setStartEnabled();
		}

		/// <summary>
		/// Only one tab is visible at a time, and the button for the visible tab is disabled.
		/// </summary>
		void onSettingsClicked(object sender, EventArgs e)
		{
			settingsTab.Visible = true;
			settingsButton.Enabled = false;
			aiplayersTab.Visible = false;
			aiplayersButton.Enabled = true;
		}

		void onAIPlayersClicked(object sender, EventArgs e)
		{
			settingsTab.Visible = false;
			settingsButton.Enabled = true;
			aiplayersTab.Visible = true;
			aiplayersButton.Enabled = false;
		}

		void onTeamsChanged(object sender, EventArgs e)
		{
			setBotGuiProperties();
		}

		void onAllowTankSelectionChanged(object sender, EventArgs e)
		{
			setBotGuiProperties();
		}

		/// <summary>
		/// The row template is deserialized with the counter as a suffix, so its tags (such as
		/// "botremove3") are unique. The counter only grows, so the tags of removed rows are never
		/// reused.
		/// </summary>
		void onBotAddClicked(object sender, EventArgs e)
		{
			var newBotBox = (Box)DeserializeGui(app.Serializer, botItemNode, totalBotsAdded.ToString());
			bots.Add(newBotBox);

			var bsRemove = (Button)GetTaggedGui("botremove" + (totalBotsAdded));
			bsRemove.Clicked += onBotRemoveClicked;

			var bsTypes = (ListBox)GetTaggedGui("bottypes" + (totalBotsAdded));
			TreeData.INode tiTypes = GetTaggedNode("bottypes" + (totalBotsAdded)).FindAtPath("Item");

			foreach (BotDef bdef in app.Assets.Bots)
			{
				var lb = (ListButton)DeserializeGui(app.Serializer, tiTypes, "");
				lb.Text = bdef.Name;
				bsTypes.Add(lb);
			}
			bsTypes.SetSelected(bsTypes[0], true);

			var bsTank = (ListBox)GetTaggedGui("bottanks" + (totalBotsAdded));
			// The "random" entry is added first, at index 0, ahead of one entry per tank rule;
			// StartGame's -1 shift depends on this order.
			TreeData.INode itTankRandom = GetTaggedNode("bottanks" + (totalBotsAdded)).FindAtPath("RandomItem");
			var lbTankRandom = (ListButton)DeserializeGui(app.Serializer, itTankRandom, "");
			bsTank.Add(lbTankRandom);
			TreeData.INode tiTank = GetTaggedNode("bottanks" + (totalBotsAdded)).FindAtPath("Item");
			foreach (Game.Tanks.TankRules tank in app.Rules.Tanks)
			{
				var lb = (ListButton)DeserializeGui(app.Serializer, tiTank, "");
				lb.Text = tank.Name;
				bsTank.Add(lb);
			}
			bsTank.SetSelected(bsTank[0], true);

			var bsTeam = (DataBox<IntColor>)GetTaggedGui("botteams" + (totalBotsAdded));
			TreeData.INode tiTeams = GetTaggedNode("botteams" + (totalBotsAdded)).FindAtPath("Item");

			// Team buttons 1..8 go at indices 0..7, coloured from TeamColors[1..8].
			for (int i = 1; i <= 8; i++)
			{
				ColorButton child = (ColorButton)DeserializeGui(app.Serializer, tiTeams, "");
				child.Text = i.ToString();
				child.Color = Constants.TeamColors[i];
				bsTeam.Add(child);
			}
			bsTeam.SetSelected(bsTeam[0], true);

			var newBotGui = new BotGui(
				newBotBox,
				bsRemove,
				bsTypes,
				(ListDropper)GetTaggedGui("bottank" + (totalBotsAdded)),
				bsTank,
				(ColorDropper)GetTaggedGui("botteam" + (totalBotsAdded)),
				bsTeam);
			botGuis.Add(newBotGui);

			// Until a map has set up a mode panel, new rows are left unrestricted; onMapSelected
			// applies the rules later.
			if (gameModeGui != null)
			{
				setBotGuiProperties(newBotGui);
			}

			totalBotsAdded++;
		}

		void setBotGuiProperties()
		{
			foreach (BotGui bg in botGuis)
			{
				setBotGuiProperties(bg);
			}
		}

		/// <summary>
		/// For example, with Teams = 2 and index 5 selected, the selection is reset to index 0,
		/// buttons 0–1 are shown and buttons 2–7 are hidden.
		/// </summary>
		void setBotGuiProperties(BotGui bg)
		{
			bg.Team.Visible = gameModeGui.AllowTeamSelection;
			if (bg.Team.Visible)
			{
				if (bg.Teams.IndexOf(bg.Teams.SelectedChildren[0]) >= gameModeGui.Teams)
				{
					bg.Teams.SetSelected(bg.Teams[0], true);
				}
				for (int i = 0; i < gameModeGui.Teams; i++)
				{
					bg.Teams[i].Visible = true;
				}
				for (int i = gameModeGui.Teams; i < 8; i++)
				{
					bg.Teams[i].Visible = false;
				}
			}

			bg.Tank.Visible = gameModeGui.AllowTankSelection;
		}

		/// <summary>
		/// Removes the row at the same index from both lists, keeping them aligned.
		/// </summary>
		void onBotRemoveClicked(object sender, EventArgs e)
		{
			int index = botIndexOf((IGui)sender);
			bots.RemoveAt(index);
			botGuis.RemoveAt(index);
		}

		/// <summary>
		/// Climbs the parent chain from the clicked control until it reaches a direct child of
		/// bots, so the control must sit inside a bot row.
		/// </summary>
		int botIndexOf(IGui gui)
		{
			IGui botBox = gui;
			while (botBox.SettableParent != this.bots)
			{
				botBox = (IGui)botBox.SettableParent;
			}
			return bots.IndexOf(botBox);
		}

		/// <summary>
		/// The end-state callback depends on the mode and, in multiplayer, on whether the lobby is
		/// an internet lobby.
		/// </summary>
		void onStartClicked(object sender, EventArgs e)
		{
			Game.EndStateCallback endStateCallback;

			switch (mode)
			{
				case HostMode.Singleplayer:
					endStateCallback = app.SetSingleplayerEndState;
					break;

				case HostMode.Multiplayer:
					if (lm is InternetLobbyManager)
					{
						endStateCallback = app.SetInternetEndState;
					}
					else
					{
						endStateCallback = app.SetLANEndState;
					}
					break;

				default: throw new NotSupportedException("Unknown HostMode '" + mode + "'.");
			}

			StartGame(endStateCallback);
		}

		void onCancelClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}

		/// <summary>
		/// The at-bottom check runs before the label is added, because adding a line changes the
		/// scroll range. The template text is a format with the name as {0} and the message as {1};
		/// an empty name shows the text unformatted.
		/// </summary>
		void onChatReceived(string name, string text)
		{
			bool scroll = chat.ScrollLoc == chat.ScrollRange.BottomRight;

			var newLabel = (Label)DeserializeGui(app.Serializer, chatItemNode, "");
			if (name != "")
			{
				newLabel.Text = string.Format(newLabel.Text, name, text);
			}
			else
			{
				newLabel.Text = text;
			}
			chat.Add(newLabel);

			if (scroll)
			{
				chat.ScrollTo(newLabel);
			}

			app.Assets.Taunter.Play(text);
		}

		void onPlayerJoined(string name)
		{
			showInfoText(string.Format(playerJoinFormat, name));
		}
		void onPlayerLeft(string name)
		{
			showInfoText(string.Format(playerLeaveFormat, name));
		}
		void onHostingStarted(string name)
		{
			showInfoText(string.Format(gameHostingStartedFormat, name));
		}
		

		void onChatInputChanged(object sender, EventArgs e)
		{
			chatSend.Enabled = chatInput.Text != "";
		}

		/// <summary>
		/// Uses lm, so it needs SetupComm to have run.
		/// </summary>
		void onChatSendClicked(object sender, EventArgs e)
		{
			if (chatInput.Text.Length > 0)
			{
				lm.SendChat(chatInput.Text);
				chatInput.Text = "";
			}
		}

		App app;
		LobbyManager lm;

		HostMode mode;
		AbsolutePath mapPath;
		

		// Guis
		Button map;
		Control minimap;
		Box bots;
		InputButton gameName;

		Control playerOptions;
		InputButton playerName;
		DataBox<IntColor> playerColor;

		Button aiplayersButton;
		Button settingsButton;
		Box settingsTab;
		Box aiplayersTab;

		Button botAdd;

		Button start;
		Button cancel;

		Control chatbox;
		Box chat;
		Button chatInput;
		Button chatSend;

		// Templates
		[Serial] string yourIPFormat;
		[Serial] string unknownMapText;
		[Serial] readonly string playerJoinFormat;
		[Serial] readonly string playerLeaveFormat;
		[Serial] readonly string gameHostingStartedFormat;
		TreeData.INode chatItemNode;
		TreeData.INode chatInfoItemNode;
		TreeData.INode botItemNode;
		string defaultMapText;
		string gameNameFormat;
		string mapTextFormat;
		/// <summary>
		/// Used only as a suffix for row tags; it is not a count of the current bots.
		/// </summary>
		int totalBotsAdded = 0;

		/// <summary>
		/// Holds the controls of one bot row. Types, Tanks and Teams are the lists whose selected
		/// indices get saved, while Tank and Team are the droppers whose visibility follows the
		/// mode rules.
		/// </summary>
		class BotGui
		{
			public readonly Box Box;
			public readonly Button Remove;
			public readonly ListBox Types;
			public readonly ListDropper Tank;
			public readonly ListBox Tanks;
			public readonly ColorDropper Team;
			public readonly DataBox<IntColor> Teams;

			public BotGui(
				Box box,
				Button remove,
				ListBox types,
				ListDropper tank,
				ListBox tanks,
				ColorDropper team,
				DataBox<IntColor> teams)
			{
				Box = box;
				Remove = remove;
				Types = types;
				Tank = tank;
				Tanks = tanks;
				Team = team;
				Teams = teams;
			}
		}
		List<BotGui> botGuis = new List<BotGui>();

		/// <summary>
		/// Index into app.Assets.Modes of the mode whose settings panel is loaded, or -1 right
		/// after Pushed.
		/// </summary>
		int gameMode;
		ISettingsGui gameModeGui;

		/// <summary>
		/// Set by Pushed and cleared by Input after the first scroll to the newest chat line.
		/// </summary>
		bool _needScroll = false;
	}
}
