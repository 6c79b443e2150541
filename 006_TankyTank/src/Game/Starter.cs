/*
 * Sets up and starts a game hosted on this machine, with the local player as a client of an
 * in-process server. All three host paths follow one sequence. They clear the controller's states,
 * load the map and set up pathfinding, then create a Runner and a ServerGame and add any AI bots.
 * Next they spawn the local player, connect a fresh client messenger to the server's messenger and
 * mark that client fully connected. Finally they build the ClientGame from the spawn data, hand
 * both games to the Runner and make it the current state. The quickmatch variants first draw a
 * map, mode and bot list at random, and stop if that fails.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Network;
using Halfling.TreeData;
using TankyTank.AI;
using TankyTank.Game.Maps;
using TankyTank.Gui;
using TankyTank.Modes;

namespace TankyTank.Game {
	static class Starter {
		/// <summary>
		/// For singleplayer, the server gets a private Messenger with no listener, and the Runner
		/// has AutoPause on.
		/// </summary>
		public static void HostSingleplayer(App app, EndStateCallback endStateCallback, Halfling.AbsolutePath mapPath, int teams, int gameMode, INode modeSettingsNode, IEnumerable<HostBotInfo> bots)
		{
			if (app == null) {
				throw new ArgumentNullException("app");
			}
			if (mapPath == null) {
				throw new ArgumentNullException("mapPath");
			}

			app.Controller.ClearStates();

			var rules = app.Rules;
			var map = Map.Load(app, mapPath);
			map.SetupPathfinding();
			var stateRunner = new Runner(app, null, null, endStateCallback, null, true) {
				AutoPause = true
			};

			var serverMessenger = new Messenger();
			// The server receives 0 teams when teams is 0, and teams + 1 otherwise, so 2 chosen
			// teams are passed as 3.
			var server = new ServerGame(
							app,
							stateRunner,
							serverMessenger,
							null,
							TransmitMode.Latest,
							rules,
							map,
							mapPath.Filename,
							"Singleplayer Game",
							teams == 0 ? 0 : teams + 1,
							ModeLoader.MakeServerMode(app.Assets.Modes[gameMode], app.Serializer),
							app.Assets.Modes[gameMode].Name,
							modeSettingsNode);

			AddAIBots(app, bots, server);

			var clientMessenger = new Messenger();
			var init = server.SpawnNewPlayer(
						   clientMessenger.UniqueID,
						   app.Settings.PlayerName,
						   app.Settings.PlayerColor,
						   clientMessenger.UniqueID,
						   0,
						   app.Settings.PreferredTank);

			var clientConnection = clientMessenger.ConnectTo(server.Messenger);

			// The local client skips the request and map exchange that Joiner performs, so its
			// connection status is set here directly.
			server.SetClientConnectionStatus(clientMessenger.UniqueID, ServerGame.ClientConnectionStatus.FullyConnected);

			var client = new ClientGame(
							app,
							stateRunner,
							clientMessenger,
							clientConnection,
							rules,
							map,
							mapPath.Filename,
							init.Tanks,
							init.Bullets,
							init.Doodads,
							init.Players,
							init.Teams,
							init.PlayerID,
							app.Settings.PreferredTank,
							-init.ElapsedTime,
							ModeLoader.MakeClientMode(app.Assets.Modes[gameMode], app.Serializer),
							app.Assets.Modes[gameMode].Name,
							init.ModeInitData);

			// Both games share one Runner, which becomes the current state only after both are
			// assigned.
			stateRunner.Server = server;
			stateRunner.Client = client;

			app.Controller.SetState(stateRunner);

			GC.Collect();
		}

		/// <summary>
		/// Returns without starting anything when no valid map or AI type is found; by then the
		/// error dialog has already been pushed.
		/// </summary>
		public static void HostSingleplayerQuickmatch(App app, EndStateCallback endStateCallback, QuickmatchSettings qs) {
			Halfling.AbsolutePath mapPath;
			int teams, gameMode;
			HostBotInfo[] bots;

			if (!GetQuickmatchParameters(app, qs, out mapPath, out teams, out gameMode, out bots, true)) {
				return;
			}

			HostSingleplayer(app, endStateCallback, mapPath, teams, gameMode, qs.Modes[gameMode].Settings, bots);
		}

		/// <summary>
		/// Differs from singleplayer in two ways: the server uses the app's shared network
		/// messenger with the given listener, and AutoPause is off.
		/// </summary>
		public static void HostMultiplayer(App app, EndStateCallback endStateCallback, Halfling.AbsolutePath mapPath, string gameName, int teams, int gameMode, INode modeSettingsNode, IEnumerable<HostBotInfo> bots, IChannelManager<Channel> listener, TransmitMode listenerTransmitMode)
		{
			if (app == null) {
				throw new ArgumentNullException("app");
			}
			if (mapPath == null) {
				throw new ArgumentNullException("mapPath");
			}
			if (gameName == null) {
				throw new ArgumentNullException("gameName");
			}
			if (listener == null) {
				throw new ArgumentNullException("listener");
			}

			app.Controller.ClearStates();

			var rules = app.Rules;
			var map = Map.Load(app, mapPath);
			map.SetupPathfinding();
			var stateRunner = new Runner(app, null, null, endStateCallback, null, true) {
				AutoPause = false
			};

			var serverMessenger = app.GetNetworkMessenger();
			var server = new ServerGame(
							app,
							stateRunner,
							serverMessenger,
							listener,
							listenerTransmitMode,
							rules,
							map,
							mapPath.Filename,
							gameName,
							teams == 0 ? 0 : teams + 1,
							ModeLoader.MakeServerMode(app.Assets.Modes[gameMode], app.Serializer),
							app.Assets.Modes[gameMode].Name,
							modeSettingsNode
						);

			AddAIBots(app, bots, server);

			var clientMessenger = new Messenger();
			var init = server.SpawnNewPlayer(
						   clientMessenger.UniqueID,
						   app.Settings.PlayerName,
						   app.Settings.PlayerColor,
						   clientMessenger.UniqueID,
						   0,
						   app.Settings.PreferredTank);

			var clientConnection = clientMessenger.ConnectTo(server.Messenger);

			server.SetClientConnectionStatus(clientMessenger.UniqueID, ServerGame.ClientConnectionStatus.FullyConnected);

			var client = new ClientGame(
							app,
							stateRunner,
							clientMessenger,
							clientConnection,
							rules,
							map,
							mapPath.Filename,
							init.Tanks,
							init.Bullets,
							init.Doodads,
							init.Players,
							init.Teams,
							init.PlayerID,
							app.Settings.PreferredTank,
							-init.ElapsedTime,
							ModeLoader.MakeClientMode(app.Assets.Modes[gameMode], app.Serializer),
							app.Assets.Modes[gameMode].Name,
							init.ModeInitData);

			stateRunner.Server = server;
			stateRunner.Client = client;

			app.Controller.SetState(stateRunner);

			GC.Collect();
		}

		/// <summary>
		/// Parameters are drawn with makeEvenTeams false here, so the bot count is not adjusted for
		/// two teams.
		/// </summary>
		public static void HostMultiplayerQuickmatch(App app, EndStateCallback endStateCallback, string gameName, QuickmatchSettings qs, IChannelManager<Channel> listener, TransmitMode listenerTransmitMode) {
			Halfling.AbsolutePath mapPath;
			int teams, gameMode;
			HostBotInfo[] bots;

			if (!GetQuickmatchParameters(app, qs, out mapPath, out teams, out gameMode, out bots, false)) {
				return;
			}

			HostMultiplayer(app, endStateCallback, mapPath, gameName, teams, gameMode, qs.Modes[gameMode].Settings, bots, listener, listenerTransmitMode);
		}

		/// <summary>
		/// Takes the map, teams, mode and settings from the scenario and adds no bots. The server
		/// gets an empty mode name, the client gets no map filename, and the Runner gets the
		/// scenario's name and music flag.
		/// </summary>
		public static void HostSingleplayerScenario(App app, ScenarioDef scenario, EndStateCallback endStateCallback) {
			if (app == null) {
				throw new ArgumentNullException("app");
			}
			if (scenario == null) {
				throw new ArgumentNullException("scenario");
			}

			app.Controller.ClearStates();

			var rules = app.Rules;
			var map = Map.Load(app, scenario.MapPath);
			map.SetupPathfinding();
			var stateRunner = new Runner(app, null, null, endStateCallback, scenario.Name, scenario.PlayMusic) {
				AutoPause = true
			};

			var serverMessenger = new Messenger();
			var server = new ServerGame(
							app,
							stateRunner,
							serverMessenger,
							null,
							TransmitMode.Latest,
							rules,
							map,
							scenario.MapPath.Filename,
							"Singleplayer Scenario",
							scenario.Teams == 0 ? 0 : scenario.Teams + 1,
							ModeLoader.MakeServerMode(scenario, app.Serializer),
							"",
							scenario.ModeSettings);

			var clientMessenger = new Messenger();
			var init = server.SpawnNewPlayer(
						   clientMessenger.UniqueID,
						   app.Settings.PlayerName,
						   app.Settings.PlayerColor,
						   clientMessenger.UniqueID,
						   0,
						   app.Settings.PreferredTank);

			var clientConnection = clientMessenger.ConnectTo(server.Messenger);

			server.SetClientConnectionStatus(clientMessenger.UniqueID, ServerGame.ClientConnectionStatus.FullyConnected);

			var client = new ClientGame(
							app,
							stateRunner,
							clientMessenger,
							clientConnection,
							rules,
							map,
							null,
							init.Tanks,
							init.Bullets,
							init.Doodads,
							init.Players,
							init.Teams,
							init.PlayerID,
							app.Settings.PreferredTank,
							-init.ElapsedTime,
							ModeLoader.MakeClientMode(scenario, app.Serializer),
							scenario.Name,
							init.ModeInitData);

			stateRunner.Server = server;
			stateRunner.Client = client;

			app.Controller.SetState(stateRunner);

			GC.Collect();
		}

		/// <summary>
		/// Returns false after pushing an error dialog in two cases: no listed map exists, or bots
		/// are needed but no listed AI type is valid.
		/// </summary>
		static bool GetQuickmatchParameters(App app, QuickmatchSettings qs, out Halfling.AbsolutePath mapPath, out int teams, out int gameMode, out HostBotInfo[] bots, bool makeEvenTeams) {
			mapPath = null;
			teams = 0;
			gameMode = 0;
			bots = null;

			var validMaps = new List<Halfling.Collections.Pair<Halfling.AbsolutePath, int>>();
			// Only modes present in both the settings and the assets are considered. Each listed
			// map whose file exists under that mode's maps folder becomes a candidate, paired with
			// its mode index.
			for (int i = 0; i < Math.Min(qs.Modes.Count, app.Assets.Modes.Length); i++) {
				var mapsFolder = new Halfling.AbsolutePath(Constants.MapFileFolder, app.Assets.Modes[i].MapsPath);
				if (System.IO.Directory.Exists(mapsFolder)) {
					foreach (var m in qs.Modes[i].Maps) {
						var mapFile = mapsFolder / (m + "." + Constants.MapFileExtension);
						if (System.IO.File.Exists(mapFile)) {
							validMaps.Add(
								new Halfling.Collections.Pair<Halfling.AbsolutePath, int>(mapFile, i));
						}
					}
				}
			}
			if (validMaps.Count == 0) {
				app.Controller.PushState(app.Assets.QuickmatchMapErrorDialog);
				return false;
			}

			// Picking one candidate fixes both the map and the game mode.
			var mapParams = validMaps[app.Rand.Int32(0, validMaps.Count - 1)];
			mapPath = mapParams.First;
			gameMode = mapParams.Second;
			var gui = app.Assets.QuickmatchSettingsDialog.GetModeSettingsGui(gameMode);
			gui.LoadSettings(qs.Modes[gameMode].Settings, app.Serializer);
			// Written back so the mode reads every setting, including those the mode fixes, even
			// from an empty or older saved node.
			gui.SaveSettings(qs.Modes[gameMode].Settings, app.Serializer);
			teams = gui.Teams;

			// Bot limits scale with map area using integer division. A 64 by 64 map has an area of
			// 4096; with AIMinPer 2, AIMaxPer 4 and AcreSize 1024, the per-area limits come to 8
			// and 16. AIMin then raises the lower limit and AIMax caps the upper one.
			var mapSize = Map.LoadMapSize(app, mapPath);
			var mapAcres = mapSize.Width * mapSize.Height;
			int perMinBots = mapAcres * qs.AIMinPer / app.Rules.General.AcreSize;
			int perMaxBots = mapAcres * qs.AIMaxPer / app.Rules.General.AcreSize;
			int useMinBots = Math.Max(qs.AIMin, perMinBots);
			int useMaxBots = Math.Min(qs.AIMax, perMaxBots);
			// If the clamped limits cross, the upper one is used, so AIMax 5 against a per-area
			// minimum of 8 gives 5 bots.
			int numBots = (useMaxBots < useMinBots) ? useMaxBots : app.Rand.Int32(useMinBots, useMaxBots);
			// With two teams, an even nonzero bot count is moved by one to an odd count when the
			// range allows. For example, 4 in the range 2 to 6 becomes 5, and 6 in the range 4 to
			// 6 becomes 5; when min equals max, the count stays even.
			if (makeEvenTeams && numBots != 0 && teams == 2 && numBots % 2 == 0) {
				if (numBots < useMaxBots) {
					numBots++;
				} else if (numBots > useMinBots) {
					numBots--;
				}
			}

			var botTypes = new List<int>();
			// AI type indices outside the bot table are dropped; the error is raised only when
			// bots are actually needed.
			foreach (int val in qs.AITypes) {
				if (val >= 0 && val < app.Assets.Bots.Length) {
					botTypes.Add(val);
				}
			}
			if (numBots != 0 && botTypes.Count == 0) {
				app.Controller.PushState(app.Assets.QuickmatchAIErrorDialog);
				return false;
			}

			int preferredTank;
			// -1 is kept as given; any other value outside the tank table is replaced with -1.
			if (qs.AIPrefferedTank >= -1 && qs.AIPrefferedTank < app.Rules.Tanks.Length) {
				preferredTank = qs.AIPrefferedTank;
			} else {
				preferredTank = -1;
			}

			bots = new HostBotInfo[numBots];
			// Teams are dealt round robin. With 2 teams, bot 0 gets ((0 + 1) % 2) + 1 = 2, bot 1
			// gets 1 and bot 2 gets 2; with no teams every bot gets 0.
			for (int i = 0; i < numBots; i++) {
				bots[i] = new HostBotInfo(
					botTypes[app.Rand.Int32(0, botTypes.Count - 1)],
					preferredTank,
					teams != 0 ? ((i + 1) % teams) + 1 : 0);
			}
			return true;
		}

		/// <summary>
		/// A null server throws, but null bots simply means no bots are added.
		/// </summary>
		private static void AddAIBots(App app, IEnumerable<HostBotInfo> bots, IServerGame server) {
			if (server == null) {
				throw new ArgumentNullException("server");
			}

			if (bots != null) {
				// Names are drawn without replacement; once every name has been used the list is
				// refilled.
				var availableNames = new List<string>(app.Assets.AILastNames);
				foreach (var info in bots) {
					if (availableNames.Count == 0) {
						availableNames.AddRange(app.Assets.AILastNames);
					}
					var botDef = app.Assets.Bots[info.Type];
					IBot bot = BotLoader.MakeBot(server, botDef, app.Serializer);
					int nameIndex = app.Rand.Int32(0, availableNames.Count - 1);
					string name = availableNames[nameIndex];
					availableNames.RemoveAt(nameIndex);
					// Colors are drawn independently for each bot, so two bots may share a color.
					server.SpawnAIPlayer(
						bot,
						botDef.ShortName + " " + name,
						Constants.AvailableColors[app.Rand.Int32(0, Constants.AvailableColors.Length - 1)],
						info.Team,
						info.PreferredTank);
				}
			}
		}

		/// <summary>
		/// Describes one bot to add: Type indexes app.Assets.Bots, PreferredTank is a tank index or
		/// -1, and Team is a team number, set to 0 by GetQuickmatchParameters when there are no
		/// teams.
		/// </summary>
		public struct HostBotInfo {
			public readonly int Type, PreferredTank, Team;
			public HostBotInfo(int type, int preferredTank, int team) {
				Type = type;
				PreferredTank = preferredTank;
				Team = team;
			}
		}
	}
}
