/*
 * Gathers the Halfling lobby and a set of extra channels behind one set of events for the lobby
 * screen. The base constructor takes nine channels in a fixed order. It hands chat, join, leave,
 * rename and refresh to a Halfling.Network.Lobby, and itself listens on the game-start, game-end
 * and hosting-started channels, raising GameStarted, GameEnded and GameHostingStarted. The LAN
 * subclass opens untracked broadcaster channels and takes a game's endpoint from the sender's ID.
 * The Internet subclass opens guaranteed channels on a server client and reads the address and
 * port from the message body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Halfling;
using Halfling.Input;
using Halfling.Network;
using Halfling.Application;

namespace TankyTank.Lobby
{
    /// <summary>
    /// One listed game: a display name, plus the endpoint that serves both as its identity in the
    /// lobby list and as the connect target. Ordering compares Name only, so games with equal names
    /// compare equal. Passing anything other than a LobbyGameData to CompareTo fails the unboxing
    /// cast.
    /// </summary>
    struct LobbyGameData : IComparable
    {
        public string Name;
        public IPEndPoint Target;

        public LobbyGameData(string name, IPEndPoint target)
        {
            Name = name;
            Target = target;
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(object obj)
        {
            return Name.CompareTo(((LobbyGameData)obj).Name);
        }
    }

    /// <summary>
    /// Same shape and name-only ordering as LobbyGameData, used for a lobby server entry.
    /// </summary>
    struct LobbyServerData : IComparable
    {
        public string Name;
        public IPEndPoint Target;

        public LobbyServerData(string name, IPEndPoint target)
        {
            Name = name;
            Target = target;
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(object obj)
        {
            return Name.CompareTo(((LobbyServerData)obj).Name);
        }
    }

    abstract class LobbyManager : IDisposable
    {
        App app;
        NetworkMessenger mes;
        Halfling.Network.Lobby lobby;

        Channel chatChannel;
        Channel playerJoinChannel;
        Channel playerLeaveChannel;
        Channel playerRenameChannel;
        Channel refreshChannel;
        Channel gameStartChannel;
        Channel gameEndChannel;
        Channel openPortChannel;
        Channel hostingStartedChannel;
        

        public abstract IChannelManager<Channel> ChannelManager { get; }
        public abstract string LobbyName { get; }


        public LobbyManager(App app, NetworkMessenger mes, Channel chat, Channel playerJoin, Channel playerLeave, Channel playerRename, Channel refresh, Channel gameStart, Channel gameEnd, Channel openPort, Channel hostingStarted)
        {
            this.app = app;
            this.mes = mes;
            
            chatChannel = chat;
            playerJoinChannel = playerJoin;
            playerLeaveChannel = playerLeave;
            playerRenameChannel = playerRename;
            refreshChannel = refresh;
            gameStartChannel = gameStart;
            gameEndChannel = gameEnd;
            openPortChannel = openPort;
            hostingStartedChannel = hostingStarted;

            // The lobby starts with the saved player name and the messenger's UniqueID. It owns
            // the first five channels; the rest are handled by this class.
            lobby = new Halfling.Network.Lobby(chatChannel, playerJoinChannel, playerLeaveChannel, playerRenameChannel, refreshChannel, app.Settings.PlayerName, mes.UniqueID);
            lobby.Echo = true;

            gameStartChannel.MessageReceived += new EventHandler<MessageReceivedEventArgs>(onGameStarted);
            gameEndChannel.MessageReceived += new EventHandler<MessageReceivedEventArgs>(onGameEnded);
            hostingStartedChannel.MessageReceived += new EventHandler<MessageReceivedEventArgs>(onHostingStarted);

            lobby.PlayerJoined += new EventHandler<PlayerEventArgs>(onPlayerJoined);
            lobby.PlayerLeft += new EventHandler<PlayerEventArgs>(onPlayerLeft);
            lobby.PlayerRenamed += new EventHandler<PlayerRenamedEventArgs>(onPlayerRenamed);
            lobby.ChatReceived += new EventHandler<ChatEventArgs>(onChatReceived);
        }

        /// <summary>
        /// Closes the lobby first and then each channel. openPortChannel is checked for null
        /// because the LAN manager passes null for it.
        /// </summary>
        public virtual void Dispose()
        {
            gameStartChannel.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(onGameStarted);
            gameEndChannel.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(onGameEnded);

            lobby.Close();
            chatChannel.Close();
            playerJoinChannel.Close();
            playerLeaveChannel.Close();
            playerRenameChannel.Close();
            refreshChannel.Close();
            gameStartChannel.Close();
            gameEndChannel.Close();
            if(openPortChannel != null) openPortChannel.Close();
            hostingStartedChannel.Close();
        }

        public void SendChat(string text)
        {
            lobby.SendChat(text);
        }

        public void Refresh()
        {
            lobby.Refresh();
        }

        /// <summary>
        /// The payload is the current player name, written by BinaryWriter.Write(string) as a
        /// length-prefixed string, which onHostingStarted reads back with ReadString. Nothing is
        /// sent when no hosting channel was given.
        /// </summary>
        public void InformHostingStarted()
        {
            if (hostingStartedChannel != null)
            {
                MemoryStream stream = new MemoryStream();

                BinaryWriter w = new BinaryWriter(stream);
                w.Write(PlayerName);

                byte[] msg = stream.ToArray();
                hostingStartedChannel.SendMessage(msg);
            }
        }

        /// <summary>
        /// Writes the address as text and then the port through app.Serializer, the same order the
        /// Internet manager reads game endpoints in. With no open-port channel, as on LAN, it does
        /// nothing.
        /// </summary>
        public void RequestOpenPort(IPEndPoint ep)
        {
            if (openPortChannel != null)
            {
                MemoryStream stream = new MemoryStream();

                BinaryWriter w = new BinaryWriter(stream);
                app.Serializer.BinarySerialize(w, ep.Address.ToString());
                app.Serializer.BinarySerialize(w, ep.Port);

                byte[] msg = stream.ToArray();
                openPortChannel.SendMessage(msg);
            }
        }

        public IEnumerable<string> GetPlayers()
        {
            return lobby.Players;
        }

        /// <summary>
        /// The name is stored on the Halfling lobby, not in this class; Lobby.onPlayerNameChanged
        /// writes it on every edit.
        /// </summary>
        public string PlayerName
        {
            get { return lobby.Name; }
            set { lobby.Name = value; }
        }


        #region Events

        public event GameStartedEvent GameStarted;
        public event GameEndedEvent GameEnded;
        public event PlayerEvent PlayerJoined;
        public event PlayerEvent PlayerLeft;
        public event PlayerRenamedEvent PlayerRenamed;
        public event ChatReceivedEvent ChatReceived;
        public event PlayerEvent GameHostingStarted;

        /// <summary>
        /// Decoding is done by the subclass and Enqueue is cleared whether or not anyone has
        /// subscribed. The event is raised only when there is a handler.
        /// </summary>
        void onGameStarted(object sender, MessageReceivedEventArgs e)
        {
            LobbyGameData lgd = makeLobbyGameData(e);
            e.Enqueue = false;

            if (GameStarted != null)
            {
                GameStarted(lgd);
            }
        }

        void onGameEnded(object sender, MessageReceivedEventArgs e)
        {
            IPEndPoint ep = getGameEndedEP(e);
            e.Enqueue = false;

            if (GameEnded != null)
            { 
                GameEnded(ep);
            }
        }

        /// <summary>
        /// Reads back the length-prefixed name written by InformHostingStarted.
        /// </summary>
        void onHostingStarted(object sender, MessageReceivedEventArgs e)
        {
            e.Enqueue = false;
            
            MemoryStream stream = new MemoryStream(e.Data);
            BinaryReader reader = new BinaryReader(stream);
            string name = reader.ReadString();
            
            if (GameHostingStarted != null)
            {
                GameHostingStarted(name);
            }
        }

        /// <summary>
        /// This and the next three handlers only forward Halfling lobby events, dropping the sender
        /// and unpacking the arguments into plain strings.
        /// </summary>
        void onPlayerJoined(object sender, PlayerEventArgs e)
        {
            if (PlayerJoined != null)
            {
                PlayerJoined(e.Name);
            }
        }

        void onPlayerLeft(object sender, PlayerEventArgs e)
        {
            if (PlayerLeft != null)
            {
                PlayerLeft(e.Name);
            }
        }

        void onPlayerRenamed(object sender, PlayerRenamedEventArgs e)
        {
            if (PlayerRenamed != null)
            {
                PlayerRenamed(e.Name, e.NewName);
            }
        }

        void onChatReceived(object sender, ChatEventArgs e)
        {
            if (ChatReceived != null)
            {
                ChatReceived(e.Name, e.Text);
            }
        }

        /// <summary>
        /// On LAN, a game-start message carries only the name and the endpoint comes from the
        /// sender. On the Internet, the message carries name, address and port.
        /// </summary>
        protected abstract LobbyGameData makeLobbyGameData(MessageReceivedEventArgs e);
        protected abstract IPEndPoint getGameEndedEP(MessageReceivedEventArgs e);

        #endregion
    }

    class LanLobbyManager : LobbyManager
    {
        /// <summary>
        /// These are separate copies because the base class's app and mes fields are private.
        /// </summary>
        App app;
        NetworkMessenger mes;

        public override IChannelManager<Channel> ChannelManager
        {
            get { return mes.Broadcaster; }
        }

        public override string LobbyName
        {
            get { return app.Strings.Misc.LanLobbyName; }
        }

        /// <summary>
        /// Channel IDs 0 to 8 follow the order of the base constructor's parameters. ID 7, the
        /// open-port channel, is never opened and null is passed instead, so RequestOpenPort does
        /// nothing on LAN.
        /// </summary>
        public LanLobbyManager(App app, NetworkMessenger mes)
            : base(app, mes,
                mes.Broadcaster.OpenChannel(0, TransmitMode.Untracked),
                mes.Broadcaster.OpenChannel(1, TransmitMode.Untracked),
                mes.Broadcaster.OpenChannel(2, TransmitMode.Untracked),
                mes.Broadcaster.OpenChannel(3, TransmitMode.Untracked),
                mes.Broadcaster.OpenChannel(4, TransmitMode.Untracked),
                mes.Broadcaster.OpenChannel(5, TransmitMode.Untracked),
                mes.Broadcaster.OpenChannel(6, TransmitMode.Untracked),
                null,
                mes.Broadcaster.OpenChannel(8, TransmitMode.Untracked))
        {
            this.app = app;
            this.mes = mes;
        }

        /// <summary>
        /// The body is just the serialized game name. The endpoint comes from the messenger's
        /// mapping of the sender ID, so a game is identified by whoever announced it.
        /// </summary>
        protected override LobbyGameData makeLobbyGameData(MessageReceivedEventArgs e)
        {
            string name = app.Serializer.BinaryDeserialize<string>(e.Data);
            IPEndPoint target = mes.LookupEndPoint(e.SourceID);
            return new LobbyGameData(name, target);
        }

        /// <summary>
        /// No payload is read; the sender's endpoint alone decides which games removeGames drops.
        /// </summary>
        protected override IPEndPoint getGameEndedEP(MessageReceivedEventArgs e)
        {
            return mes.LookupEndPoint(e.SourceID);
        }
    }

    class InternetLobbyManager : LobbyManager
    {
        App app;
        NetworkMessenger mes;
        RemoteClient client;
        string lobbyName;

        public override IChannelManager<Channel> ChannelManager
        {
            get { return client; }
        }

        /// <summary>
        /// Opens all nine channels, IDs 0 to 8, on the server client with guaranteed delivery,
        /// including the open-port channel.
        /// </summary>
        public InternetLobbyManager(App app, NetworkMessenger mes, RemoteClient client, string lobbyName)
            : base(app, mes,
                client.OpenChannel(0, TransmitMode.Garaunteed),
                client.OpenChannel(1, TransmitMode.Garaunteed),
                client.OpenChannel(2, TransmitMode.Garaunteed),
                client.OpenChannel(3, TransmitMode.Garaunteed),
                client.OpenChannel(4, TransmitMode.Garaunteed),
                client.OpenChannel(5, TransmitMode.Garaunteed),
                client.OpenChannel(6, TransmitMode.Garaunteed),
                client.OpenChannel(7, TransmitMode.Garaunteed),
                client.OpenChannel(8, TransmitMode.Garaunteed))
        {
            this.app = app;
            this.mes = mes;
            this.client = client;
            this.lobbyName = lobbyName;
        }

        /// <summary>
        /// The base teardown runs only while the client is connected. After a lost connection, the
        /// lobby and channels are not closed here.
        /// </summary>
        public override void Dispose()
        {
            if(client.IsConnected) base.Dispose();
        }

        public override string LobbyName
        {
            get { return lobbyName; }
        }

        protected override LobbyGameData makeLobbyGameData(MessageReceivedEventArgs e)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(e.Data));

            string name = app.Serializer.BinaryDeserialize<string>(reader);
            IPAddress ip = IPAddress.Parse(app.Serializer.BinaryDeserialize<string>(reader));
            int port = app.Serializer.BinaryDeserialize<int>(reader);
            IPEndPoint target = new IPEndPoint(ip, port);

            return new LobbyGameData(name, target);
        }

        /// <summary>
        /// Same layout as a game-start message but without the leading name: the address string
        /// followed by the port.
        /// </summary>
        protected override IPEndPoint getGameEndedEP(MessageReceivedEventArgs e)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(e.Data));
            IPAddress ip = IPAddress.Parse(app.Serializer.BinaryDeserialize<string>(reader));
            int port = app.Serializer.BinaryDeserialize<int>(reader);
            return new IPEndPoint(ip, port);
        }
    }
}
