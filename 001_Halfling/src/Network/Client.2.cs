using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Halfling.Network
{
	/// <summary>
	/// The event data specific to when a client receives a broadcast message.
	/// </summary>
	public class BroadcastMessageReceivedEventArgs : MessageReceivedEventArgs
	{
		/// <summary>
		/// Gets the source of the message.
		/// </summary>
		public IPEndPoint SourceEP { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BroadcastMessageReceivedEventArgs"/> class.
		/// </summary>
		/// <param name="message">The message that was received.</param>
		/// <param name="sourceID">The source of the message.</param>
		/// <param name="sourceEP">The source of the message.</param>
		/// <param name="enqueue">Whether or not the message will be enqueued in the message received queue.</param>
		public BroadcastMessageReceivedEventArgs(byte[] message, int sourceID, IPEndPoint sourceEP, bool enqueue) : base(message, sourceID, enqueue)
		{
			SourceEP = sourceEP;
		}
	}

	/// <summary>
	/// The event data specific to chat messages.
	/// </summary>
	public class ChatEventArgs : PlayerEventArgs
	{
		/// <summary>
		/// Gets the text of the chat message.
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ChatEventArgs"/> class.
		/// </summary>
		/// <param name="name">The name of the player that sent the chat message.</param>
		/// <param name="uniqueID">The unique ID of the player that sent the chat message.</param>
		/// <param name="text">The text of the chat message.</param>
		public ChatEventArgs(string name, int uniqueID, string text) : base(name, uniqueID)
		{
			Text = text;
		}
	}

	/// <summary>
	/// The event data specific to a client.
	/// </summary>
	/// <typeparam name="TClient">The type of client that the event applies to.</typeparam>
	public class ClientEventArgs<TClient> : EventArgs where TClient : Client
	{
		/// <summary>
		/// Gets the client that the event applies to.
		/// </summary>
		public TClient Client { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientEventArgs&lt;TClient&gt;"/> class.
		/// </summary>
		/// <param name="client">The client that the event applies to.</param>
		public ClientEventArgs(TClient client)
		{
			Client = client;
		}
	}

	/// <summary>
	/// The event data specific to when a client disconnects.
	/// </summary>
	/// <typeparam name="TClient">The type of client that disconnected.</typeparam>
	public class ClientDisconnectedEventArgs<TClient> : ClientEventArgs<TClient> where TClient : Client
	{
		/// <summary>
		/// Gets the reason for the disconnection.
		/// </summary>
		public DisconnectionCause Cause { get; private set; }
		/// <summary>
		/// Gets a data that was associated with the disconnection message.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientDisconnectedEventArgs&lt;TClient&gt;"/> class.
		/// </summary>
		/// <param name="client">The client that disconnected.</param>
		/// <param name="cause">The reason for the disconnection.</param>
		/// <param name="data">A optional data associated.</param>
		public ClientDisconnectedEventArgs(TClient client, DisconnectionCause cause, byte[] data) : base(client)
		{
			Cause = cause;
			Data = data;
		}
	}

	/// <summary>
	/// Provides data used for handling connection requesting messages.
	/// </summary>
	public class ConnectionRequestEventArgs : RemoteClientMessageEventArgs
	{
		/// <summary>
		/// Gets or sets whether or not to authorize the connection.
		/// </summary>
		public bool Accept { get; set; }
		/// <summary>
		/// Gets or sets the message to sent once the connection is authorized or denied.
		/// </summary>
		public byte[] ReturnMessage { get; set; }
		/// <summary>
		/// The priority of the connection request message and return message for the game.
		/// </summary>
		public int Priority { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionRequestEventArgs"/> class.
		/// </summary>
		/// <param name="client">The client that sent the request.</param>
		/// <param name="message">The message that was received.</param>
		/// <param name="accept">Whether or not the request was accepted.</param>
		/// <param name="returnMessage">The message that would be or was returned when handling the request.</param>
		/// <param name="priority">The priority assigned to the connection request message and return message for the game.</param>
		public ConnectionRequestEventArgs(RemoteClient client, byte[] message, bool accept, byte[] returnMessage, int priority) : base(client, message)
		{
			// Accept, ReturnMessage and Priority are settable so a handler can change the outcome;
			// the values passed here are only the starting point.
			Accept = accept;
			ReturnMessage = returnMessage;
			Priority = priority;
		}
	}

	/// <summary>
	/// The event data specific to when a client receives a group message.
	/// </summary>
	public class GroupMessageReceivedEventArgs : MessageReceivedEventArgs
	{
		/// <summary>
		/// Gets the source of the message.
		/// </summary>
		public IChannel SourceChannel { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupMessageReceivedEventArgs"/> class.
		/// </summary>
		/// <param name="message">The message that was received.</param>
		/// <param name="sourceID">The source of the message.</param>
		/// <param name="sourceChannel">The channel that the message was received on.</param>
		/// <param name="enqueue">Whether or not the message will be enqueued in the message received queue.</param>
		public GroupMessageReceivedEventArgs(byte[] message, int sourceID, IChannel sourceChannel, bool enqueue) : base(message, sourceID, enqueue)
		{
			SourceChannel = sourceChannel;
		}
	}

	/// <summary>
	/// The base event data for when a client receives a message.
	/// </summary>
	public class MessageReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the message that was received.
		/// </summary>
		public byte[] Data { get; private set; }
		/// <summary>
		/// Gets the source of the message.
		/// </summary>
		public int SourceID { get; private set; }
		/// <summary>
		/// Gets or sets whether or not to enqueue the message.
		/// </summary>
		public bool Enqueue { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageReceivedEventArgs"/> class.
		/// </summary>
		/// <param name="data">The message that was received.</param>
		/// <param name="sourceID">The source of the message.</param>
		/// <param name="enqueue">Whether or not the message will be enqueued in the message received queue.</param>
		public MessageReceivedEventArgs(byte[] data, int sourceID, bool enqueue)
		{
			Data = data;
			SourceID = sourceID;
			// Enqueue is the only settable member. A handler sets it to false to consume the
			// message, and LocalChannel.ProcessMessage reads it back after the event to decide
			// whether to queue the data.
			Enqueue = enqueue;
		}
	}

	/// <summary>
	/// The event data specific to when a client receives a multicast message.
	/// </summary>
	public class MulticastMessageReceivedEventArgs : MessageReceivedEventArgs
	{
		/// <summary>
		/// Gets the source of the message.
		/// </summary>
		public Client SourceClient { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MulticastMessageReceivedEventArgs"/> class.
		/// </summary>
		/// <param name="message">The message that was received.</param>
		/// <param name="sourceClient">The source client of the message.</param>
		/// <param name="enqueue">Whether or not the message will be enqueued in the message received queue.</param>
		public MulticastMessageReceivedEventArgs(byte[] message, Client sourceClient, bool enqueue) : base(message, sourceClient.UniqueID, enqueue)
		{
			// The base call reads sourceClient.UniqueID before this body runs, so a null
			// sourceClient fails with a NullReferenceException rather than an
			// ArgumentNullException. SourceID therefore always starts equal to
			// SourceClient.UniqueID.
			SourceClient = sourceClient;
		}
	}

	/// <summary>
	/// Provides the base data for the lobby player events.
	/// </summary>
	public class PlayerEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the name of the player that joined.
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Gets the unique ID of the player that joined.
		/// </summary>
		public int UniqueID { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PlayerEventArgs"/> class.
		/// </summary>
		/// <param name="name">The name of the player.</param>
		/// <param name="uniqueID">The unique ID of the player.</param>
		public PlayerEventArgs(string name, int uniqueID)
		{
			Name = name;
			UniqueID = uniqueID;
		}
	}

	/// <summary>
	/// Provides data for the lobby player renamed event.
	/// </summary>
	public class PlayerRenamedEventArgs : PlayerEventArgs
	{
		/// <summary>
		/// Gets the new name of the player.
		/// </summary>
		public string NewName { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PlayerRenamedEventArgs"/> class.
		/// </summary>
		/// <param name="name">The old name of the player.</param>
		/// <param name="newName">The new name of the player.</param>
		/// <param name="uniqueID">The unique ID of the player.</param>
		public PlayerRenamedEventArgs(string name, string newName, int uniqueID) : base(name, uniqueID)
		{
			NewName = newName;
		}
	}

	/// <summary>
	/// The event data specific to a remote client.
	/// </summary>
	public class RemoteClientEventArgs : ClientEventArgs<RemoteClient>
	{
		/// <summary>
		/// Gets the client that the event applies to.
		/// </summary>
		public new RemoteClient Client { get; private set; }

		/// <summary>
		/// Inintializes a new instance of the <see cref="RemoteClientEventArgs"/> class.
		/// </summary>
		/// <param name="client">The client that the event applies to.</param>
		public RemoteClientEventArgs(RemoteClient client) : base(client)
		{
			// This property hides the base Client. Both are given the same instance, so code
			// holding a ClientEventArgs<RemoteClient> reference and code holding this type read
			// the same client.
			Client = client;
		}
	}

	/// <summary>
	/// The event data specific to when a remote client receives a message.
	/// </summary>
	public class RemoteClientMessageEventArgs : RemoteClientEventArgs
	{
		/// <summary>
		/// Gets the message that was received.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteClientMessageEventArgs"/> class.
		/// </summary>
		/// <param name="client">The client that received the message.</param>
		/// <param name="data">The message that was received.</param>
		public RemoteClientMessageEventArgs(RemoteClient client, byte[] data) : base(client)
		{
			Data = data;
		}
	}

	/// <summary>
	/// The event data specific to when a remote client disconnects.
	/// </summary>
	public class RemoteClientDisconnectedEventArgs : RemoteClientMessageEventArgs
	{
		/// <summary>
		/// Gets the reason for the disconnection.
		/// </summary>
		public DisconnectionCause Cause { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteClientDisconnectedEventArgs"/> class.
		/// </summary>
		/// <param name="client">The client that disconnected.</param>
		/// <param name="cause">The reason for the disconnection.</param>
		/// <param name="data">A optional data associated.</param>
		public RemoteClientDisconnectedEventArgs(RemoteClient client, DisconnectionCause cause, byte[] data) : base(client, data)
		{
			Cause = cause;
		}
	}

	/// <summary>
	/// Provides the event data for the RemoteClientNotResponding event.
	/// </summary>
	public class RemoteClientNotRespondingEventArgs : RemoteClientEventArgs
	{
		/// <summary>
		/// Gets or sets whether or not to disconnect the remote client instantly.
		/// </summary>
		public bool ForceDisconnect { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteClientNotRespondingEventArgs"/> class.
		/// </summary>
		/// <param name="client">The client that is not responding.</param>
		/// <param name="forceDisconnect">Whether or not to disconnect the remote client instantly.</param>
		public RemoteClientNotRespondingEventArgs(RemoteClient client, bool forceDisconnect) : base(client)
		{
			ForceDisconnect = forceDisconnect;
		}
	}

	/// <summary>
	/// The event data specific to an unconnected client.
	/// </summary>
	public class UnconnectedClientEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the source of the message.
		/// </summary>
		public IPEndPoint ClientEP { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="UnconnectedClientEventArgs"/> class.
		/// </summary>
		/// <param name="clientEP">The source of the message.</param>
		public UnconnectedClientEventArgs(IPEndPoint clientEP)
		{
			ClientEP = clientEP;
		}
	}

	/// <summary>
	/// The event data specific to when a remote unnconnected client sends a message.
	/// </summary>
	public class UnconnectedClientMessageEventArgs : UnconnectedClientEventArgs
	{
		/// <summary>
		/// Gets the message that was received.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="UnconnectedClientMessageEventArgs"/> class.
		/// </summary>
		/// <param name="clientEP">The source of the message.</param>
		/// <param name="data">The message that was received.</param>
		public UnconnectedClientMessageEventArgs(IPEndPoint clientEP, byte[] data) : base(clientEP)
		{
			Data = data;
		}
	}

	/// <summary>
	/// The event data specific to when a client disconnects.
	/// </summary>
	public class DisconnectedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the reason for the disconnection.
		/// </summary>
		public DisconnectionCause Cause { get; private set; }
		/// <summary>
		/// Gets a data that was associated with the disconnection message.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DisconnectedEventArgs"/> class.
		/// </summary>
		/// <param name="cause">The reason for the disconnection.</param>
		/// <param name="data">A optional data associated.</param>
		public DisconnectedEventArgs(DisconnectionCause cause, byte[] data)
		{
			Cause = cause;
			Data = data;
		}
	}

	/// <summary>
	/// Represents the messaging functionality for the players on the network that are not in a game.
	/// </summary>
	public class Lobby : IDisposable
	{
		/// <summary>
		/// Other players are tracked by unique ID in _players, and the local player's name is held
		/// in p_name. Each message kind travels on its own channel, and the send and receive
		/// methods must agree on each binary layout.
		/// </summary>
		protected int _id;
		protected Channel _chat;
		protected Channel _playerJoin;
		protected Channel _playerLeave;
		protected Channel _playerRename;
		protected Channel _refresh;
		/// <summary>
		/// True only when the IChannelManager constructor opened the channels itself. Otherwise
		/// Close leaves the channels open for their owner.
		/// </summary>
		protected bool _closeChannels;
		protected Dictionary<int, string> _players = new Dictionary<int, string>();

		protected string p_name;

		/// <summary>
		/// Occurs when this instance receives a chat message from someone.
		/// </summary>
		public event EventHandler<ChatEventArgs> ChatReceived;
		/// <summary>
		/// Occurs when this instance receives a message from a person joining the lobby.
		/// </summary>
		public event EventHandler<PlayerEventArgs> PlayerJoined;
		/// <summary>
		/// Occurs when this instance receives a message from a person leaving the lobby.
		/// </summary>
		public event EventHandler<PlayerEventArgs> PlayerLeft;
		/// <summary>
		/// Occurs when this instance receives a message from a person changing their name.
		/// </summary>
		public event EventHandler<PlayerRenamedEventArgs> PlayerRenamed;
		/// <summary>
		/// Occurs when this instance receives a message from a person requesting a refresh.
		/// </summary>
		public event EventHandler<EventArgs> RefreshRequested;

		/// <summary>
		/// Gets an <see cref="IEnumerable&lt;T&gt;"/> where T is <see cref="System.String"/> that contains the names of the players in the lobby.
		/// </summary>
		public IEnumerable<string> Players
		{
			get
			{
				// The local name comes first when Echo is set, and other names follow in default
				// string order. _players is read only when enumeration reaches this loop, so the
				// sequence reflects the dictionary at that moment, not when Players was read.
				if (Echo)
					yield return Name;

				foreach (var player in _players.Values.OrderBy(p => p))
					yield return player;
			}
		}
		/// <summary>
		/// Gets or sets the local player's name, and renames and also sends a name change message.
		/// </summary>
		public string Name
		{
			get
			{
				return p_name;
			}
			set
			{
				// Null is rejected before anything is sent. The constructor passes its name
				// through here, so a null name there fails with the parameter name "value".
				if (value == null)
					throw new ArgumentNullException("value");

				// The old name is captured, and the rename is sent, before p_name changes.
				// SendPlayerRename writes the current Name as the old-name field, so reordering
				// these lines would send the new name twice.
				var old = p_name;

				SendPlayerRename(value);
				p_name = value;
				if (Echo)
					InvokePlayerRenamed(old, value, _id);
			}
		}
		/// <summary>
		/// Gets or sets whether or not to receive and dump own messages.
		/// </summary>
		public bool Echo { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Lobby"/> class.
		/// </summary>
		/// <param name="chat">The channel to use for chat messages.</param>
		/// <param name="playerJoin">The channel to use for player join messages.</param>
		/// <param name="playerLeave">The channel to use for player leave messages.</param>
		/// <param name="playerRename">The channel to use for player rename messages.</param>
		/// <param name="refresh">The channel to use for refresh messages.</param>
		/// <param name="name">The local player's name.</param>
		/// <param name="id">The local player's unique ID.</param>
		public Lobby(Channel chat, Channel playerJoin, Channel playerLeave, Channel playerRename, Channel refresh, string name, int id)
		{
			if (chat == null)
				throw new ArgumentNullException("chat");
			if (playerJoin == null)
				throw new ArgumentNullException("playerJoin");
			if (playerLeave == null)
				throw new ArgumentNullException("playerLeave");
			if (playerRename == null)
				throw new ArgumentNullException("playerRename");
			if (refresh == null)
				throw new ArgumentNullException("refresh");

			// Echo starts true. During the Name assignment below the channel fields are still
			// null, so no rename message is sent.
			Echo = true;
			Name = name;
			_id = id;
			_chat = chat;
			_playerJoin = playerJoin;
			_playerLeave = playerLeave;
			_playerRename = playerRename;
			_refresh = refresh;

			// Handlers are attached before the join and refresh messages go out, so replies from
			// other lobbies are processed. Close detaches the same five.
			chat.MessageReceived += OnChatMessageReceived;
			playerJoin.MessageReceived += OnPlayerJoinMessageReceived;
			playerLeave.MessageReceived += OnPlayerLeaveMessageReceived;
			playerRename.MessageReceived += OnPlayerRenameMessageReceived;
			refresh.MessageReceived += OnRefreshMessageReceived;

			// Sends a player join message and invokes player join, echo is handeled by the two
			SendPlayerJoin();

			// Refresh will invoke player join for this instance if Echo is true, it needs to be false for the Refresh call
			var echo = Echo;
			// Refresh would raise PlayerJoined for the local player a second time after
			// SendPlayerJoin already did. Echo is therefore off for that one call and restored
			// afterwards.
			Echo = false;

			// Sends a refresh request to request the name/id of currently connected players
			Refresh();

			// Restores it back to its original value
			Echo = echo;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Lobby"/> class.
		/// </summary>
		/// <param name="cm">The channel manager to open channels on.</param>
		/// <param name="mode">The transmit mode for all created channels.</param>
		/// <param name="priority">The priority for all created channels.</param>
		/// <param name="name">The local player's name.</param>
		/// <param name="id">The local player's unique ID.</param>
		public Lobby(IChannelManager<Channel> cm, TransmitMode mode, int priority, string name, int id)
			: this(cm.Open(mode, priority), cm.Open(mode, priority), cm.Open(mode, priority), cm.Open(mode, priority), cm.Open(mode, priority), name, id)
		{
			// The five Open calls run left to right, so chat, join, leave, rename and refresh
			// receive channels in that order. Only these owned channels are closed by Close.
			_closeChannels = true;
		}

		void IDisposable.Dispose()
		{
			Close();
		}

		/// <summary>
		/// Closes the Lobby instance and closes all channels opened.
		/// </summary>
		public void Close()
		{
			// The leave message must go out before the owned channels are closed below, because
			// LocalChannel.SendMessage throws on a closed channel.
			SendPlayerLeave();
			_chat.MessageReceived -= OnChatMessageReceived;
			_playerJoin.MessageReceived -= OnPlayerJoinMessageReceived;
			_playerLeave.MessageReceived -= OnPlayerLeaveMessageReceived;
			_playerRename.MessageReceived -= OnPlayerRenameMessageReceived;
			_refresh.MessageReceived -= OnRefreshMessageReceived;
			// Channels supplied by the caller are only unsubscribed here, never closed.
			if (_closeChannels)
			{
				_chat.Close();
				_playerJoin.Close();
				_playerLeave.Close();
				_playerRename.Close();
				_refresh.Close();
			}
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Sends a refresh request that causes all other instances of this lobby to send player join messages.
		/// </summary>
		public void Refresh()
		{
			// Clear players, we will readd in response to the player join messages from other lobbies
			_players = new Dictionary<int, string>();

			// The request has no payload; receivers act only on its SourceID. Replacing _players
			// raises no PlayerLeft for the dropped players, and each reply then raises
			// PlayerJoined again as if the player were new.
			_refresh.SendMessage(new byte[0]);
			if (Echo)
				InvokePlayerJoined(Name, _id);
		}
		/// <summary>
		/// Sends a chat message.
		/// </summary>
		/// <param name="text">The message of the chat message.</param>
		public void SendChat(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			// When _chat is null nothing is sent, but the local echo below still runs.
			if (_chat != null)
			{
				// Layout: an Int32 id, then name and text as length-prefixed strings (BinaryWriter
				// writes a 7-bit encoded length followed by UTF-8). For id 5, name "Al" and text
				// "hi" that is 4 + 3 + 3 = 10 bytes. OnChatMessageReceived reads in the same
				// order.
				var buffer = new MemoryStream();
				var writer = new BinaryWriter(buffer);

				writer.Write(_id);
				writer.Write(Name);
				writer.Write(text);

				// GetBuffer returns the stream's whole backing array, which is normally longer
				// than the data written. Only the first Length bytes are sent.
				_chat.SendMessage(buffer.GetBuffer(), 0, (int)buffer.Length);
			}

			if (Echo)
				InvokeChatReceived(Name, _id, text);
		}

		/// <summary>
		/// Sends the player join message containing the this lobby's  name and id.
		/// </summary>
		protected void SendPlayerJoin()
		{
			if (_playerJoin != null)
			{
				var buffer = new MemoryStream();
				var writer = new BinaryWriter(buffer);

				// Uses the chat layout without the text: an Int32 id, then the length-prefixed
				// name. The echo sits inside the null check, so no local PlayerJoined is raised
				// while the channel field is null.
				writer.Write(_id);
				writer.Write(Name);

				_playerJoin.SendMessage(buffer.GetBuffer(), 0, (int)buffer.Length);

				if (Echo)
					InvokePlayerJoined(Name, _id);
			}
		}
		/// <summary>
		/// Sends a player leave message containing this lobby's name and id.
		/// </summary>
		protected void SendPlayerLeave()
		{
			if (_playerLeave != null)
			{
				var buffer = new MemoryStream();
				var writer = new BinaryWriter(buffer);

				// Uses the join layout. Receivers ignore the name and report the one they have
				// stored for the id.
				writer.Write(_id);
				writer.Write(Name);

				_playerLeave.SendMessage(buffer.GetBuffer(), 0, (int)buffer.Length);

				if (Echo)
					InvokePlayerLeft(Name, _id);
			}
		}
		/// <summary>
		/// Sends a player rename message containing the this lobby's old name, new name, and id.
		/// </summary>
		/// <param name="newName">The player's new name.</param>
		protected void SendPlayerRename(string newName)
		{
			if (_playerRename != null)
			{
				var buffer = new MemoryStream();
				var writer = new BinaryWriter(buffer);

				// Layout: Int32 id, old name, new name. Name still holds the old value here
				// because the setter assigns p_name only after this returns. The setter, not this
				// method, raises the local echo.
				writer.Write(_id);
				writer.Write(Name);
				writer.Write(newName);

				_playerRename.SendMessage(buffer.GetBuffer(), 0, (int)buffer.Length);
			}
		}

		/// <summary>
		/// Processes chat messages.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		protected void OnChatMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			// Clearing Enqueue consumes the message so it is not also left in the channel's queue.
			// A payload shorter than the layout written by SendChat makes the reads throw
			// EndOfStreamException.
			e.Enqueue = false;

			var reader = new BinaryReader(new MemoryStream(e.Data));

			var id = reader.ReadInt32();
			var name = reader.ReadString();
			var text = reader.ReadString();

			InvokeChatReceived(name, id, text);
		}
		/// <summary>
		/// Updated lobby with new player join.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		protected void OnPlayerJoinMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			e.Enqueue = false;

			var reader = new BinaryReader(new MemoryStream(e.Data));

			var id = reader.ReadInt32();
			var name = reader.ReadString();

			// A join for a known id with the same name raises nothing, so refresh replies for
			// players already listed are silent. A join with a different name is reported as a
			// rename, not a join.
			if (_players.ContainsKey(id))
			{
				if (_players[id] != name)
				{
					// We received a player join with a pre-existing id
					// This means that the player's name is different
					var oldName = _players[id];
					_players[id] = name;
					InvokePlayerRenamed(oldName, name, id);
				}
			}
			else
			{
				_players.Add(id, name);
				InvokePlayerJoined(name, id);
			}
		}
		/// <summary>
		/// Updates lobby with player left.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		protected void OnPlayerLeaveMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			e.Enqueue = false;

			var reader = new BinaryReader(new MemoryStream(e.Data));

			var id = reader.ReadInt32();
			// The name is read only to move past that field, and the stored name is reported. A
			// leave for an unknown id is ignored.
			var name = reader.ReadString();

			if (_players.ContainsKey(id))
			{
				var oldName = _players[id];
				_players.Remove(id);
				InvokePlayerLeft(oldName, id);
			}
		}
		/// <summary>
		/// Updates lobby with player rename.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		protected void OnPlayerRenameMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			e.Enqueue = false;

			var reader = new BinaryReader(new MemoryStream(e.Data));

			var id = reader.ReadInt32();
			// oldName is read only to move past that field, and the stored name is reported as the
			// old one. A rename for an unknown id adds the player and raises PlayerJoined instead.
			var oldName = reader.ReadString();
			var newName = reader.ReadString();

			if (_players.ContainsKey(id))
			{
				var name = _players[id];
				_players.Remove(id);
				_players.Add(id, newName);
				InvokePlayerRenamed(name, newName, id);
			}
			else
			{
				_players.Add(id, newName);
				InvokePlayerJoined(newName, id);
			}
		}

		/// <summary>
		/// Answers another lobby's refresh request with a player join message.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event data.</param>
		protected void OnRefreshMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			e.Enqueue = false;

			// Send a player join message from the person who wants a refresh
			if (e.SourceID != _id)
			{
				// Don't get our own player join from the player join call, we don't want to remove the player we have yet
				var echo = Echo;
				// Echo is off so that answering does not raise PlayerJoined for the local player
				// again.
				Echo = false;
				SendPlayerJoin();
				Echo = echo;

				// Invoke refresh received
				InvokeRefreshRequested();
			}
		}

		/// <summary>
		/// Called when a chat message is received.
		/// </summary>
		/// <param name="name">The name of the chat message sender.</param>
		/// <param name="id">The unique ID of the chat message sender.</param>
		/// <param name="text">The text of the chat message.</param>
		protected void InvokeChatReceived(string name, int id, string text)
		{
			// Each Invoke method raises its event only when a handler is attached. Handlers run
			// synchronously inside the send or receive call that triggered them.
			if (ChatReceived != null)
				ChatReceived(this, new ChatEventArgs(name, id, text));
		}
		/// <summary>
		/// Called when a player has joined.
		/// </summary>
		/// <param name="name">The name of the player.</param>
		/// <param name="id">The unique ID of the player.</param>
		protected void InvokePlayerJoined(string name, int id)
		{
			if (PlayerJoined != null)
				PlayerJoined(this, new PlayerEventArgs(name, id));
		}
		/// <summary>
		/// Called when a player has left.
		/// </summary>
		/// <param name="name">The name of the player.</param>
		/// <param name="id">The unique ID of the player.</param>
		protected void InvokePlayerLeft(string name, int id)
		{
			if (PlayerLeft != null)
				PlayerLeft(this, new PlayerEventArgs(name, id));
		}
		/// <summary>
		/// Called when a player has renamed.
		/// </summary>
		/// <param name="name">The old name of the player.</param>
		/// <param name="newName">The new name of the player.</param>
		/// <param name="id">The unique ID of the player.</param>
		protected void InvokePlayerRenamed(string name, string newName, int id)
		{
			if (PlayerRenamed != null)
				PlayerRenamed(this, new PlayerRenamedEventArgs(name, newName, id));
		}
		/// <summary>
		/// Called when a refresh was requested.
		/// </summary>
		protected void InvokeRefreshRequested()
		{
			if (RefreshRequested != null)
				RefreshRequested(this, EventArgs.Empty);
		}
	}
}
