/*
 * Runs the client side of joining a networked game as a chain of event handlers. It first sends a
 * connection request carrying the gameplay version hash and a serialized join request. Once the
 * host accepts, it reads two gzip-compressed messages on one ordered channel, the map first and
 * then the game state. Each step attaches a one-shot handler for the next message and sends an
 * empty message back. The caller sees progress only through the public events, and the last step
 * builds a ClientGame and makes its Runner the controller's current state.
 */
using System;
using System.IO;
using System.IO.Compression;
using Halfling;
using Halfling.Network;
using TankyTank.Game.Maps;
using TankyTank.Modes;

namespace TankyTank.Game {
	class Joiner {
		readonly App _app;
		readonly EndStateCallback _endStateCallback;

		/// <summary>
		/// Set by StartJoin and cleared only by Cancel; while it is set, a second StartJoin throws
		/// instead of attaching the messenger handlers twice.
		/// </summary>
		bool _joining = false;

		public Joiner(App app, EndStateCallback endStateCallback) {
			_app = app;
			_endStateCallback = endStateCallback;
		}

		public event EventHandler<EventArgs> JoinAccepted;
		public event EventHandler<EventArgs> MapReceived;
		public event EventHandler<EventArgs> GameStarted;
		public event EventHandler<JoinDeniedEventArgs> JoinDenied;
		public event EventHandler<JoinExceptionedEventArgs> JoinExceptioned;
		public event EventHandler<EventArgs> JoinTimedOut;
		public event EventHandler<DisconnectedEventArgs> Disconnected;

		/// <summary>
		/// Attaches the accept, deny and time-out handlers before connecting, so no reply can come
		/// back before its handler exists. Any exception during setup or the connect call is
		/// reported through JoinExceptioned instead of being thrown.
		/// </summary>
		public void StartJoin(System.Net.IPEndPoint target) {
			if (_joining) {
				throw new InvalidOperationException("Already attempting to join a game.");
			}

			try {
				_joining = true;

				var messenger = _app.GetNetworkMessenger();
				messenger.ConnectionAccepted += OnAccepted;
				messenger.ConnectionDenied += OnDenied;
				messenger.ConnectionRequestTimedOut += OnTimedOut;
				messenger.ConnectTo(target, GetConnectionMessage(), Int32.MaxValue);
			} catch (Exception ex) {
				InvokeJoinExceptioned(ex);
			}
		}

		/// <summary>
		/// Same sequence as the endpoint overload, for a target given as a string.
		/// </summary>
		public void StartJoin(string target) {
			if (_joining) {
				throw new InvalidOperationException("Already attempting to join a game.");
			}

			try {
				_joining = true;

				var messenger = _app.GetNetworkMessenger();
				messenger.ConnectionAccepted += OnAccepted;
				messenger.ConnectionDenied += OnDenied;
				messenger.ConnectionRequestTimedOut += OnTimedOut;
				messenger.ConnectTo(target, GetConnectionMessage(), Int32.MaxValue);
			} catch (Exception ex) {
				InvokeJoinExceptioned(ex);
			}
		}

		/// <summary>
		/// Does nothing when no join is in progress. Otherwise it detaches the connection handlers
		/// and drops every client connection held by the shared messenger.
		/// </summary>
		public void Cancel() {
			if (_joining) {
				UnsubscribeEvents();
				_app.GetNetworkMessenger().DisconnectAllClients();
				_joining = false;
			}
		}

		void UnsubscribeEvents() {
			var messenger = _app.GetNetworkMessenger();
			messenger.ConnectionAccepted -= OnAccepted;
			messenger.ConnectionDenied -= OnDenied;
			messenger.ConnectionRequestTimedOut -= OnTimedOut;
		}

		/// <summary>
		/// Builds the connection payload: the gameplay version hash comes first in the bytes, then
		/// the join request with the rules hash and the player's name, color and preferred tank.
		/// </summary>
		byte[] GetConnectionMessage() {
			var jr = new JoinRequest(
				_app.Assets.RulesHash,
				_app.Settings.PlayerName,
				_app.Settings.PlayerColor,
				_app.Settings.PreferredTank
				);

			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);

			writer.Write(Constants.GameplayVersionHash);
			_app.Serializer.BinarySerialize(writer, jr);

			return stream.ToArray();
		}

		/// <summary>
		/// The connection request is settled here, so its handlers come off. Disconnected is
		/// forwarded from now until the game state arrives.
		/// </summary>
		void OnAccepted(object sender, RemoteClientMessageEventArgs e) {
			UnsubscribeEvents();

			var client = e.Client;
			client.Disconnected += OnDisconnected;

			var channel = client.OpenChannel(9, TransmitMode.Ordered, 100);

			// The handler removes itself on its first call, so only the first message on the
			// channel is read as the map.
			EventHandler<MessageReceivedEventArgs> handler = null;
			handler = (sender2, e2) => {
				channel.MessageReceived -= handler;

				OnMapReceived(client, channel, e2);
			};
			channel.MessageReceived += handler;

			InvokeJoinAccepted();
			// Sent only after the handler is attached, so the host's reply cannot reach the
			// channel before anything listens for it.
			channel.SendMessage(new byte[] { });
		}

