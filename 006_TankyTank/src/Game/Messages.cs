using Halfling.Geometry.Dim2;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.Timing;

using TankyTank.Game.Tanks;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;

using System.Drawing;


namespace TankyTank.Game {
	// Client sends this to server to get a respawned tank
	[AutoSerializable]
	internal class RespawnRequest {
		/// <summary>
		/// Serial fields make up the wire format. Client and server must agree on their order and
		/// types.
		/// </summary>
		[Serial]
		public readonly int TankID;

		public RespawnRequest(int tankID) {
			this.TankID = tankID;
		}
	}

	// New way of spawning client tanks that is auto assigned and removes the need for
	// synchronized rules...  This packet is sent from any client to the owner (the server!)
	// This causes the server to assign a spawn point.  The code is the same as
	// that of spawning any other tank!
	[AutoSerializable]
	internal class SpawnRequest {
		/// <summary>
		/// The player asks for a tank; the server then picks the spawn point.
		/// </summary>
		[Serial]
		public readonly int PlayerID;

		public SpawnRequest(int playerID) {
			this.PlayerID = playerID;
		}
	}

	/// <summary>
	/// The full state sent by the server to a joining client.
	/// </summary>
	[AutoSerializable]
	internal class GameInit {
		[Serial]
		public readonly string GameMode;

		[Serial]
		public readonly TankInit[] Tanks;

		[Serial]
		public readonly BulletInit[] Bullets;

		[Serial]
		public readonly DoodadInit[] Doodads;

		[Serial]
		public readonly PlayerInit[] Players;

		[Serial]
		public readonly TeamInit[] Teams;

		[Serial]
		public readonly int PlayerID;

		// Tells the client how much game time to fake
		[Serial]
		public readonly Time ElapsedTime;

		// Tells the game what mode-specific data to initialize
		// If null, the clients will try to retreive data locally...
		// This has to be an exact match...
		[Serial]
		public readonly byte[] ModeInitData;

		public GameInit(string gameMode, TankInit[] tanks, BulletInit[] bullets, DoodadInit[] doodads, PlayerInit[] players, TeamInit[] teams, int playerID, Time elapsedTime, byte[] modeInitData) {
			this.GameMode = gameMode;

			this.Tanks = tanks;
			this.Bullets = bullets;
			this.Doodads = doodads;
			this.Players = players;
			this.Teams = teams;

			this.PlayerID = playerID;
			this.ElapsedTime = elapsedTime;

			this.ModeInitData = modeInitData;
		}
	}

	/// <summary>
	/// The first message from a client. RulesHash lets the server detect rules that differ from its
	/// own.
	/// </summary>
	[AutoSerializable]
	internal class JoinRequest {
		[Serial]
		public readonly int RulesHash;

		[Serial]
		public readonly string PlayerName;
		[Serial]
		public readonly Color Color;
		[Serial]
		public readonly int PreferredTank;

		public JoinRequest(int rulesHash, string playerName, Color color, int preferredTank) {
			this.RulesHash = rulesHash;

			this.PlayerName = playerName;
			this.Color = color;
			this.PreferredTank = preferredTank;
		}
	}

	// Server can send this if there is already a tank with that ID...
	[AutoSerializable]
	internal class JoinDeny {
		[Serial]
		public readonly JoinDenyCause Cause;
		[Serial]
		public readonly string Info1;
		[Serial]
		public readonly string Info2;

		public JoinDeny(JoinDenyCause cause, string info1, string info2) {
			this.Cause = cause;
			this.Info1 = info1;
			this.Info2 = info2;
		}
	}

	// Server tells the clients when the game is done
	[AutoSerializable]
	internal class GameEnd {
		/// <summary>
		/// Final player and team stats travel with the end notice, so clients can show the results.
		/// </summary>
		[Serial]
		public readonly GameEndCause Cause;

		[Serial]
		public readonly int EndID;

		[Serial]
		public readonly PlayerInit[] Players; 

		[Serial]
		public readonly TeamInit[] Teams; 

		public GameEnd(GameEndCause cause, int endID, PlayerInit[] players, TeamInit[] teams) {
			this.Cause = cause;
			this.EndID = endID;
			this.Players = players;
			this.Teams = teams;
		}
	}
}
