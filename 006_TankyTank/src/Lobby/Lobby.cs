/*
 * Drives the multiplayer lobby screen. The constructor pulls tagged widgets and item templates out
 * of the menu's node tree and wires their events. SetupComm must then be called with a
 * LobbyManager before the screen is pushed, because Pushed, Popped and most handlers use lm.
 * Manager events (joins, leaves, renames, chat, games started or ended, hosting announcements)
 * become labels and buttons built from the item templates. Buttons send chat, refresh, join, host
 * or leave through the manager and the app's controller, and name and colour edits go straight
 * into app.Settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;
using TankyTank.Gui;

namespace TankyTank.Lobby
{
    class Lobby : AutoMenu
    {
        App app;
        NetworkMessenger mes;
        LobbyManager lm;

        InputButton playerName;
        DataBox<Halfling.Graphics.IntColor> playerColor;
        Box players;
        Label lobbyname;
        DataBox<LobbyGameData> games;
        Button refresh;
        Button join;
        Button host;
        Button quickhost;
        Button quickhostSettings;
        Button exit;
        Button options;
        Box chat;
        Button chatInput;
        Button chatSend;

        INode playerItemNode;
        INode gameItemNode;
        INode chatItemNode;
        INode chatInfoItemNode;

        /// <summary>
        /// These format fields are never assigned in this class; the [Serial] attribute marks them
        /// for the serializer. Each is used as a string.Format pattern whose {0} receives a player
        /// or game name.
        /// </summary>
        [Serial]
        readonly string playerJoinFormat;
        [Serial]
        readonly string playerLeaveFormat;
        [Serial]
        readonly string gameStartedFormat;
        [Serial]
        readonly string gameEndedFormat;
        [Serial]
        readonly string gameHostingStartedFormat;


        /// <summary>
        /// Every as cast requires the tag to exist with the matching widget type. Otherwise the
        /// field is null and the event wiring below throws a NullReferenceException.
        /// </summary>
        public Lobby(App app, INode node)
            : base(app.Serializer, node, app.Display, app.GuiRenderer)
        {
            this.app = app;
            VolumeController = app.Settings;

            playerName = GetTaggedGui("playername") as InputButton;
            playerColor = GetTaggedGui("playercolor") as DataBox<Halfling.Graphics.IntColor>;
            players = GetTaggedGui("players") as Box;
            lobbyname = GetTaggedGui("lobbyname") as Label;
            games = GetTaggedGui("games") as DataBox<LobbyGameData>;
            refresh = GetTaggedGui("refresh") as Button;
            join = GetTaggedGui("join") as Button;
            host = GetTaggedGui("host") as Button;
            quickhost = GetTaggedGui("quickhost") as Button;
            quickhostSettings = GetTaggedGui("quickhostsettings") as Button;
            exit = GetTaggedGui("exit") as Button;
            options = GetTaggedGui("options") as Button;
            chat = GetTaggedGui("chat") as Box;
            chatInput = GetTaggedGui("chatinput") as Button;
            chatSend = GetTaggedGui("chatsend") as Button;

            // Item templates are kept as raw nodes so that a fresh widget can be deserialized from
            // them for each player, game or chat line added later.
            playerItemNode = GetTaggedNode("players").FindAtPath("Item");
            gameItemNode = GetTaggedNode("games").FindAtPath("Item");
            chatItemNode = GetTaggedNode("chat").FindAtPath("Item");
            chatInfoItemNode = GetTaggedNode("chat").FindAtPath("InfoItem");

            playerName.TextChanged += onPlayerNameChanged;
            playerColor.SelectedChildrenChanged += onPlayerColorChanged;
            games.SelectedChildrenChanged += onGameSelected;
            refresh.Clicked += onRefreshClicked;
            join.Clicked += onJoinClicked;
            host.Clicked += onHostClicked;
            quickhost.Clicked += onQuickhostClicked;
            quickhostSettings.Clicked += onQuickhostSettingsClicked;
            exit.Clicked += onExitClicked;
            options.Clicked += onOptionsClicked;
            chatInput.TextChanged += onChatInputChanged;
            chatSend.Clicked += onChatSendClicked;
            
            // The colour buttons are built once, here; Pushed only chooses which one is selected.
            loadColors();
        }

        /// <summary>
        /// Must run before the screen is pushed, since Pushed reads lm.PlayerName and Popped
        /// disposes lm. For an Internet lobby, the server client and lobby name are also stored on
        /// app; onExitClicked and onLobbyServerDisconnected clear them again.
        /// </summary>
        public void SetupComm(NetworkMessenger mes, LobbyManager lm)
        {
            this.mes = mes;
            this.lm = lm;

            lobbyname.Text = lm.LobbyName;

            if (lm is InternetLobbyManager)
            {
                app.InternetLobbyServer = (RemoteClient)lm.ChannelManager;
                app.InternetLobbyName = lm.LobbyName;
            }

            // Connect to lobby manager:
            lm.GameStarted += onGameStarted;
            lm.GameEnded += onGameEnded;
            lm.PlayerJoined += onPlayerJoined;
            lm.PlayerLeft += onPlayerLeft;
            lm.PlayerRenamed += onPlayerRenamed;
            lm.ChatReceived += onChatReceived;
            lm.GameHostingStarted += onHostingStartedReceived;

            // If we lose connection to Internet lobby server:
            if (lm is InternetLobbyManager) { (lm.ChannelManager as Client).Disconnected += onLobbyServerDisconnected; }
        }

        /// <summary>
        /// Builds one ColorButton per entry of Constants.AvailableColors from the playercolor Item
        /// template. Its Text is the colour's Name, and its Color is matched against the saved
        /// colour in Pushed.
        /// </summary>
        void loadColors()
        {
            INode colorItemNode = GetTaggedNode("playercolor").FindAtPath("Item");
            foreach (Color color in Constants.AvailableColors)
            {
                var b = DeserializeGui(app.Serializer, colorItemNode, "") as ColorButton;
                b.Color = color;
                b.Text = color.Name;
                playerColor.Add(b);
            }
        }

        /// <summary>
        /// Resets the screen each time it becomes active. The change handlers are called by hand so
        /// the join, host and send buttons match the restored text. Colours are compared with
        /// ToArgb because Color equality also compares names, so a named colour and an ARGB-built
        /// one of the same value would not match.
        /// </summary>
        protected override void Pushed(Controller con)
        {
            base.Pushed(con);
            players.Clear();
            games.Clear();
            chat.Clear();
            chatInput.Text = "";

            playerName.Text = app.Settings.PlayerName;
            onPlayerNameChanged(playerName, System.EventArgs.Empty);
            onChatInputChanged(chatInput, System.EventArgs.Empty);

            foreach (ColorButton gui in playerColor)
            {
                if (gui.Color.ToArgb() == app.Settings.PlayerColor.ToArgb())
                {
                    gui.Selected = true;
                    break;
                }
            }

            // Adds the local player's own entry, plus a join line, to the freshly cleared list.
            onPlayerJoined(lm.PlayerName);
        }

        /// <summary>
        /// The disconnect handler is unhooked before lm is disposed. Since lm is disposed here,
        /// SetupComm needs a new manager before the next push.
        /// </summary>
        protected override void Popped(Controller con)
        {
            base.Popped(con);

            if (lm is InternetLobbyManager) { (lm.ChannelManager as Client).Disconnected -= onLobbyServerDisconnected; }
            
            lm.Dispose();
        }

        /// <summary>
        /// F6 or Escape exits the whole application through the controller rather than returning to
        /// the main menu. Quickchat keys are polled on every input pass, and a non-null result is
        /// sent as ordinary chat.
        /// </summary>
        protected override void Input(Controller con, StateMethodInvoker inputParent)
        {
            base.Input(con, inputParent);

            if (app.Keyboard.KeysWerePressed(Key.F6, Key.Escape))
            {
                app.Controller.Exit();
            }

            string quickchat = app.Assets.Quickchats.GetQuickchat(app.Keyboard);
            if (quickchat != null)
            {
                lm.SendChat(quickchat);
            }
        }

        /// <summary>
        /// Appends a system line built from the InfoItem template. It auto-scrolls only when the
        /// view was already at the bottom, so someone reading older chat stays where they are.
        /// </summary>
        void showInfoText(string text)
        {
            var l = DeserializeGui(app.Serializer, chatInfoItemNode, "") as Label;
            l.Text = text;
            chat.Add(l);
            if (chat.ScrollLoc == chat.ScrollRange.BottomRight)
            {
                chat.ScrollTo(l);
            }
        }

        /// <summary>
        /// Each edit goes both to the live lobby and to the saved settings. An empty name disables
        /// hosting and joining; otherwise join also needs a selected game, the same rule as in
        /// onGameSelected.
        /// </summary>
        void onPlayerNameChanged(object sender, System.EventArgs e)
        {
            lm.PlayerName = playerName.Text;
            app.Settings.PlayerName = playerName.Text;

            if (lm.PlayerName != "")
            {
                join.Enabled = (games.SelectedChildren.Count > 0);
                host.Enabled = true;
            }
            else
            {
                join.Enabled = false;
                host.Enabled = false;
            }
        }

        /// <summary>
        /// Casts the Data of the first selected ColorButton to Color, so at least one selection
        /// must exist when this fires.
        /// </summary>
        void onPlayerColorChanged(object sender, System.EventArgs e)
        {
            app.Settings.PlayerColor = (Color)playerColor.SelectedChildren[0].Data;
        }

        void onPlayerJoined(string name)
        {
            var l = DeserializeGui(app.Serializer, playerItemNode, "") as Label;
            l.Text = name;
            players.Add(l);

            showInfoText(string.Format(playerJoinFormat, l.Text));
        }

        /// <summary>
        /// Removes only the first label whose text matches, so with two players of the same name
        /// one entry stays. The break right after Remove keeps the loop from enumerating the
        /// modified collection.
        /// </summary>
        void onPlayerLeft(string name)
        {
            foreach (Label l in players)
            {
                if (l.Text == name)
                {
                    players.Remove(l);
                    break;
                }
            }

            showInfoText(string.Format(playerLeaveFormat, name));
        }

        /// <summary>
        /// Renames the first matching label only; unlike joins and leaves, no chat line is shown.
        /// </summary>
        void onPlayerRenamed(string oldName, string newName)
        {
            foreach (Label l in players)
            {
                if (l.Text == oldName)
                {
                    l.Text = newName;
                    break;
                }
            }
        }

        /// <summary>
        /// The Item template's own text is a format string that takes the sender as {0} and the
        /// message as {1}. A message with an empty sender name is shown verbatim. Every received
        /// text is also passed to Taunter.Play.
        /// </summary>
        void onChatReceived(string name, string text)
        {
            var l = DeserializeGui(app.Serializer, chatItemNode, "") as Label;
            
            if (name != "")
            {
                l.Text = string.Format(l.Text, name, text);
            }
            else
            {
                l.Text = text;
            }

            chat.Add(l);

            if (chat.ScrollLoc == chat.ScrollRange.BottomRight)
            {
                chat.ScrollTo(l);
            }

            app.Assets.Taunter.Play(text);
        }

        void onHostingStartedReceived(string name)
        {
            showInfoText(string.Format(gameHostingStartedFormat, name));
        }

        /// <summary>
        /// Does the same as onExitClicked except the Disconnect call, since the connection is
        /// already gone.
        /// </summary>
        void onLobbyServerDisconnected(object sender, DisconnectedEventArgs e)
        {
            app.Controller.SetState(app.Assets.MainMenu);
            app.InternetLobbyServer = null;
            app.InternetLobbyName = null;
        }


        void onChatInputChanged(object sender, System.EventArgs e)
        {
            chatSend.Enabled = (chatInput.Text != "");
        }

        /// <summary>
        /// Sends the text and then clears the input; empty input sends nothing.
        /// </summary>
        void onChatSendClicked(object sender, System.EventArgs e)
        {
            if (chatInput.Text.Length > 0)
            {
                lm.SendChat(chatInput.Text);
                chatInput.Text = "";
            }
        }

        /// <summary>
        /// Both lists are emptied before lm.Refresh, so they are rebuilt from the events that
        /// follow. Games that reappear go through onGameStarted, which also matches them by
        /// endpoint. The local player is not re-added here.
        /// </summary>
        void onRefreshClicked(object sender, System.EventArgs e)
        {
            games.Clear();
            players.Clear();
            lm.Refresh();
            System.GC.Collect();
        }

        /// <summary>
        /// Uses the first selected game, and is also reached by double-clicking a game button.
        /// RequestOpenPort first sends the target's address and port over the open-port channel; a
        /// LAN manager has no such channel, so there the call does nothing.
        /// </summary>
        void onJoinClicked(object sender, System.EventArgs e)
        {
            MultiplayerMode mode;
            if (lm is InternetLobbyManager) { mode = MultiplayerMode.Internet; }
            else { mode = MultiplayerMode.LAN; }

            lm.RequestOpenPort(games.SelectedChildren[0].Data.Target);
            
            app.Assets.Connector.ConnectTo(mode, games.SelectedChildren[0].Data);
        }

        /// <summary>
        /// Announces hosting to the other lobby members before the host dialog opens with lm and
        /// the chat box.
        /// </summary>
        void onHostClicked(object sender, System.EventArgs e)
        {
            lm.InformHostingStarted();
            
            app.Assets.HostDialog.Mode = HostMode.Multiplayer;
            app.Assets.HostDialog.SetupComm(lm, chat);
            app.Controller.PushState(app.Assets.HostDialog);
        }

        /// <summary>
        /// The end-state callback and transmit mode follow the lobby type. Internet lobbies use
        /// guaranteed delivery over the server client, and LAN lobbies use untracked delivery over
        /// the broadcaster, the same modes each manager opens its channels with.
        /// </summary>
        void onQuickhostClicked(object sender, System.EventArgs e)
        {
            EndStateCallback callback;
            if (lm is InternetLobbyManager) { callback = app.SetInternetEndState; }
            else { callback = app.SetLANEndState; }
            Starter.HostMultiplayerQuickmatch(
                app,
                callback,
                app.Assets.HostDialog.GetDefaultGameName(),
                app.Settings.Quickhost,
                lm.ChannelManager,
                lm is InternetLobbyManager ? TransmitMode.Garaunteed : TransmitMode.Untracked);
        }

        void onQuickhostSettingsClicked(object sender, System.EventArgs e)
        {
            app.Assets.QuickmatchSettingsDialog.HostMode = HostMode.Multiplayer;
            app.Controller.PushState(app.Assets.QuickmatchSettingsDialog);
        }

        /// <summary>
        /// Only a Client channel manager is disconnected, so the LAN broadcaster keeps running. The
        /// Internet lobby references on app are cleared in both cases.
        /// </summary>
        void onExitClicked(object sender, System.EventArgs e)
        {
            app.Controller.SetState(app.Assets.MainMenu);
            if (lm.ChannelManager is Client) { (lm.ChannelManager as Client).Disconnect(); }
            app.InternetLobbyServer = null;
            app.InternetLobbyName = null;
        }

        void onOptionsClicked(object sender, System.EventArgs e)
        {
            app.Controller.PushState(app.Assets.OptionsDialog);
        }


        /// <summary>
        /// A repeat announcement from an endpoint already listed only updates the shown name. A new
        /// endpoint gets a DataButton: its settings come from the template's Settings node, and the
        /// rest of the node is filled in afterwards. The list is then re-sorted, and only new games
        /// produce a chat line.
        /// </summary>
        void onGameStarted(LobbyGameData lgd)
        {
            if (gameExists(lgd.Target))
            {
                getGame(lgd.Target).Text = lgd.Name;
            }
            else
            {
                DataButton<LobbyGameData> b = new DataButton<LobbyGameData>(
                    app.Display,
                    app.Serializer.TreeDeserialize<Button.ButtonSettings>(gameItemNode, "Settings"),
                    lgd);

                app.Serializer.TreeFill(b, gameItemNode, false);

                b.Text = lgd.Name;
                b.DoubleClicked += onJoinClicked;
                
                games.Add(b);
                games.Sort();

                showInfoText(string.Format(gameStartedFormat, lgd.Name));
            }
        }

        void onGameEnded(IPEndPoint ep)
        {
            removeGames(ep);
        }

        /// <summary>
        /// Matches are collected first and removed afterwards so that games is not changed while
        /// being enumerated. Each removed game gets an info line with its shown name.
        /// </summary>
        void removeGames(IPEndPoint target)
        {
            var remove = new List<DataButton<LobbyGameData>>();
            
            foreach (var b in games)
            {
                if (b.Data.Target.Equals(target))
                {
                    remove.Add(b);
                }
            }

            foreach (var b in remove)
            {
                games.Remove(b);
                showInfoText(string.Format(gameEndedFormat, b.Text));
            }
        }

        /// <summary>
        /// IPEndPoint.Equals compares address and port, not references.
        /// </summary>
        bool gameExists(IPEndPoint target)
        {
            foreach (var g in games)
            {
                if (g.Data.Target.Equals(target)) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when nothing matches; onGameStarted only calls it after gameExists has
        /// returned true.
        /// </summary>
        DataButton<LobbyGameData> getGame(IPEndPoint target)
        {
            foreach (var g in games)
            {
                if (g.Data.Target.Equals(target)) return g;
            }

            return null;
        }

        void onGameSelected(object sender, System.EventArgs e)
        {
            join.Enabled = games.SelectedChildren.Count > 0 && lm.PlayerName.Length > 0;
        }
    }
}