		/// <summary>
		/// Decodes the first channel message as a MapInit and builds the map. It then repeats the
		/// same pattern: a one-shot handler for the next message, the MapReceived event, and an
		/// empty message back.
		/// </summary>
		void OnMapReceived(Client client, IChannel channel, MessageReceivedEventArgs e) {
			e.Enqueue = false;

			var stream = new GZipStream(new MemoryStream(e.Data), CompressionMode.Decompress);
			var reader = new BinaryReader(stream);

			var init = _app.Serializer.BinaryDeserialize<MapInit>(reader);

			var map = Map.Create(_app, init.Map, init.MapDoodads, init.MapRoofs);

			EventHandler<MessageReceivedEventArgs> handler = null;
			handler = (sender2, e2) => {
				channel.MessageReceived -= handler;

				OnInitReceived(client, map, init.MapFilename, e2);
			};
			channel.MessageReceived += handler;

			InvokeMapReceived();
			channel.SendMessage(new byte[] { });
		}

		void OnInitReceived(Client client, Map map, string mapFilename, MessageReceivedEventArgs e) {
			e.Enqueue = false;

			// Disconnects stop being forwarded once the game state has arrived, even if the mode
			// lookup below fails.
			client.Disconnected -= OnDisconnected;

			var runner = new Runner(_app, null, null, _endStateCallback, null, true);

			var stream = new GZipStream(new MemoryStream(e.Data), CompressionMode.Decompress);
			var reader = new BinaryReader(stream);

			var init = _app.Serializer.BinaryDeserialize<GameInit>(reader);

			ModeDef temp = null;
			// The loop has no break, so when several modes share the name the last one wins. A
			// name that no loaded mode has ends the join through JoinExceptioned.
			foreach (var m in _app.Assets.Modes) {
				if (m.Name == init.GameMode) {
					temp = m;
				}
			}
			if (temp == null) {
				InvokeJoinExceptioned(new Exception("Game mode '" + init.GameMode + "' not available."));
				return;
			}

			var game = new ClientGame(
						   _app,
						   runner,
						   _app.GetNetworkMessenger(),
						   client,
						   _app.Rules,
						   map,
						   mapFilename,
						   init.Tanks,
						   init.Bullets,
						   init.Doodads,
						   init.Players,
						   init.Teams,
						   init.PlayerID,
						   _app.Settings.PreferredTank,
						   -init.ElapsedTime,
							ModeLoader.MakeClientMode(temp, _app.Serializer),
						   temp.Name,
						   init.ModeInitData);
			runner.Client = game;

			_app.Controller.SetState(runner);

			GC.Collect();

			InvokeGameStarted();
		}

		void OnDenied(object sender, UnconnectedClientMessageEventArgs e) {
			UnsubscribeEvents();

			JoinDeny jd;

			// An empty denial payload is read as JoinDenyCause.NoGame with no details; any other
			// payload is deserialized as the JoinDeny.
			if (e.Data.Length != 0) {
				jd = _app.Serializer.BinaryDeserialize<JoinDeny>(e.Data);
			} else {
				jd = new JoinDeny(JoinDenyCause.NoGame, null, null);
			}

			InvokeJoinDenied(jd);
		}

		private void OnTimedOut(object sender, UnconnectedClientEventArgs e) {
			UnsubscribeEvents();

			InvokeJoinTimedOut();
		}

		/// <summary>
		/// Detaches from the client that raised the event, so each client reports at most one
		/// disconnect.
		/// </summary>
		void OnDisconnected(object sender, DisconnectedEventArgs e) {
			((Client)sender).Disconnected -= OnDisconnected;

			InvokeDisconnected(e);
		}

		void InvokeJoinAccepted() {
			if (JoinAccepted != null) {
				JoinAccepted(this, EventArgs.Empty);
			}
		}

		void InvokeMapReceived() {
			if (MapReceived != null) {
				MapReceived(this, EventArgs.Empty);
			}
		}

		void InvokeGameStarted() {
			if (GameStarted != null) {
				GameStarted(this, EventArgs.Empty);
			}
		}

		void InvokeJoinDenied(JoinDeny jd) {
			if (JoinDenied != null) {
				JoinDenied(this, new JoinDeniedEventArgs(jd));
			}
		}

		/// <summary>
		/// Detaches the connection handlers before raising JoinExceptioned, so a failed join leaves
		/// none of them on the shared messenger.
		/// </summary>
		void InvokeJoinExceptioned(Exception ex) {
			UnsubscribeEvents();

			if (JoinExceptioned != null) {
				JoinExceptioned(this, new JoinExceptionedEventArgs(ex));
			}
		}

		void InvokeJoinTimedOut() {
			if (JoinTimedOut != null) {
				JoinTimedOut(this, EventArgs.Empty);
			}
		}

		void InvokeDisconnected(DisconnectedEventArgs e) {
			if (Disconnected != null) {
				Disconnected(this, e);
			}
		}
	}

	class JoinExceptionedEventArgs : EventArgs {
		public JoinExceptionedEventArgs(Exception ex) {
			Exception = ex;
		}

		public Exception Exception { get; private set; }
	}

	class JoinDeniedEventArgs : EventArgs {
		public JoinDeniedEventArgs(JoinDeny jd) {
			JoinDeny = jd;
		}

		public JoinDeny JoinDeny { get; private set; }
	}
}
