/*
 * Runs the server side of a networked tank match: it owns the tank, bullet, doodad, player, team
 * and roof managers, the active server mode, and the multicast channels it relays client updates
 * on. A joining client passes version, rules, player-limit and name checks in
 * onConnectionRequested, then moves through ReceivingMap and ReceivingInit as its first two
 * critical messages are answered with compressed map and game snapshots, and only then receives
 * broadcasts. Each update drains critical messages, drives AI tanks, drains turret messages, lets
 * the mode update and ticks delayed doodad respawns. Client reports are checked for ownership,
 * applied locally and relayed to the other fully connected clients, and EndGame closes channels
 * and disconnects accepted clients once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;

using Halfling;
using Halfling.Application;
using Halfling.Collections;
using Halfling.Geometry.Dim2;
using Halfling.Network;
using Halfling.Random;

using TankyTank.AI;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Players;
using TankyTank.Game.Roofs;
using TankyTank.Game.Tanks;
using TankyTank.Game.Teams;
using TankyTank.Modes;

namespace TankyTank.Game
{
	internal class ServerGame :Game, IServerGame
	{
		/// <summary>
		/// Handshake stage per client, keyed by client ID in connectionStatuses; it moves from
		/// ReceivingMap to ReceivingInit to FullyConnected as handleUpdates answers the client's
		/// first two critical messages.
		/// </summary>
		public enum ClientConnectionStatus
		{
			ReceivingMap,
			ReceivingInit,
			FullyConnected
		}

		/// <summary>
		/// The managers are built first in the constructor because the map-doodad spawns and
		/// Mode.StartGame that follow use them.
		/// </summary>
		public readonly ServerTankManager Tanks;
		public readonly ServerBulletManager Bullets;
		public readonly ServerDoodadManager Doodads;
		public readonly ServerPlayerManager Players;
		public readonly TeamManager Teams;
		public readonly ServerRoofManager Roofs;
		public readonly string GameName;

		public readonly IServerMode Mode;

		/// <summary>
		/// Critical updates carry a CriticalUpdateType tag before each payload, turret updates
		/// carry a bare TankTurretUpdate, and the chat channel is opened but never read in this
		/// class.
		/// </summary>
		private readonly MulticastChannel criticalUpdateChannel;
		private readonly MulticastChannel turretUpdateChannel;
		private readonly MulticastChannel chatChannel;
		/// <summary>
		/// These stay null unless the messenger is a NetworkMessenger; sendGameStart and
		/// sendGameEnd check for null before sending.
		/// </summary>
		private readonly Channel lobbyRefreshChannel;
		private readonly Channel lobbyGameStartChannel;
		private readonly Channel lobbyGameEndChannel;
		private readonly Channel lobbyOpenPortChannel;

		/// <summary>
		/// An entry is added when a connection request is accepted and is not removed here;
		/// sendUpdate and handleUpdates index it by client ID.
		/// </summary>
		private Dictionary<int,ClientConnectionStatus> connectionStatuses			=new Dictionary<int,ClientConnectionStatus>();
		/// <summary>
		/// The join request saved at acceptance, read back by handleInitRequest to create the
		/// client's player.
		/// </summary>
		private Dictionary<int,JoinRequest> joinRequests							=new Dictionary<int,JoinRequest>();

		/// <summary>
		/// Counters behind getNewTankID and getNewDoodadID; they start at zero and only grow, so
		/// IDs are not reused within one game.
		/// </summary>
		private int nextTankID;
		private int nextDoodadID;

		private readonly string gameMode;

		/// <summary>
		/// Pending delayed respawns, counted down once per update by respawnDoodads.
		/// </summary>
		private readonly List<DoodadRespawn> doodadRespawns	=new List<DoodadRespawn>();

		/// <summary>
		/// Set by the first EndGame call so that later calls do nothing.
		/// </summary>
		private bool isEnded;
		
		public ServerGame(
			App app,
			Runner runner,
			Messenger messenger,
			IChannelManager<Channel> listener,
			TransmitMode listenerMode,
			RulesContents rules,
			Map map,
			string mapFile,
			string gameName,
			int teams,
			IServerMode gameMode,
			string gameModeName,
			Halfling.TreeData.INode modeSettingsNode
		)
			:base(app,runner,messenger,rules,map,mapFile,Halfling.Timing.Time.Zero)
		{
			// Create sub-systems

			Tanks		=new ServerTankManager(this);
			Bullets		=new ServerBulletManager(this);
			Doodads		=new ServerDoodadManager(this);
			Players		=new ServerPlayerManager(this);
			Teams		=new TeamManager(this,teams);
			Roofs		=new ServerRoofManager(this,map.Roofs);

			GameName	=gameName;
			this.gameMode	=gameModeName;
			Mode		=gameMode;

			// Open channels

			Multicaster m=messenger.Multicaster;

			criticalUpdateChannel	=m.OpenChannel(9,	TransmitMode.Ordered,	100);
			turretUpdateChannel		=m.OpenChannel(10,	TransmitMode.Latest,	50);
			chatChannel				=m.OpenChannel(11,	TransmitMode.Ordered,	int.MinValue);

			chatChannel.ForwardMessages=true;

			// Open lobby-listening channels and hook up event-handlers

			if(messenger is NetworkMessenger)
			{
				// Lobby channels and connection events are wired only for network play, so a local
				// messenger leaves the lobby channel fields null.
				NetworkMessenger nm=(NetworkMessenger)messenger;

				lobbyRefreshChannel		=listener.Open(4,	listenerMode,0);
				lobbyGameStartChannel	=listener.Open(5,	listenerMode,0);
				lobbyGameEndChannel		=listener.Open(6,	listenerMode,0);
				lobbyOpenPortChannel		=listener.Open(7,	listenerMode,0);

				lobbyRefreshChannel.MessageReceived+=onRefreshReceived;
				lobbyGameStartChannel.MessageReceived+=onGameStatusReceived;
				lobbyGameEndChannel.MessageReceived+=onGameStatusReceived;
				lobbyOpenPortChannel.MessageReceived+=onOpenPortReceived;

				nm.ConnectionRequested+=onConnectionRequested;
				nm.ClientDisconnected+=onClientDisconnected;
			}

			// Spawn map doodads in

			foreach(MapDoodad doodad in map.Doodads)
				SpawnNewDoodad(doodad.Key,doodad.Location,true,doodad.AnimationIndex,doodad.Scale,doodad.Orientation);

			// Start the mode, and notify the lobby that we're starting

			Mode.StartGame(this,modeSettingsNode);

			// Announces the game name on the lobby start channel, after the mode has been started.
			sendGameStart();
		}

		public int SpawnNewTank(int type,int ownerID,Color color,int player,int team,TankPos pos)
		{
			// A new tank starts with full health and ammo from its type's combat rules, and its
			// input holds one fire counter per turret of that type.
			TankInit init=new TankInit(getNewTankID(),type,ownerID,color,player,team,pos,new TankInput(Rules.Tanks[type].Turrets.Length),Rules.Tanks[type].Combat.MaxHealth,Rules.Tanks[type].Combat.MaxAmmo,int.MinValue,int.MinValue,1.0,int.MinValue,1.0,int.MinValue,1.0,int.MinValue,0.0,new CurranRand());

			Tanks.Create(init);

			Tanks.RefreshBsp();

			return init.TankID;
		}

		public int RespawnTank(ITank tank,int type,TankPos pos)
		{
			// The cast expects the tank to be a ServerTank; a replacement with a new ID is
			// created, and this method does not destroy the old tank.
			ServerTank serverTank=(ServerTank)tank;

			Direction[] tsards=new Direction[Rules.Tanks[type].Turrets.Length];

			for(int i=0;i<tsards.Length && i<tank.Rules.Turrets.Length;i++)
				tsards[i]=tank.GetTurretRot(i);

			// Owner, color and player carry over from the old tank, but the team is read from the
			// player record; health and ammo reset to the new type's maximums.
			TankInit init=new TankInit(getNewTankID(),type,tank.Owner,tank.Color,tank.Player,Players[tank.Player].Team,pos,new TankInput(tsards.Length),Rules.Tanks[type].Combat.MaxHealth,Rules.Tanks[type].Combat.MaxAmmo,int.MinValue,int.MinValue,1.0,int.MinValue,1.0,int.MinValue,1.0,int.MinValue,0.0,new CurranRand());

			Tanks.Create(init);

			// An AI bot moves to the new tank: it is spawned onto it and attached, so
			// updateAITanks keeps driving it.
			if(serverTank.AIBot!=null)
			{
				serverTank.AIBot.Spawn(Tanks[init.TankID]);

				Tanks[init.TankID].AIBot=serverTank.AIBot;
			}

			return init.TankID;
		}
		
		public int SpawnNewDoodad(int type,Vector location,bool respawns,int animIndex,double scale,Direction orientation)
		{
			DoodadRules rules=Rules.Doodads[type];

			DoodadInit init=new DoodadInit(getNewDoodadID(),type,location,respawns,animIndex,scale,orientation);

			Doodads.Create(init);

			return init.DoodadID;
		}

		public void RespawnDoodad(ServerDoodad doodad)
		{
			DoodadRules rules=doodad.Rules;

			// The copy keeps the old doodad's type, location, sprite index, scale and orientation
			// under a fresh ID, and is always marked to respawn again.
			DoodadInit init=new DoodadInit(getNewDoodadID(),doodad.Type,doodad.Location,true,doodad.SpriteIndex,doodad.Scale,doodad.Orientation);

			Doodads.Create(init);
		}

		public void RespawnDoodadDelayed(ServerDoodad doodad,int delay)
		{
			// The delay counts calls to respawnDoodads, which runs once per update.
			doodadRespawns.Add(new DoodadRespawn(doodad,delay));
		}

		public void CreateNewPlayer(int player,int owner,string name,Color color,int team,bool isAI,int preferredTank)
		{
			// Joins the player without spawning a tank; the preferred tank is set after Join
			// because the player exists in Players only from then on.
			Players.Join(new PlayerInit(player,owner,name,color,team,isAI));

			Players[player].PreferredTank=preferredTank;
		}

		public GameInit SpawnNewPlayer(int owner,string name,Color color,int player,int team,int preferredTank)
		{
			// The mode creates the player first so the snapshot below includes it; the GameInit
			// bundles every manager's init data, the new player's ID, the elapsed time and the
			// mode's data.
			Mode.SpawnNewPlayer(owner,name,color,player,team,preferredTank);

			return new GameInit(gameMode,
				Tanks.GetInitData(),Bullets.GetInitData(),Doodads.GetInitData(),Players.GetInitData(),Teams.GetInitData(),
				player,
				ElapsedTime,
				Mode.GetInitData()
				);
		}

		public void SetClientConnectionStatus(int clientID,ClientConnectionStatus status)
		{
			// Overwrites any existing stage, so a client can be moved back as well as forward.
			connectionStatuses[clientID]=status;
		}

		public void SpawnAIPlayer(IBot bot,string name,Color color,int team,int preferredTank)
		{
			Mode.SpawnAIPlayer(bot,name,color,team,preferredTank);
		}
		
		public void MessageClientModes(byte[] message)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.ModeMessage,
				message
				);
		}

		/// <summary>
		/// Sent straight to one client's channel, without the FullyConnected filter that sendUpdate
		/// applies.
		/// </summary>
		public void MessageClientMode(byte[] message,int client)
		{
			sendUpdateTo(criticalUpdateChannel,client,
				CriticalUpdateType.ModeMessage,
				message
				);
		}

		/// <summary>
		/// Each of these senders writes its CriticalUpdateType tag ahead of the payload in one
		/// message, the layout handleUpdates reads on the way in.
		/// </summary>
		public override void SendTankPositionUpdate(TankPosUpdate up)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.TankPosition,
				up
				);
		}

		public override void SendTankTurretUpdate(TankTurretUpdate up)
		{
			// No type tag: the turret channel carries only TankTurretUpdate, which
			// handleTurretUpdates deserializes directly.
			sendUpdate(turretUpdateChannel,
				up
				);
		}

		public void SendTankDamageUpdate(TankDamageUpdate up)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.TankDamage,
				up
				);
		}

		public void SendTankApplyPowerupUpdate(TankApplyPowerupUpdate up)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.TankApplyPowerup,
				up
				);
		}

		public override void SendBulletPositionUpdate(BulletPosUpdate up)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.BulletPosition,
				up
				);
		}

		public override void SendTankImpactUpdate(TankImpactUpdate up)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.TankImpact,
				up
				);
		}

		public override void SendBulletImpactUpdate(BulletImpactUpdate up)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.BulletImpact,
				up
				);
		}

		public void SendTankSpawn(TankInit init)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.TankSpawn,
				init
				);
		}

		public void SendTankDrop(int id)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.TankDrop,
				id
				);
		}

		public void SendDoodadSpawn(DoodadInit init)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.DoodadSpawn,
				init
				);
		}

		public void SendDoodadCollect(DoodadCollectUpdate up)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.DoodadCollect,
				up
				);
		}

		public void SendPlayerJoin(PlayerInit init)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.PlayerJoin,
				init
				);
		}

		public void SendPlayerLeave(int id)
		{
			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.PlayerLeave,
				id
				);
		}

		public void HandleTankImpact(Bullet bullet,int victimID,int sourcePlayer,int sourceTeam,Direction relativeVictimLoc,double powerupFactor)
		{
			// A server-detected impact, with the bullet's own tank ID used as the source tank.
			updateTankImpact(bullet,bullet.Type,bullet.UniqueID.Tank,victimID,sourcePlayer,sourceTeam,relativeVictimLoc,powerupFactor);
		}

		public void HandleBulletImpact(Bullet bullet,BulletID victimID,int sourcePlayer,int sourceTeam,double powerupFactor)
		{
			updateBulletImpact(bullet,bullet.Type,bullet.UniqueID.Tank,victimID,sourcePlayer,sourceTeam,powerupFactor);
		}

		/// <summary>
		/// The blast radius grows with the square root of powerupFactor: AreaOfEffect 40 with
		/// factor 4 gives a radius of 80. Zero or negative AreaOfEffect does nothing.
		/// </summary>
		public void ApplyAreaDamage(BulletRules bRules,Vector impactLoc,double powerupFactor,int? exception1,int? exception2,int sourceTank,int sourcePlayer,int sourceTeam)
		{
			if(bRules.AreaOfEffect>0.0)
			{
				Circle exploBounds=new Circle(impactLoc,bRules.AreaOfEffect*Math.Sqrt(powerupFactor));

				foreach(ServerTank tank in Tanks.FindIntersectsWith(exploBounds))
				{
					// The ray runs from the tank's centre toward the impact and stops 1 unit
					// short; when Map.IsTall reports it, the tank is skipped and gets neither
					// damage nor kick.
					Segment blastRay=new Segment(tank.Location,tank.Location+Vector.FromAngle(tank.Location.DirectionTo(impactLoc))*(tank.Location.DistanceTo(impactLoc)-1.0));

					if(!Map.IsTall(blastRay))
					{
						// Kick is computed for every unshielded tank in range, the excepted ones
						// included.
						Vector kickSpeed		=CalcTankAreaKick(tank,bRules,impactLoc,powerupFactor,tank.ArmorFactor);

						// Excepted tanks, those already hit directly or spared by non-self-lethal
						// rules, get only a nonzero kick with zero damage and goo.
						if((exception1==null || tank.UniqueID!=exception1) && (exception2==null || tank.UniqueID!=exception2))
						{
							int damage		=CalcTankAreaDamage(tank,bRules,impactLoc,powerupFactor,tank.ArmorFactor);
							// The mode may adjust area damage just as it does direct-hit damage.
							damage			=Mode.ModifyDamage(damage,tank.UniqueID,sourceTank,sourcePlayer,sourceTeam);

							tank.Damage(damage,CalcTankAreaGoo(tank,bRules,impactLoc,powerupFactor,tank.ArmorFactor),sourcePlayer,sourceTeam,kickSpeed);
						}
						else if(kickSpeed!=Vector.Zero)
						{
							tank.Damage(0,0.0,sourcePlayer,sourceTeam,kickSpeed);
						}
					}
				}
			}
		}

		#region IServerGame Members

		void IServerGame.AttachAIBot(int tank,IBot bot)
		{
			// The bot is spawned onto the tank before being attached; updateAITanks drives only
			// tanks whose AIBot is set.
			bot.Spawn(Tanks[tank]);

			Tanks[tank].AIBot=bot;
		}

		int IServerGame.GetPreferredTank(int player)
		{
			return Players[player].PreferredTank;
		}

		void IServerGame.DamageTank(int tank,int damage,double goo,int sourcePlayer,int sourceTeam,Vector kick)
		{
			Tanks[tank].Damage(damage,goo,sourcePlayer,sourceTeam,kick);
		}

		void IServerGame.ApplyPowerups(int tank,int invisibilityDuration,int speedyDuration,double speedyFactor,int powerfulDuration,double powerfulFactor,int armoredDuration,double armoredFactor)
		{
			Tanks[tank].ApplyPowerups(invisibilityDuration,speedyDuration,speedyFactor,powerfulDuration,powerfulFactor,armoredDuration,armoredFactor);
		}

		/// <summary>
		/// Unlike handlePlayerTeamUpdate, this path skips the team-lock and ownership checks and
		/// does not damage the player's tanks, though it still broadcasts PlayerTeam.
		/// </summary>
		void IServerGame.ChangeTeam(int player,int team)
		{
			// Valid teams run from 0 to Teams.Count - 1.
			if(team<0 || team>=Teams.Count)
				throw new InvalidOperationException("Specified team '"+team+"' is out of range.");

			Players[player].Team=team;

			foreach(ServerTank tank in Tanks)
				if(tank.Player==player)
					tank.Team=team;

			PlayerTeamUpdate up=new PlayerTeamUpdate(player,team);

			sendUpdate(criticalUpdateChannel,
				CriticalUpdateType.PlayerTeam,
				up);
		}

		#endregion

		public void EndGame(GameEndCause cause,int endID)
		{
			if(!isEnded)
			{
				isEnded=true;

				// The lobby hears about the end before the channels close, since sendGameEnd sends
				// only on an open channel.
				sendGameEnd();

				if(criticalUpdateChannel.IsOpen)
					criticalUpdateChannel.Close();

				if(turretUpdateChannel.IsOpen)
					turretUpdateChannel.Close();

				if(chatChannel.IsOpen)
					chatChannel.Close();

				if(Messenger is NetworkMessenger)
				{
					NetworkMessenger nm=(NetworkMessenger)Messenger;

					lobbyRefreshChannel.MessageReceived-=onRefreshReceived;
					lobbyGameStartChannel.MessageReceived-=onGameStatusReceived;
					lobbyGameEndChannel.MessageReceived-=onGameStatusReceived;

					nm.ConnectionRequested-=onConnectionRequested;
					nm.ClientDisconnected-=onClientDisconnected;

					if(lobbyRefreshChannel.IsOpen)
						lobbyRefreshChannel.Close();

					if(lobbyGameStartChannel.IsOpen)
						lobbyGameStartChannel.Close();

					if(lobbyGameEndChannel.IsOpen)
						lobbyGameEndChannel.Close();

					if(lobbyOpenPortChannel.IsOpen)
						lobbyOpenPortChannel.Close();
				}
				
				GameEnd init=new GameEnd(cause,endID,Players.GetInitData(),Teams.GetInitData());
				// The clients learn of the host quitting as an end without a cause.
				byte[] bytes=App.Serializer.BinarySerialize(cause==GameEndCause.UserQuit?new GameEnd(GameEndCause.Unknown,endID,init.Players,init.Teams):init);

				// Clients are copied into a list first so that disconnecting them does not change
				// the collection being enumerated.
				List<Client> clients=new List<Client>(Messenger);

				// Only clients with a handshake stage, those accepted by onConnectionRequested,
				// are disconnected; remote ones receive the serialized GameEnd with the
				// disconnect.
				foreach(Client client in clients)
					if(connectionStatuses.ContainsKey(client.UniqueID))
						if(client is RemoteClient)
							((RemoteClient)client).Disconnect(bytes,int.MaxValue);
						else
							client.Disconnect();

				// The runner receives the original cause, UserQuit included, even though clients
				// were sent Unknown.
				Runner.End(init);
			}
		}

		protected override IMode getMode()
		{
			return Mode;
		}

		protected override void draw()
		{
			base.draw();
		}

		private void sendGameStart()
		{
			if(lobbyGameStartChannel!=null && lobbyGameStartChannel.IsOpen)
				lobbyGameStartChannel.SendMessage(App.Serializer.BinarySerialize(GameName));
		}

		private void sendGameEnd()
		{
			if(lobbyGameEndChannel!=null && lobbyGameEndChannel.IsOpen)
				lobbyGameEndChannel.SendMessage(App.Serializer.BinarySerialize(GameName));
		}

		/// <summary>
		/// All objects are serialized back to back into one message, such as a tag followed by its
		/// payload. A channel receives it only if its client has a player of the same ID and is
		/// FullyConnected; Players.Exists is tested first, so clients without a player are never
		/// looked up in connectionStatuses.
		/// </summary>
		protected override void sendUpdate(Channel mc,params object[] objs)
		{
			MemoryStream objBuffer=new MemoryStream();
			BinaryWriter objStream=new BinaryWriter(objBuffer);

			foreach(object obj in objs)
				App.Serializer.BinarySerialize(objStream,obj);

			byte[] bytes=objBuffer.ToArray();

			foreach(ClientChannel channel in (MulticastChannel)mc)
				if(Players.Exists(channel.Client.UniqueID) && connectionStatuses[channel.Client.UniqueID]==ClientConnectionStatus.FullyConnected)
					channel.SendMessage(bytes);
		}

		/// <summary>
		/// Same as sendUpdate but skips the reporting client, which has already applied its own
		/// change.
		/// </summary>
		private void sendUpdateExcept(MulticastChannel mc,Client except,params object[] objs)
		{
			MemoryStream objBuffer=new MemoryStream();
			BinaryWriter objStream=new BinaryWriter(objBuffer);

			foreach(object obj in objs)
				App.Serializer.BinarySerialize(objStream,obj);

			byte[] bytes=objBuffer.ToArray();

			foreach(ClientChannel channel in mc)
				if(channel.Client!=except)
					if(Players.Exists(channel.Client.UniqueID) && connectionStatuses[channel.Client.UniqueID]==ClientConnectionStatus.FullyConnected)
						channel.SendMessage(bytes);
		}

		/// <summary>
		/// No FullyConnected filtering, which lets handshake replies reach clients still receiving
		/// the map or init.
		/// </summary>
		private void sendUpdateTo(MulticastChannel mc,int client,params object[] objs)
		{
			MemoryStream objBuffer=new MemoryStream();
			BinaryWriter objStream=new BinaryWriter(objBuffer);

			foreach(object obj in objs)
				App.Serializer.BinarySerialize(objStream,obj);

			byte[] bytes=objBuffer.ToArray();

			sendUpdateTo(mc,client,bytes);
		}

		private void sendUpdateTo(MulticastChannel mc,int client,byte[] bytes)
		{
			mc[client].SendMessage(bytes);
		}

		/// <summary>
		/// All game level updating takes place here.
		/// </summary>
		protected override void update()
		{
			handleUpdates();
			updateAITanks();
			handleTurretUpdates();

			Mode.Update();

			respawnDoodads();
		}

		private void updateAITanks()
		{
			foreach(ServerTank tank in Tanks)
				if(tank.AIBot!=null)
				{
					bool f;
					bool b;
					bool l;
					bool r;
					Vector aimLoc;

					// The bot starts from the tank's default movement and aim and may overwrite
					// any of them through the ref arguments; both mouse buttons start unpressed.
					tank.GetDefaultInput(out f,out b,out l,out r,out aimLoc);

					bool mouseLeft=false;
					bool mouseRight=false;

					tank.AIBot.GetInput(ref f,ref b,ref l,ref r,ref mouseLeft,ref mouseRight,ref aimLoc);

					TankInput input		=new TankInput(tank.Rules.Turrets.Length);
					input.MoveForeward	=f;
					input.MoveBackward	=b;
					input.RotateLeft	=l;
					input.RotateRight	=r;

					// Each turret fires from the mouse button named in its rules; a press adds a
					// fire count only when CanFire(i) allows it, and any other FireButton value
					// throws.
					for(int i=0;i<input.FireCounts.Length;i++)
					{
						bool shoot;

						FireButton fb=tank.Rules.Turrets[i].FireButton;

						switch(fb)
						{
							case FireButton.MouseLeft:
								shoot=mouseLeft;
								break;

							case FireButton.MouseRight:
								shoot=mouseRight;
								break;

							default:
								throw new NotImplementedException("Unknown FireButton '"+fb+"'.");
						}

						if(shoot)
							if(tank.CanFire(i))
								input.FireCounts[i]++;
					}

					// Bot aim uses an interpolation interval of 1, while client aims use the
					// interval sent in their TankTurretUpdate.
					tank.SetNewAimLoc(aimLoc,1);

					tank.SetNewInput(input);
				}
		}

		private void handleUpdates()
		{
			// For a client still in the handshake the message is only a trigger: the reply is
			// sent, the stage advances, and the method returns, leaving any remaining queued
			// messages for the next update.
			while(criticalUpdateChannel.QueuedMessageCount>0)
			{
				ReceivedMulticastMessage mess	=criticalUpdateChannel.DequeueMulticastMessage();
				BinaryReader stream				=new BinaryReader(new MemoryStream(mess.Data));

				// A client's first critical message is answered with the map and its second with
				// the game init; neither message's content is read.
				if(connectionStatuses[mess.SourceClient.UniqueID]==ClientConnectionStatus.ReceivingMap)
				{
					handleMapRequest(stream,mess.SourceClient);

					connectionStatuses[mess.SourceClient.UniqueID]=ClientConnectionStatus.ReceivingInit;

					return;
				}
				else if(connectionStatuses[mess.SourceClient.UniqueID]==ClientConnectionStatus.ReceivingInit)
				{
					handleInitRequest(stream,mess.SourceClient);

					connectionStatuses[mess.SourceClient.UniqueID]=ClientConnectionStatus.FullyConnected;

					return;
				}

				// After the handshake every message starts with a CriticalUpdateType tag, and an
				// unknown tag throws.
				CriticalUpdateType type=(CriticalUpdateType)App.Serializer.BinaryDeserialize(stream,typeof(CriticalUpdateType));

				switch(type)
				{
					case CriticalUpdateType.TankPosition:
					{
						handleTankPositionUpdate(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.BulletPosition:
					{
						handleBulletPositionUpdate(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.TankImpact:
					{
						handleTankImpactUpdate(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.BulletImpact:
					{
						handleBulletImpactUpdate(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.TankTeam:
					{
						handleTankTeamUpdate(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.PlayerTeam:
					{
						handlePlayerTeamUpdate(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.PreferredTank:
					{
						handlePreferredTankUpdate(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.SpawnRequest:
					{
						handleSpawnRequest(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.RespawnRequest:
					{
						handleRespawnRequest(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.TankDestructRequest:
					{
						handleTankDestructRequest(stream,mess.SourceClient);
						break;
					}

					case CriticalUpdateType.ModeMessage:
					{
						Mode.ReceiveClientModeMessage(App.Serializer.BinaryDeserialize<byte[]>(stream),mess.SourceClient.UniqueID);
						break;
					}

					default:
						throw new NotImplementedException("Cannot handle update type '"+type+"'.");
				}
			}
		}
		
		private void handleMapRequest(BinaryReader stream,Client sender)
		{
			// Map cells, doodads, roofs and the map file name are serialized through a GZipStream.
			MapInit init		=new MapInit(Map.ToInts(),Map.Doodads.ToArray(),Map.Roofs.ToArray(),MapFile);

			MemoryStream buffer=new MemoryStream();
			// leaveOpen is true, so closing the GZipStream flushes the compressed data without
			// closing buffer, which ToArray then reads.
			GZipStream gZipStream=new GZipStream(buffer,CompressionMode.Compress,true);

			BinaryWriter stream2=new BinaryWriter(gZipStream);

			App.Serializer.BinarySerialize(stream2,init);

			gZipStream.Close();

			// Sent with sendUpdateTo and no type tag, since the client is not yet fully connected.
			sendUpdateTo(criticalUpdateChannel,sender.UniqueID,buffer.ToArray());
		}

		private void handleInitRequest(BinaryReader stream,Client sender)
		{
			// The request saved by onConnectionRequested; the new player uses the client ID as its
			// player ID and starts on team 0.
			JoinRequest req=joinRequests[sender.UniqueID];

			GameInit init=SpawnNewPlayer(sender.UniqueID,req.PlayerName,req.Color,sender.UniqueID,0,req.PreferredTank);

			MemoryStream buffer=new MemoryStream();
			GZipStream gZipStream=new GZipStream(buffer,CompressionMode.Compress,true);

			BinaryWriter stream2=new BinaryWriter(gZipStream);

			App.Serializer.BinarySerialize(stream2,init);

			gZipStream.Close();

			sendUpdateTo(criticalUpdateChannel,sender.UniqueID,buffer.ToArray());
		}

		private void handleTankPositionUpdate(BinaryReader stream,Client sender)
		{
			TankPosUpdate up=App.Serializer.BinaryDeserialize<TankPosUpdate>(stream);

			// Updates for unknown tank IDs are dropped without relaying, and a tank owned by
			// another client throws InvalidOperationException.
			if(Tanks.Exists(up.TankID))
			{
				ServerTank tank=Tanks[up.TankID];

				if(tank.Owner!=sender.UniqueID)
					throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to update a tank owned by '"+tank.Owner+"'.");

				updateTankPosition(tank,up.Position,up.Input);

				sendUpdateExcept(criticalUpdateChannel,sender,
					CriticalUpdateType.TankPosition,
					up);
			}
		}

		private void handleBulletPositionUpdate(BinaryReader stream,Client sender)
		{
			BulletPosUpdate up=App.Serializer.BinaryDeserialize<BulletPosUpdate>(stream);

			if(Bullets.Exists(up.BulletID))
			{
				ServerBullet bullet=Bullets[up.BulletID];

				if(bullet.Owner!=sender.UniqueID)
					throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to update a bullet owned by '"+bullet.Owner+"'.");

				updateBulletPosition(bullet,up);
			}

			// Unlike tank positions, this update is relayed to other clients even when the bullet
			// ID is unknown on the server.
			sendUpdateExcept(criticalUpdateChannel,sender,
				CriticalUpdateType.BulletPosition,up);
		}

		private void handleTankImpactUpdate(BinaryReader stream,Client sender)
		{
			TankImpactUpdate up=App.Serializer.BinaryDeserialize<TankImpactUpdate>(stream);

			// While the bullet exists its owner must be the sender; once it is gone,
			// checkImpactSource checks the source tank and player instead, and the impact is
			// applied with a null bullet.
			ServerBullet bullet=(Bullets.Exists(up.BulletID)?Bullets[up.BulletID]:null);

			if(bullet!=null)
			{
				if(bullet.Owner!=sender.UniqueID)
					throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to update a bullet owned by client '"+bullet.Owner+"'.");
			}
			else
				checkImpactSource(sender,up.BulletID.Tank,up.SourcePlayer);

			updateTankImpact(bullet,up.BulletType,up.BulletID.Tank,up.VictimID,up.SourcePlayer,up.SourceTeam,up.RelativeVictimLoc,up.PowerupFactor);

			sendUpdateExcept(criticalUpdateChannel,sender,
				CriticalUpdateType.TankImpact,
				up);
		}

		private void handleBulletImpactUpdate(BinaryReader stream,Client sender)
		{
			BulletImpactUpdate up=App.Serializer.BinaryDeserialize<BulletImpactUpdate>(stream);

			ServerBullet bullet=(Bullets.Exists(up.BulletID)?Bullets[up.BulletID]:null);

			if(bullet!=null)
			{
				if(bullet.Owner!=sender.UniqueID)
					throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to update a bullet owned by client '"+bullet.Owner+"'.");
			}
			else
				checkImpactSource(sender,up.BulletID.Tank,up.SourcePlayer);

			updateBulletImpact(bullet,up.BulletType,up.BulletID.Tank,up.VictimID,up.SourcePlayer,up.SourceTeam,up.PowerupFactor);

			sendUpdateExcept(criticalUpdateChannel,sender,
				CriticalUpdateType.BulletImpact,
				up);
		}

		private void checkImpactSource(Client sender,int sourceTank,int sourcePlayer)
		{
			// A source tank that no longer exists passes this test, but the source player must
			// exist and belong to the sender.
			if(Tanks.Exists(sourceTank) && Tanks[sourceTank].Owner!=sender.UniqueID)
				throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to report an impact for a tank owned by client '"+Tanks[sourceTank].Owner+"'.");

			if(!Players.Exists(sourcePlayer) || Players[sourcePlayer].Owner!=sender.UniqueID)
				throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to report an impact for player '"+sourcePlayer+"'.");
		}

		/// <summary>
		/// Moves one tank to another team, under the same rules as the clients apply, and passes
		/// the change on to every client.
		/// </summary>
		private void handleTankTeamUpdate(BinaryReader stream,Client sender)
		{
			TankTeamUpdate up=App.Serializer.BinaryDeserialize<TankTeamUpdate>(stream);

			if(Tanks.Exists(up.TankID))
			{
				ServerTank tank=Tanks[up.TankID];

				// With teams locked, a change is allowed only while the tank is on team 0 and the
				// mode permits initial team selection.
				if(Mode.LockTeams && (tank.Team!=0 || Mode.DisallowInitTeamSelect))
					throw new InvalidOperationException("A tank's team cannot be changed since teams are locked.");

				if(tank.Owner!=sender.UniqueID)
					throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to update a tank owned by '"+tank.Owner+"'.");

				if(up.NewTeam<0 || up.NewTeam>=Teams.Count)
					throw new InvalidOperationException("Specified team '"+up.NewTeam+"' is out of range.");

				tank.Team=up.NewTeam;

				// Broadcast to every fully connected client, the sender included, unlike the
				// position and impact relays.
				sendUpdate(criticalUpdateChannel,
					CriticalUpdateType.TankTeam,
					up);
			}
		}

		private void handlePlayerTeamUpdate(BinaryReader stream,Client sender)
		{
			PlayerTeamUpdate up=App.Serializer.BinaryDeserialize<PlayerTeamUpdate>(stream);

			if(Players.Exists(up.PlayerID))
			{
				ServerPlayer player=Players[up.PlayerID];

				// The same lock rule as for tanks, applied to the player's current team.
				if(Mode.LockTeams && (player.Team!=0 || Mode.DisallowInitTeamSelect))
					throw new InvalidOperationException("A player's team cannot be changed since teams are locked.");

				if(player.Owner!=sender.UniqueID)
					throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to update a player owned by '"+player.Owner+"'.");

				if(up.NewTeam<0 || up.NewTeam>=Teams.Count)
					throw new InvalidOperationException("Specified team '"+up.NewTeam+"' is out of range.");

				player.Team=up.NewTeam;

				// Tanks are collected while their teams change so they can be damaged after the
				// broadcast.
				List<ServerTank> tanksOwnedByPlayer=new List<ServerTank>();

				foreach(ServerTank tank in Tanks)
					if(tank.Player==up.PlayerID)
					{
						tank.Team=up.NewTeam;
						tanksOwnedByPlayer.Add(tank);
					}

				sendUpdate(criticalUpdateChannel,
					CriticalUpdateType.PlayerTeam,
					up);

				// Each of the player's tanks then takes damage equal to its health, with source
				// player and team 0 and no kick, after clients already have the new team.
				foreach(ServerTank tank in tanksOwnedByPlayer)
					tank.Damage(tank.Health,0.0,0,0,Vector.Zero);
			}
		}

		private void handlePreferredTankUpdate(BinaryReader stream,Client sender)
		{
			PreferredTankUpdate up=App.Serializer.BinaryDeserialize<PreferredTankUpdate>(stream);

			ServerPlayer player=Players[up.Player];

			// Only the owner may change a player's preferred tank, which
			// IServerGame.GetPreferredTank reads back.
			if(player.Owner!=sender.UniqueID)
				throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to update a player owned by '"+player.Owner+"'.");

			player.PreferredTank=up.TankType;
		}

		private void handleSpawnRequest(BinaryReader stream,Client sender)
		{
			SpawnRequest req=App.Serializer.BinaryDeserialize<SpawnRequest>(stream);

			// Spawn and respawn requests go to the mode with the sender's ID and are not checked
			// here.
			Mode.ReceiveSpawnRequest(sender.UniqueID,req.PlayerID);
		}

		private void handleRespawnRequest(BinaryReader stream,Client sender)
		{
			RespawnRequest req=App.Serializer.BinaryDeserialize<RespawnRequest>(stream);

			Mode.ReceiveRespawnRequest(sender.UniqueID,req.TankID);
		}

		private void handleTankDestructRequest(BinaryReader stream,Client sender)
		{
			TankDestructRequest req=App.Serializer.BinaryDeserialize<TankDestructRequest>(stream);

			if(!Tanks.Exists(req.TankID))
				return;

			ServerTank tank=Tanks[req.TankID];

			if(tank.Owner!=sender.UniqueID)
				throw new InvalidOperationException("Client '"+sender.UniqueID+"' does not have permission to destruct a tank owned by '"+tank.Owner+"'.");

			// Self-destruct is refused only when the tank has full health and ammo, is not on team
			// 0 in a team game, and another tank lies within SelfDestructCheckRadius: any tank
			// without teams, or one on a different nonzero team. Example: a full team 1 tank near
			// a team 2 tank survives; near only team 1 or team 0 tanks it dies.
			bool kill=true;

			if(Teams.Count==0 || tank.Team!=0)
				if(tank.Health>=tank.Rules.Combat.MaxHealth && tank.Ammo>=tank.Rules.Combat.MaxAmmo)
				{
					// The requesting tank is excluded from the search by its ID.
					IEnumerable<Tank> nearbyTanks=Tanks.FindIntersectsWith(new Circle(tank.Location,Rules.General.SelfDestructCheckRadius),tank.UniqueID);

					if(!nearbyTanks.IsEmpty())
					{
						if(Teams.Count>0)
						{
							foreach(ServerTank otherTank in nearbyTanks)
								if(otherTank.Team!=0 && otherTank.Team!=tank.Team)
									kill=false;
						}
						else
							kill=false;
					}
				}
				else
					kill=false;

			if(kill)
				tank.Damage(tank.Health,0.0,0,0,Vector.Zero);
		}

		protected override bool updateTankImpact(Bullet bullet,BulletType type,int sourceTank,int victimID,int sourcePlayer,int sourceTeam,Direction relativeVictimLoc,double powerupFactor)
		{
			// Server damage runs only when the base class accepts the impact, and a bullet that is
			// not SelfLethal hitting its own source tank counts as handled without damage.
			if(base.updateTankImpact(bullet,type,sourceTank,victimID,sourcePlayer,sourceTeam,relativeVictimLoc,powerupFactor))
			{
				BulletRules bulletRules		=Rules.Tanks[type.TankType].Turrets[type.Turret].Bullet;

				if(!bulletRules.SelfLethal && sourceTank==victimID)
					return true;

				ServerTank victim			=Tanks[victimID];
				int damage					=CalcTankDamage(victim,bulletRules,relativeVictimLoc,powerupFactor,victim.ArmorFactor);
				damage						=Mode.ModifyDamage(damage,victimID,sourceTank,sourcePlayer,sourceTeam);

				// Kick points away from the hit side, scaled by
				// sqrt(powerupFactor)/sqrt(ArmorFactor): Kick 10 with powerup 4 and armor 1 gives
				// 20, and armor 4 halves that to 10.
				Vector kickSpeed			=-Vector.FromAngle(victim.GetAbsoluteDirection(relativeVictimLoc))*bulletRules.Kick;
				kickSpeed					=kickSpeed*Math.Sqrt(powerupFactor)/Math.Sqrt(victim.ArmorFactor);

				victim.Damage(damage,CalcTankGoo(victim,bulletRules,relativeVictimLoc,powerupFactor,victim.ArmorFactor),sourcePlayer,sourceTeam,kickSpeed);

				// The blast centre sits on the victim's rim, Radius from its centre, on the side
				// that was hit.
				Vector blastLoc=victim.Location+Vector.FromAngle(victim.GetAbsoluteDirection(relativeVictimLoc))*victim.Position.Radius;

				// The victim, already damaged directly, is excluded from the area pass, as is the
				// source tank unless the bullet is SelfLethal; excluded tanks still get kick.
				ApplyAreaDamage(bulletRules,blastLoc,powerupFactor,victim.UniqueID,(bulletRules.SelfLethal?null:(int?)sourceTank),sourceTank,sourcePlayer,sourceTeam);

				return true;
			}

			return false;
		}

		protected override bool updateBulletImpact(Bullet bullet,BulletType type,int sourceTank,BulletID victimID,int sourcePlayer,int sourceTeam,double powerupFactor)
		{
			if(base.updateBulletImpact(bullet,type,sourceTank,victimID,sourcePlayer,sourceTeam,powerupFactor))
			{
				BulletRules bulletRules		=Rules.Tanks[type.TankType].Turrets[type.Turret].Bullet;
				// The blast centre is the struck bullet's location; no tank is hit directly, so
				// only the source tank may be excluded.
				Vector impactLoc			=Bullets[victimID].Location;

				ApplyAreaDamage(bulletRules,impactLoc,powerupFactor,null,(bulletRules.SelfLethal?null:(int?)sourceTank),sourceTank,sourcePlayer,sourceTeam);

				return true;
			}

			return false;
		}
		
		private void handleTurretUpdates()
		{
			// Drains every queued aim message each update; unknown tanks are ignored, and an
			// update for another client's tank throws.
			while(turretUpdateChannel.QueuedMessageCount>0)
			{
				ReceivedMulticastMessage mess=turretUpdateChannel.DequeueMulticastMessage();

				TankTurretUpdate up=(TankTurretUpdate)App.Serializer.BinaryDeserialize(mess.Data,typeof(TankTurretUpdate));

				if(Tanks.Exists(up.TankID))
				{
					ServerTank tank=Tanks[up.TankID];

					if(tank.Owner!=mess.SourceClient.UniqueID)
						throw new InvalidOperationException("Client '"+mess.SourceClient.UniqueID+"' does not have permission to update a tank owned by client '"+tank.Owner+"'.");

					tank.SetNewAimLoc(up.AimLoc,up.InterpolateInterval);

					sendUpdateExcept(turretUpdateChannel,mess.SourceClient,
						up);
				}
			}
		}

		private void dropAllTanks(Client client)
		{
			// IDs are collected first so that Destroy does not change Tanks while it is being
			// enumerated.
			List<int> toDrop			=new List<int>();

			foreach(ServerTank tank in Tanks)
				if(tank.Owner==client.UniqueID)
					toDrop.Add(tank.UniqueID);

			foreach(int key in toDrop)
				Tanks.Destroy(key);
		}

		private void respawnDoodads()
		{
			// A respawn fires on the call where Countdown is 1 and is otherwise decremented: a
			// delay of 3 becomes 2, then 1, and respawns on the third call. Finished entries are
			// removed after the loop because the list is being enumerated.
			List<DoodadRespawn> doodadsToRemove=new List<DoodadRespawn>();

			foreach(DoodadRespawn respawn in doodadRespawns)
				if(respawn.Countdown==1)
				{
					doodadsToRemove.Add(respawn);

					RespawnDoodad(respawn.Doodad);
				}
				else
					respawn.Countdown--;

			foreach(DoodadRespawn respawn in doodadsToRemove)
				doodadRespawns.Remove(respawn);
		}
		
		protected override TankManager getTankManager()
		{
			return Tanks;
		}

		protected override BulletManager getBulletManager()
		{
			return Bullets;
		}

		protected override DoodadManager getDoodadManager()
		{
			return Doodads;
		}

		protected override PlayerManager getPlayerManager()
		{
			return Players;
		}

		protected override TeamManager getTeamManager()
		{
			return Teams;
		}

		protected override RoofManager getRoofManager()
		{
			return Roofs;
		}
		
		private int getNewTankID()
		{
			return nextTankID++;
		}

		private int getNewDoodadID()
		{
			return nextDoodadID++;
		}

		/// <summary>
		/// A lobby refresh is answered by re-announcing the game name; setting Enqueue to false
		/// keeps the message off the channel's queue.
		/// </summary>
		private void onRefreshReceived(object sender,MessageReceivedEventArgs e)
		{
			sendGameStart();

			e.Enqueue=false;
		}

		/// <summary>
		/// Game start and end messages from the lobby are discarded.
		/// </summary>
		private void onGameStatusReceived(object sender,MessageReceivedEventArgs e)
		{
			e.Enqueue=false;
		}

		private void onOpenPortReceived(object sender,MessageReceivedEventArgs e)
		{
			e.Enqueue=false;

			// The message holds an IP address string followed by a 32-bit port, read with
			// BinaryReader.
			BinaryReader stream	=new BinaryReader(new MemoryStream(e.Data));
			IPAddress ip		=IPAddress.Parse(stream.ReadString());
			int port			=stream.ReadInt32();
			IPEndPoint endpoint	=new IPEndPoint(ip,port);

			// Resend message of empty length periodically til connection is established

			Thread t=new Thread(delegate() {
				// Runs on its own thread, so the five sends one second apart do not block the
				// event handler.
				for(int i=0;i<5;i++)
				{
					App.GetNetworkMessenger().SendEmptyMessage(endpoint);

					Thread.Sleep(1000);
				}
			});

			t.Start();
		}

		/// <summary>
		/// Checks in order: the leading Int32 must equal Constants.GameplayVersionHash, the
		/// JoinRequest's RulesHash must match the loaded assets, the human count must be under
		/// Mode.PlayerLimit (0 means no limit), and the name must be unused. Each failure returns a
		/// JoinDeny with its cause.
		/// </summary>
		private void onConnectionRequested(object sender,ConnectionRequestEventArgs e)
		{
			BinaryReader stream	=new BinaryReader(new MemoryStream(e.Data));
			int exeVersionInt	=stream.ReadInt32();

			if(exeVersionInt==Constants.GameplayVersionHash)
			{
				JoinRequest req	=App.Serializer.BinaryDeserialize<JoinRequest>(stream);

				if(req.RulesHash==App.Assets.RulesHash)
					if(Mode.PlayerLimit==0 || Players.GetHumanCount()<Mode.PlayerLimit)
						if(!Players.ExistsNamed(req.PlayerName))
						{
							// Acceptance starts the client at ReceivingMap and keeps its request
							// for handleInitRequest.
							connectionStatuses[e.Client.UniqueID]	=ClientConnectionStatus.ReceivingMap;
							joinRequests[e.Client.UniqueID]			=req;

							e.Accept								=true;
							e.Priority								=0;

							return;
						}
						else
						{
							e.ReturnMessage=App.Serializer.BinarySerialize(new JoinDeny(JoinDenyCause.DuplicatePlayerName,"",""));
							e.Accept=false;
							e.Priority=0;
							return;
						}
					else
					{
						e.ReturnMessage=App.Serializer.BinarySerialize(new JoinDeny(JoinDenyCause.TooManyPlayers,Mode.PlayerLimit.ToString(),""));
						e.Accept=false;
						e.Priority=0;
						return;
					}
				else
				{
					e.ReturnMessage=App.Serializer.BinarySerialize(new JoinDeny(JoinDenyCause.IncompatibleRules,"",""));
					e.Accept=false;
					e.Priority=0;
					return;
				}
			}
			else
			{
				e.ReturnMessage=App.Serializer.BinarySerialize(new JoinDeny(JoinDenyCause.IncompatibleExeVersion,"0.10.7",""));
				e.Accept=false;
				e.Priority=0;
				return;
			}
		}

		private void onClientDisconnected(object sender,ClientEventArgs<Client> e)
		{
			// A client's player ID equals its client ID, as set in handleInitRequest; the client's
			// tanks are destroyed before its player leaves.
			if(Players.Exists(e.Client.UniqueID))
			{
				dropAllTanks(e.Client);

				Players.Leave(e.Client.UniqueID);
			}
		}

		/// <summary>
		/// One pending respawn: the doodad to copy and the number of updates left.
		/// </summary>
		private class DoodadRespawn
		{
			public readonly ServerDoodad Doodad;
			public int Countdown;

			public DoodadRespawn(ServerDoodad doodad,int countdown)
			{
				Doodad		=doodad;
				Countdown	=countdown;
			}
		}
	}
}
