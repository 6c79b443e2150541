/*
 * Runs the client side of a networked tank match: it owns the client managers for tanks, bullets,
 * doodads, players, teams, effects and roofs, reads server updates from three channels, turns
 * keyboard and mouse state into tank input, and draws the world, HUD, minimap and overlays. Each
 * tick, update() applies local input, drains the critical and turret queues, runs the mode and
 * then moves the camera. A critical message whose tank or bullet is not known yet is held back for
 * one call. input() latches fire clicks and chat keys between updates. draw() reads the camera
 * through interpolators that update() refills, so drawing between updates blends the camera.
 * Outgoing messages go through sendUpdate onto the critical or turret channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Network;
using Halfling.Timing;
using TankyTank.Modes;
using TankyTank.Game.Bullets;
using TankyTank.Game.Tanks;
using TankyTank.Game.Hud;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;
using TankyTank.Game.Effects;
using TankyTank.Game.Roofs;
using Halfling.Interpolation;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Cursors;
using Halfling.Input;
using Halfling.Audio;
using Matrix = Halfling.Geometry.Dim3.Matrix;

namespace TankyTank.Game
{
	/// <summary>
	/// Implements IClientGame so modes can draw, play sounds and read input, and IParent so the
	/// shared chat box can be parented to the game itself.
	/// </summary>
	class ClientGame : Game, IClientGame, IParent
	{
		#region Fields (60) 

		/// <summary>
		/// Connection to the server; channels 9, 10 and 11 are opened on it in the constructor and
		/// closed again in EndGame.
		/// </summary>
		public readonly Client Server;
		public readonly ClientTankManager Tanks;
		public readonly ClientBulletManager Bullets;
		public readonly ClientDoodadManager Doodads;
		public readonly ClientPlayerManager Players;
		public readonly TeamManager Teams;
		public readonly EffectManager Effects;
		public readonly ClientRoofManager Roofs;
		public readonly MessageDisplay Messages;
		public readonly SpriteRenderer SpriteRenderer;
		/// <summary>
		/// Game mode for this client; it gets StartGame once in the constructor, then Update, its
		/// drawing calls and any server mode messages.
		/// </summary>
		public readonly IClientMode Mode;
		public readonly string ModeName;
		/// <summary>
		/// Scroll speed per unit of delta time; ScrollView multiplies it by GetDeltaTime each call,
		/// for keys and screen edges alike.
		/// </summary>
		private const double xScrollSpeed = 8.0;
		private const double yScrollSpeed = 8.0;
		/// <summary>
		/// Ordered channel 9, carrying every update type except turret aim and chat, in both
		/// directions, each message tagged with a CriticalUpdateType.
		/// </summary>
		private readonly ClientChannel criticalUpdateChannel;
		/// <summary>
		/// Raw bytes of one received critical message whose tank or bullet was missing;
		/// handleUpdates retries it first on its next call and dequeues nothing more until it is
		/// resolved.
		/// </summary>
		private byte[] delayedUpdate = null;
		private readonly ClientChannel turretUpdateChannel;
		private readonly ClientChannel chatChannel;
		/// <summary>
		/// Local copy of the preferred tank type; the PreferredTank setter sends the server an
		/// update only when the value changes.
		/// </summary>
		private int preferredTank;
		/// <summary>
		/// Raw camera state advanced by update() and ScrollView; the world is drawn around the
		/// interpolated fields below, while the minimap view rectangle reads curViewLoc directly.
		/// </summary>
		private Vector curViewVel;
		private Vector curViewLoc;
		private Angle curViewRotVel;
		private Direction curViewRot;
		/// <summary>
		/// Zoom scale that getViewSize blends over one second when the target scale changes; an
		/// EndValue of zero marks it as not yet set.
		/// </summary>
		private TerpVector2D interpolatedViewScale;
		private TerpVector2D interpolatedViewLoc;
		private TerpDirection interpolatedViewRot;
		/// <summary>
		/// True while a left-button drag that began on the minimap moves the view; the drag keeps
		/// going after the cursor leaves the minimap.
		/// </summary>
		private bool minimapScrolling;
		/// <summary>
		/// Scroll latches: set only on a fresh key press and cleared once the key is up, so a key
		/// already held when spectating begins does not scroll until pressed again.
		/// </summary>
		private bool scrollingLeft;
		private bool scrollingRight;
		private bool scrollingUp;
		private bool scrollingDown;
		/// <summary>
		/// Fire clicks OR-ed in by input() and consumed then cleared by setNewInput(), so a press
		/// that starts and ends between two updates still fires once.
		/// </summary>
		private bool fireMouseLeft;
		private bool fireMouseRight;
		/// <summary>
		/// While true the chat box is drawn and takes input, WASD stops driving the tank and
		/// keyboard zoom is ignored.
		/// </summary>
		private bool showChat;
		private InputButton chat;
		private Label scoreText;
		/// <summary>
		/// Interval handed to GetDeltaTime when scaling scroll speed.
		/// </summary>
		private static readonly Halfling.Timing.Time deltaInterval = new Halfling.Timing.Time(.01);
		/// <summary>
		/// Clock time when the infoboard started showing; it stays up for InfoboardDuration
		/// seconds, and input() moves this value into the past to dismiss it early.
		/// </summary>
		private Time _infoboardStartTime;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Builds the client managers, opens the channels, attaches the shared GUI widgets, loads
		/// the initial entities, finds the local player's tank and starts the mode, then decides
		/// how a player without a tank gets one.
		/// </summary>
		public ClientGame(App app, Runner runner, Messenger messenger, Client server, RulesContents rules, Map map, string mapFile, TankInit[] tanks, BulletInit[] bullets, DoodadInit[] doodads, PlayerInit[] players, TeamInit[] teams, int playerID, int preferredTank, Time startTime, IClientMode gameMode, string modeName, byte[] modeInitData)
			: base(app, runner, messenger, rules, map, mapFile, startTime)
		{
			Server = server;
			Tanks = new ClientTankManager(this);
			Bullets = new ClientBulletManager(this);
			Doodads = new ClientDoodadManager(this);
			Players = new ClientPlayerManager(this);
			Teams = new TeamManager(this, teams);
			Effects = new EffectManager(this);
			Roofs = new ClientRoofManager(this, map.Roofs);
			Messages = new MessageDisplay(this);
			SpriteRenderer = new SpriteRenderer(app);
			this.preferredTank = preferredTank;

			// Channel 9 may already be open on this connection, so it is reused instead of being
			// opened a second time.
			if (server.IsChannelOpen(9))
				criticalUpdateChannel = server[9];
			else
				criticalUpdateChannel = server.OpenChannel(9, TransmitMode.Ordered, 100);

			turretUpdateChannel = server.OpenChannel(10, TransmitMode.Latest, 50);
			chatChannel = server.OpenChannel(11, TransmitMode.Ordered, int.MinValue);

			server.Disconnected += onServerDisconnected;
			chatChannel.MessageReceived += onChatReceived;

			// The chat and score widgets are shared assets; clearing SettableParent first detaches
			// them from any earlier parent before this game becomes their parent.
			chat = App.Assets.GameChat;
			chat.SettableParent = null;
			chat.SettableParent = this;
			chat.Text = "";

			scoreText = App.Assets.GameScoreText;
			scoreText.SettableParent = null;
			scoreText.SettableParent = this;

			// Powerup indicators start cleared; draw() refreshes them every frame from the user
			// tank.
			App.Assets.PowerupBox.SetPowerupStatus(this, 0, 0, 0, 0);

			Players.AddRange(players);
			PlayerID = playerID;
			Tanks.AddRange(tanks);
			Bullets.AddRange(bullets);
			Doodads.AddRange(doodads);

			UserTank = null;

			// Finds the tank owned by this client and snaps the camera to it. The rotation is the
			// negated chassis rotation minus a right angle, the same formula update() uses, and
			// Reset makes the interpolators start at these values.
			foreach (ClientTank tank in Tanks)
			{
				if (tank.Owner == Owner)
				{
					UserTank = tank;
					curViewVel = UserTank.Velocity;
					curViewLoc = UserTank.InterpolatedLocation;
					curViewRotVel = UserTank.RotVelocity;
					curViewRot = -UserTank.InterpolatedChassisRot - Angle.RightAngleRadians;
					interpolatedViewLoc.Reset(curViewLoc);
					interpolatedViewRot.Reset(curViewRot);
					
					Effects.CreateTankSpawn(UserTank);
				}
			}

			App.Assets.InfoBox.Visible = false;
			// The info box is a shared asset; Dispose removes this handler again.
			App.Assets.InfoBox.OkayClicked += onInfoBoxOkayClicked;

			Mode = gameMode;
			ModeName = modeName;
			Mode.StartGame(this, modeInitData);

			app.Assets.Scoreboard.Game = this;

			app.Assets.Infoboard.Game = this;

			app.Assets.SelectTankPopup.NewGame(this);

			app.Assets.Scoreboard.NewGame(this);
			app.Assets.Infoboard.NewGame(this);

			// No owned tank: the camera sits unrotated at the map centre. If the mode allows
			// spawning, a random-tank mode requests a spawn at once when there are no teams, team
			// picking is disallowed, or the player already has a locked team, and otherwise opens
			// the popup to choose a team; other modes open the popup to choose a tank.
			if (UserTank == null)
			{
				curViewVel = Vector.Zero;
				curViewLoc = map.BoundingRect.Center;
				curViewRot = 0.0;
				curViewRotVel = 0.0;
				interpolatedViewLoc.Reset(curViewLoc);
				interpolatedViewRot.Reset(curViewRot);

				if (Mode.CanSpawn)
				{
					if (Mode.ForceRandomTanks)
					{
						if (Teams.Count == 0 || Mode.DisallowInitTeamSelect ||
							(Players[playerID].Team != 0 && Mode.LockTeams))
						{
							// choose a tank randomly
							SendSpawnRequest(new SpawnRequest(playerID));
						}
						else
							// make player select a team
							app.Assets.SelectTankPopup.Unhide();
					}
					else
						// allow player to select a tank
						app.Assets.SelectTankPopup.Unhide();
				}
			}

			// -1 means no automatic spawn is pending; update() acts only when the count is exactly
			// 0.
			AutoSpawnCountdown = -1;

			// Poll the clock so the infoboard timer starts from the current time.
			App.Clock.Poll();
			_infoboardStartTime = App.Clock.Time;
		}

		#endregion Constructors 

		#region Methods (89) 

		// Public Methods (31) 

		public Vector CursorWorldLoc
		{
			// Cursor position in map coordinates, recomputed by centerView each draw; setNewInput
			// aims the user tank at it.
			get;
			private set;
		}

		/// <summary>
		/// The tank this client controls, or null while dead or spectating; set by the constructor
		/// or a spawn update and cleared by ClearUserTank.
		/// </summary>
		public ClientTank UserTank
		{
			get;
			private set;
		}

		/// <summary>
		/// Clock time of the last ClearUserTank; input() waits half a second after it before
		/// allowing free scrolling.
		/// </summary>
		public Time UserDeathTime
		{
			get;
			private set;
		}

		public string PlayerName
		{
			get { return Players[PlayerID].PrintedName; }
		}

		public int PreferredTank
		{
			get { return preferredTank; }
			set
			{
				// Only a real change is sent to the server.
				if (preferredTank != value)
				{
					preferredTank = value;
					SendPreferredTankUpdate(new PreferredTankUpdate(PlayerID, value));
				}
			}
		}

		public int PlayerID
		{
			get;
			private set;
		}

		public Vector CurViewLoc
		{
			// Camera location blended by the interpolator at the current clock time; the world is
			// drawn around this, not around curViewLoc.
			get { return interpolatedViewLoc.Interpolate(App.Clock.Time); }
		}

		public Direction CurViewRot
		{
			get { return interpolatedViewRot.Interpolate(App.Clock.Time); }
		}

		/// <summary>
		/// Update ticks left before an automatic spawn request; set from outside, decremented on
		/// every update, and acted on only at 0.
		/// </summary>
		public int AutoSpawnCountdown
		{
			get;
			set;
		}

		public Rect GameScreenRect
		{
			// World rectangle visible on screen, captured at the end of centerView and passed to
			// Map.AddSprites.
			get;
			private set;
		}

		/// <summary>
		/// Called when the user tank is lost; the recorded time delays free scrolling.
		/// </summary>
		public void ClearUserTank()
		{
			UserTank = null;
			UserDeathTime = App.Clock.Time;
		}

		/// <summary>
		/// Draws a tank's floating bars with the tank bar rules at depth .65, using the caller's
		/// offset and alpha.
		/// </summary>
		public void DrawTankBars(ClientTank tank, Vector offset, byte alpha)
		{
			drawBars(tank, offset, alpha, .65f, Rules.Hud.TankHealth, Rules.Hud.TankAmmo, Rules.Hud.TankReloadPrimary, Rules.Hud.TankReloadSecondary);
		}

		/// <summary>
		/// Closes each open channel, then disconnects; each step checks state first, so Dispose can
		/// call it again after an earlier call.
		/// </summary>
		public void EndGame()
		{
			if (criticalUpdateChannel.IsOpen)
				criticalUpdateChannel.Close();
			if (turretUpdateChannel.IsOpen)
				turretUpdateChannel.Close();
			if (chatChannel.IsOpen)
				chatChannel.Close();
			if (Server.IsConnected)
				Server.Disconnect();
		}

		/// <summary>
		/// Tears down the network first, stops effect sounds, detaches the shared chat and score
		/// widgets, and unsubscribes from the shared info box so later clicks do not reach this
		/// game's mode.
		/// </summary>
		public override void Dispose()
		{
			EndGame();

			Effects.StopSounds();

			chat.SettableParent = null;
			scoreText.SettableParent = null;

			App.Assets.InfoBox.OkayClicked -= onInfoBoxOkayClicked;

			base.Dispose();
		}

		/// <summary>
		/// Sends an opaque payload to the server side of the mode, tagged ModeMessage on the
		/// critical channel.
		/// </summary>
		public void MessageServerMode(byte[] message)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.ModeMessage, message);
		}

		/// <summary>
		/// Free camera for spectators. Arrow/WASD latches, and in full screen the screen edges,
		/// each add speed times delta to an offset. With RotateView on, the offset is turned by the
		/// view rotation so it follows the screen. A left press or drag on the minimap then jumps
		/// the camera to the matching map point. The location is then clamped to the map.
		/// </summary>
		public void ScrollView()
		{
			// Delta time measured against deltaInterval; for example a delta of 2 gives 16 units
			// of scroll per call on each held axis.
			double time = App.Controller.GetDeltaTime(deltaInterval);

			if ((App.Keyboard.KeyWasPressed(Key.A) || App.Keyboard.KeyWasPressed(Key.LeftArrow)))
				scrollingLeft = true;
			if ((App.Keyboard.KeyWasPressed(Key.D) || App.Keyboard.KeyWasPressed(Key.RightArrow)))
				scrollingRight = true;
			if ((App.Keyboard.KeyWasPressed(Key.W) || App.Keyboard.KeyWasPressed(Key.UpArrow)))
				scrollingUp = true;
			if ((App.Keyboard.KeyWasPressed(Key.S) || App.Keyboard.KeyWasPressed(Key.DownArrow)))
				scrollingDown = true;

			Vector offVel = new Vector();
			if (scrollingLeft)
			{
				if (App.Keyboard.KeyIsDown(Key.A) || App.Keyboard.KeyIsDown(Key.LeftArrow))
					offVel.X -= (xScrollSpeed * time);
				else
					scrollingLeft = false;
			}
			if (scrollingRight)
			{
				if (App.Keyboard.KeyIsDown(Key.D) || App.Keyboard.KeyIsDown(Key.RightArrow))
					offVel.X += (xScrollSpeed * time);
				else
					scrollingRight = false;
			}
			if (scrollingUp)
			{
				if (App.Keyboard.KeyIsDown(Key.W) || App.Keyboard.KeyIsDown(Key.UpArrow))
					offVel.Y -= (yScrollSpeed * time);
				else
					scrollingUp = false;
			}
			if (scrollingDown)
			{
				if (App.Keyboard.KeyIsDown(Key.S) || App.Keyboard.KeyIsDown(Key.DownArrow))
					offVel.Y += (yScrollSpeed * time);
				else
					scrollingDown = false;
			}

			// Edge scrolling applies only outside windowed mode; the tests use the first and last
			// pixel, 0 and Width-1 or Height-1.
			if (!App.Display.Windowed)
			{
				if (App.Mouse.Location.X <= 0)
					offVel.X -= (xScrollSpeed * time);
				if (App.Mouse.Location.X >= App.Display.ScreenSize.Width - 1)
					offVel.X += (xScrollSpeed * time);
				if (App.Mouse.Location.Y <= 0)
					offVel.Y -= (yScrollSpeed * time);
				if (App.Mouse.Location.Y >= App.Display.ScreenSize.Height - 1)
					offVel.Y += (yScrollSpeed * time);
			}

			if (App.Settings.RotateView)
				offVel = offVel.Rotate(CurViewRot);

			curViewLoc = curViewLoc + offVel;

			Rect minimapRect = getMinimapRect();
			Vector minimapLoc = App.Mouse.Location;

			// A drag keeps working outside the minimap while minimapScrolling is set and the
			// button stays down.
			if (minimapRect.Contains(minimapLoc) || minimapScrolling)
			{
				if (App.Mouse.ButtonWasPressed(MouseButton.Left) ||
					(minimapScrolling && App.Mouse.ButtonIsDown(MouseButton.Left)))
				{
					// Maps the cursor's fraction across the minimap to map pixels; for example a
					// click 30 px into a 150 px wide minimap on a 3000 px map gives X = 600.
					curViewLoc.X = ((minimapLoc.X - minimapRect.Left) / minimapRect.Width) * Map.PixelSize.X;
					curViewLoc.Y = ((minimapLoc.Y - minimapRect.Top) / minimapRect.Height) * Map.PixelSize.Y;
					minimapScrolling = true;
				}
				else
				{
					minimapScrolling = false;
				}
			}
			else if (!App.Mouse.ButtonIsDown(MouseButton.Left))
			{
				minimapScrolling = false;
			}

			// Clamps each axis to the range 0 to PixelSize.
			curViewLoc.X = Math.Max(curViewLoc.X, 0.0);
			curViewLoc.X = Math.Min(curViewLoc.X, Map.PixelSize.X);
			curViewLoc.Y = Math.Max(curViewLoc.Y, 0.0);
			curViewLoc.Y = Math.Min(curViewLoc.Y, Map.PixelSize.Y);
		}

		/// <summary>
		/// Each outgoing update is tagged with its CriticalUpdateType and sent on the ordered
		/// critical channel; turret aim alone goes untagged on the turret channel, which
		/// handleTurretUpdates reads as bare TankTurretUpdate messages.
		/// </summary>
		public override void SendTankPositionUpdate(TankPosUpdate up)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.TankPosition, up);
		}

		public override void SendTankTurretUpdate(TankTurretUpdate up)
		{
			sendUpdate(turretUpdateChannel, up);
		}

		public override void SendBulletPositionUpdate(BulletPosUpdate up)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.BulletPosition, up);
		}

		public override void SendTankImpactUpdate(TankImpactUpdate up)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.TankImpact, up);
		}

		public override void SendBulletImpactUpdate(BulletImpactUpdate up)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.BulletImpact, up);
		}

		public void SendPreferredTankUpdate(PreferredTankUpdate up)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.PreferredTank, up);
		}

		public void SendSpawnRequest(SpawnRequest sr)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.SpawnRequest, sr);
		}

		public void SendRespawnRequest(RespawnRequest rr)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.RespawnRequest, rr);
		}

		public void SendTankTeamUpdate(TankTeamUpdate ttu)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.TankTeam, ttu);
		}

		public void SendPlayerTeamUpdate(PlayerTeamUpdate ptu)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.PlayerTeam, ptu);
		}

		public void SendTankDestructRequest(TankDestructRequest tdr)
		{
			sendUpdate(criticalUpdateChannel, CriticalUpdateType.TankDestructRequest, tdr);
		}

		/// <summary>
		/// Chat goes on its own channel as a serialized string and is also shown locally straight
		/// away.
		/// </summary>
		public void SendChatMessage(string message)
		{
			chatChannel.SendMessage(App.Serializer.BinarySerialize(message));
			Messages.ShowChatMessage(message);
		}

		// Public Methods (10) 

		#region IClientGame Members

		ITank IClientGame.UserTank
		{
			get { return UserTank; }
		}

		IPlayer IClientGame.UserPlayer
		{
			get { return Players[PlayerID]; }
		}

		void IClientGame.AddSprite(Quad quad, ISprite sprite, DepthLevel depth)
		{
			SpriteRenderer.Add(quad, sprite, depth);
		}

		void IClientGame.AddSprite(Tri tri, ISprite sprite, DepthLevel depth)
		{
			SpriteRenderer.Add(tri, sprite, depth);
		}

		void IClientGame.AddSprite(RenderDelegate del, DepthLevel depth)
		{
			SpriteRenderer.Add(del, depth);
		}

		void IClientGame.Draw(ref Quad quad, ISprite sprite)
		{
			App.Display.State.SetTo(sprite);
			App.Display.Draw(ref quad);
		}

		void IClientGame.Draw(ref Tri tri, ISprite sprite)
		{
			App.Display.State.SetTo(sprite);
			App.Display.Draw(ref tri);
		}

		/// <summary>
		/// Places a sprite at a game location on the minimap with the same
		/// scale-then-rotate-about-centre mapping as drawMinimap, and adds the minimap rotation to
		/// its heading; with no direction the heading is just 0.
		/// </summary>
		void IClientGame.DrawOnMinimap(ISprite sprite, Vector gameLoc, Direction? gameDir)
		{
			// X/Y stuff
			Rect mmRect = getMinimapRect();
			Direction minimapRot = getMinimapRot();

			Vector loc = new Vector(mmRect.Left + ((gameLoc.X / Map.PixelSize.X) * mmRect.Width),
									mmRect.Top + ((gameLoc.Y / Map.PixelSize.Y) * mmRect.Height));
			loc = loc.RotateAround(mmRect.Center, minimapRot);

			Rect drawRect = new Rect() { Size = sprite.Size, Center = loc };

			App.Display.State.SetTo(sprite);
			Quad q = new Quad(drawRect, 0, 0, 0, (gameDir.HasValue) ? gameDir.Value + minimapRot : (Direction)0, new Vector(.5, .5), sprite.Color, sprite.Source, sprite.Source2);
			App.Display.Draw(ref q);
		}

		void IClientGame.CreateFloatingText(string text, Vector loc, IntColor color)
		{
			Effects.CreateFloatingText(text, loc, color);
		}

		void IClientGame.ShowMessage(string message, System.Drawing.Color color)
		{
			Messages.ShowModeMessage(message, color);
		}

		SoundInstance IClientGame.PlaySound(IEffect effect, bool isSpeech)
		{
			// Volume is the effect's own volume times the speech or effects setting factor; the
			// instance is registered with Effects, whose StopSounds runs in Dispose.
			double volume = (isSpeech) ? Constants.GetVolumeFactor(App.Settings.SpeechVolume) : Constants.GetVolumeFactor(App.Settings.SfxVolume);
			SoundInstance si = App.Squawker.Play(effect.Sound, effect.Volume * volume, effect.Speed, false);
			Effects.AddSoundInstance(si);
			return si;
		}

		bool IClientGame.InfoBoxVisible
		{
			// The info box accessors pass straight through to the shared asset so modes can drive
			// it.
			get { return App.Assets.InfoBox.Visible; }
			set { App.Assets.InfoBox.Visible = value; }
		}

		string IClientGame.InfoBoxText
		{
			get { return App.Assets.InfoBox.Text; }
			set { App.Assets.InfoBox.Text = value; }
		}

		bool IClientGame.InfoBoxOkayVisible
		{
			get { return App.Assets.InfoBox.OkayVisible; }
			set { App.Assets.InfoBox.OkayVisible = value; }
		}

		string IClientGame.InfoBoxOkayText
		{
			get { return App.Assets.InfoBox.OkayText; }
			set { App.Assets.InfoBox.OkayText = value; }
		}

		#endregion

		// Protected Methods (2) 

		protected override IMode getMode()
		{
			return Mode;
		}

		// Private Methods (47) 

		#region IClientGame Members


		Rect IClientGame.GetMinimapRect()
		{
			return getMinimapRect();
		}

		Rect IClientGame.GetHealthRect()
		{
			// Rectangles of the user's HUD bars for modes, placed from the background sprite and
			// its offset.
			return getHudBarRect(Rules.Hud.Health);
		}

		Rect IClientGame.GetAmmoRect()
		{
			return getHudBarRect(Rules.Hud.Ammo);
		}

		Rect IClientGame.GetPrimaryReloadRect()
		{
			return getHudBarRect(Rules.Hud.ReloadPrimary);
		}

		Rect IClientGame.GetSecondaryReloadRect()
		{
			return getHudBarRect(Rules.Hud.ReloadSecondary);
		}

		Rect IClientGame.GetScoreTextRect()
		{
			return scoreText.AbsolutePosition;
		}

		bool IClientGame.KeyLeftDown
		{
			// Movement keys accept WASD or arrows; unlike setNewInput, these ignore whether chat
			// is open.
			get { return App.Keyboard.KeyIsDown(Key.A) || App.Keyboard.KeyIsDown(Key.LeftArrow); }
		}

		bool IClientGame.KeyRightDown
		{
			get { return App.Keyboard.KeyIsDown(Key.D) || App.Keyboard.KeyIsDown(Key.RightArrow); }
		}

		bool IClientGame.KeyForwardDown
		{
			get { return App.Keyboard.KeyIsDown(Key.W) || App.Keyboard.KeyIsDown(Key.UpArrow); }
		}

		bool IClientGame.KeyReverseDown
		{
			get { return App.Keyboard.KeyIsDown(Key.S) || App.Keyboard.KeyIsDown(Key.DownArrow); }
		}

		bool IClientGame.ButtonPrimaryDown
		{
			get { return App.Mouse.ButtonIsDown(MouseButton.Left); }
		}

		bool IClientGame.ButtonSecondaryDown
		{
			get { return App.Mouse.ButtonIsDown(MouseButton.Right); }
		}

		Vector IClientGame.CursorScreenLoc
		{
			get { return App.Mouse.Location; }
		}

		#endregion

		/// <summary>
		/// Stretches the chat box across the bottom of the screen at its own height; called before
		/// both drawing and input so both use the same rectangle.
		/// </summary>
		private void setChatPos()
		{
			IntRect chatpos = new IntRect(0,
				App.Display.ScreenSize.Height - chat.Size.Height,
				App.Display.ScreenSize.Width,
				chat.Size.Height);

			chat.Position = chatpos;
		}

		/// <summary>
		/// Draws in layers. World sprites go through the centred view. Then, in screen space, come
		/// the HUD, score, minimap, powerup box, info box, mode UI and messages. After those comes
		/// one overlay chosen by priority, and chat last on top.
		/// </summary>
		protected override void draw()
		{
			base.draw();

			if (Runner.IsEnded)
			{
				// After the game ends, the interpolators are collapsed to zero-length ranges
				// holding the raw camera values, so drawing follows curViewLoc and curViewRot
				// directly.
				interpolatedViewLoc.SetValue(Time.Zero, curViewLoc, Time.Zero);
				interpolatedViewRot.SetValue(Time.Zero, curViewRot, Time.Zero);
			}

			// Each manager queues its world sprites into SpriteRenderer and RenderAndClear draws
			// them inside the pushed state, so centerView's transforms are undone before the HUD.
			using (App.Display.PushState())
			{
				// centerView must come first: it sets GameScreenRect, which the map uses on the
				// next line.
				centerView();

				Map.AddSprites(SpriteRenderer, GameScreenRect);
				Roofs.AddSprites();
				Doodads.AddSprites();
				Tanks.AddSprites();
				Bullets.AddSprites();
				Mode.AddSprites();
				Effects.AddSprites();

				SpriteRenderer.RenderAndClear();
			}

			drawHud();

			drawScoreText();

			drawMinimap();

			// powerup box
			App.Assets.PowerupBox.DoPosition(App.Display);
			if (UserTank != null)
			{
				App.Assets.PowerupBox.SetPowerupStatus(this, UserTank.SpeedyUntil, UserTank.InvisibleUntil, UserTank.PowerfulUntil, UserTank.ArmoredUntil);
			}
			else
			{
				App.Assets.PowerupBox.SetPowerupStatus(this, 0, 0, 0, 0);
			}
			App.Assets.PowerupBox.Draw(App.Display, App.Clock);

			// infobox
			App.Assets.InfoBox.Draw(App.Display, App.Clock);

			drawModeUI();

			Messages.Draw();

			// Only one overlay per frame: the scoreboard while Tab is held, then the infoboard
			// while O is held or within InfoboardDuration seconds of start, then the tank popup
			// while there is no live user tank; otherwise the popup is hidden. input() follows the
			// same order.
			if (App.Keyboard.KeyIsDown(Key.Tab))
			{
				App.Assets.Scoreboard.DoPosition(App.Display);
				App.Assets.Scoreboard.Game = this;
				App.Assets.Scoreboard.Draw(App.Display, App.Clock);
			}
			else if (App.Keyboard.KeyIsDown(Key.O) ||
				App.Clock.Time - _infoboardStartTime < App.Settings.InfoboardDuration * Time.FromSeconds(1))
			{
				App.Assets.Infoboard.DoPosition(App.Display);
				App.Assets.Infoboard.Game = this;
				App.Assets.Infoboard.Draw(App.Display, App.Clock);
			}
			else if (UserTank == null || !Tanks.Exists(UserTank.UniqueID))
			{
				App.Assets.SelectTankPopup.Draw(App.Display, App.Clock);
			}
			else
			{
				App.Assets.SelectTankPopup.Hide();
			}

			// chat
			if (showChat)
			{
				App.Display.PushState();
				App.Display.State.ProjectionTransform = App.Display.DefaultOrthogonalProjection;

				setChatPos();
				chat.Draw(App.Display, App.Clock, new Vector(1.0, 1.0));

				App.Display.PopState();
			}
		}

		private void drawHud()
		{
			// hud
			if (App.Settings.ShowHud)
				drawBars(UserTank, Vector.Zero, 255, 0, Rules.Hud.Health, Rules.Hud.Ammo, Rules.Hud.ReloadPrimary, Rules.Hud.ReloadSecondary);
		}

		/// <summary>
		/// Draws health for any tank, ammo only for the user's tank or a teammate's, and both
		/// reload bars only for the user's tank. A null or dropped tank shows each drawn bar at 0.
		/// The orthographic projection puts bars in screen space; floating tank bars are placed by
		/// the caller's offset.
		/// </summary>
		private void drawBars(ClientTank tank, Vector offset, byte alpha, float depth, HudRules.BarRules healthBar, HudRules.BarRules ammoBar, HudRules.BarRules reloadPrimaryBar, HudRules.BarRules reloadSecondaryBar)
		{
			App.Display.PushState();
			App.Display.State.ProjectionTransform = App.Display.DefaultOrthogonalProjection;

			bool tankExists = tank != null && Tanks.Exists(tank.UniqueID);

			// health
			double healthPerc = tankExists ? (tank.InterpolatedHealth / tank.Rules.Combat.MaxHealth) : 0;
			drawBar(healthBar, healthPerc, false, offset, alpha, depth);

			// ammo
			if (tank == UserTank || (tank.Team != 0 && tank.Team == Players[PlayerID].Team))
			{
				double ammoPerc = tankExists ? (tank.InterpolatedAmmo / tank.Rules.Combat.MaxAmmo) : 0;
				drawBar(ammoBar, ammoPerc, false, offset, alpha, depth);
			}

			// reload (primary)
			if (tank == UserTank)
			{
				double reloadPrimaryPerc = tankExists ? getReloadFraction(FireButton.MouseLeft, tank) : 0;
				// The reload bar never shows its full sprite while no turret on that button has
				// enough ammo.
				drawBar(reloadPrimaryBar, reloadPrimaryPerc, !hasSufficientAmmo(FireButton.MouseLeft, tank), offset, alpha, depth);

				// reload (secondary)
				double reloadSecondaryPerc = tankExists ? getReloadFraction(FireButton.MouseRight, tank) : 0;
				drawBar(reloadSecondaryBar, reloadSecondaryPerc, !hasSufficientAmmo(FireButton.MouseRight, tank), offset, alpha, depth);
			}

			App.Display.PopState();
		}

		/// <summary>
		/// Draws one bar as a background, then a foreground cropped to the filled fraction. HUD
		/// rules anchor to the screen by their alignment; other rules go through drawTankBar, which
		/// starts at the origin and relies on the offset.
		/// </summary>
		private void drawBar(HudRules.BarRules rules, double filled, bool forceNoFull, Vector offset, byte alpha, float depth)
		{
			// determine the background
			bool flash;
			// The bar flashes during every other whole interval of the clock, so each flash lasts
			// one interval.
			if (filled <= rules.FlashThreshold && (long)(App.Clock.Time / rules.FlashInterval) % 2 == 0)
				flash = true;
			else
				flash = false;
			// Above FlashThreshold the plain background is always used.
			Sprite bg = (flash) ? rules.BackgroundFlash : rules.Background;

			// draw the background
			Vector bgOffset = rules.BackgroundOffset + offset;
			if (rules is HudRules.HudBarRules)
			{
				HudRules.HudBarRules hudrules = (HudRules.HudBarRules)rules;
				drawHudBar(bg, bgOffset, alpha, 1.0, depth, HudRules.ColorizeMode.None, hudrules.HAlignment, hudrules.VAlignment, rules.ExpandMode);
			}
			else
			{
				drawTankBar(bg, bgOffset, alpha, 1.0, depth, HudRules.ColorizeMode.None, rules.ExpandMode);
			}

			// draw the foreground
			Sprite fg = (filled == 1.0 && !forceNoFull) ? rules.ForegroundFull : rules.ForegroundPartial;
			Vector fgOffset = rules.ForegroundOffset + offset;
			if (rules is HudRules.HudBarRules)
			{
				HudRules.HudBarRules hudrules = (HudRules.HudBarRules)rules;
				drawHudBar(fg, fgOffset, alpha, filled, depth, rules.ColorizeMode, hudrules.HAlignment, hudrules.VAlignment, rules.ExpandMode);
			}
			else
			{
				drawTankBar(fg, fgOffset, alpha, filled, depth, rules.ColorizeMode, rules.ExpandMode);
			}
		}

		private void drawHudBar(Sprite sprite, Vector offset, byte alpha, double filled, float depth, HudRules.ColorizeMode colorizeMode, HudRules.HAlignment hAlignment, HudRules.VAlignment vAlignment, HudRules.ExpandMode expandMode)
		{
			Rect pos = getHudBarRect(sprite, hAlignment, vAlignment);
			drawBar(sprite, offset, alpha, filled, depth, colorizeMode, hAlignment, vAlignment, expandMode, pos);
		}

		/// <summary>
		/// Screen rectangle of a HUD bar's background including its offset, as exposed to modes
		/// through the IClientGame rectangle getters.
		/// </summary>
		private Rect getHudBarRect(HudRules.HudBarRules rules)
		{
			Rect pos = getHudBarRect(rules.Background, rules.HAlignment, rules.VAlignment);
			pos.Location += rules.BackgroundOffset;
			return pos;
		}

		/// <summary>
		/// Anchors a sprite-sized rectangle to a screen edge or centre; centring uses integer
		/// halves, e.g. a 101 px sprite on a 1024 px screen gets X = 512 - 50 = 462.
		/// </summary>
		private Rect getHudBarRect(Sprite sprite, HudRules.HAlignment hAlignment, HudRules.VAlignment vAlignment)
		{
			var ss = App.Display.ScreenSize;

			Rect pos = new Rect();
			pos.Size = sprite.Size;
			switch (hAlignment)
			{
				case HudRules.HAlignment.Left:
					pos.X = 0;
					break;
				case HudRules.HAlignment.Right:
					pos.X = ss.Width - pos.Width;
					break;
				case HudRules.HAlignment.Center:
					pos.X = ss.Width / 2 - (int)(pos.Width / 2);
					break;
			}
			switch (vAlignment)
			{
				case HudRules.VAlignment.Top:
					pos.Y = 0;
					break;
				case HudRules.VAlignment.Bottom:
					pos.Y = ss.Height - pos.Height;
					break;
				case HudRules.VAlignment.Center:
					pos.Y = ss.Height / 2 - (int)(pos.Height / 2);
					break;
			}

			return pos;
		}

		/// <summary>
		/// Floating bars start at the origin with left and bottom alignment, so they shrink while
		/// keeping their left and bottom edges; the offset places them.
		/// </summary>
		private void drawTankBar(Sprite sprite, Vector offset, byte alpha, double filled, float depth, HudRules.ColorizeMode colorizeMode, HudRules.ExpandMode expandMode)
		{
			Rect pos = new IntRect();
			pos.Size = sprite.Size;

			drawBar(sprite, offset, alpha, filled, depth, colorizeMode, HudRules.HAlignment.Left, HudRules.VAlignment.Bottom, expandMode, pos);
		}

		/// <summary>
		/// Crops the screen rectangle and both texture source rectangles by the same fraction,
		/// keeping the aligned edge fixed, then tints by colorize mode and alpha. Example: width
		/// 100, filled 0.37 and Right alignment give a 37 px bar whose right edge stays put and
		/// whose texture is cut from the right as well.
		/// </summary>
		private void drawBar(Sprite sprite, Vector offset, byte alpha, double filled, float depth, HudRules.ColorizeMode colorizeMode, HudRules.HAlignment hAlignment, HudRules.VAlignment vAlignment, HudRules.ExpandMode expandMode, Rect pos)
		{
			Rect srect = sprite.Source;
			Rect skrect = sprite.Source2;

			pos.Location += offset;
			switch (expandMode)
			{
				case HudRules.ExpandMode.Horizontal:
					// Every cropped size is truncated to a whole unit.
					double w = (int)(pos.Width * filled);
					double bgw = (int)(srect.Width * filled);
					double bkw = (int)(skrect.Width * filled);
					switch (hAlignment)
					{
						case HudRules.HAlignment.Left:
							pos.Width = w;
							srect.Width = bgw;
							skrect.Width = bkw;
							break;
						case HudRules.HAlignment.Right:
							pos.Left = pos.Right - w;
							srect.Left = srect.Right - bgw;
							skrect.Left = skrect.Right - bkw;
							break;
						case HudRules.HAlignment.Center:
							// Centre alignment cuts both sides: the left edge moves in by half the
							// removed width.
							pos.Left = pos.Left + (int)((pos.Width - w) / 2);
							pos.Width = w;
							srect.Left = srect.Left + (int)((srect.Width - bgw) / 2);
							srect.Width = bgw;
							skrect.Left = skrect.Left + (int)((skrect.Width - bkw) / 2);
							skrect.Width = bkw;
							break;
					}
					break;
				case HudRules.ExpandMode.Vertical:
					double h = (int)(pos.Height * filled);
					double bgh = (int)(srect.Height * filled);
					double bkh = (int)(skrect.Height * filled);
					switch (vAlignment)
					{
						case HudRules.VAlignment.Top:
							pos.Height = h;
							srect.Height = bgh;
							skrect.Height = bkh;
							break;
						case HudRules.VAlignment.Bottom:
							pos.Top = pos.Bottom - h;
							srect.Top = srect.Bottom - bgh;
							skrect.Top = skrect.Bottom - bkh;
							break;
						case HudRules.VAlignment.Center:
							pos.Top = pos.Top + (int)((pos.Height - h) / 2);
							pos.Height = h;
							srect.Top = srect.Top + (int)((srect.Height - bgh) / 2);
							srect.Height = bgh;
							skrect.Top = skrect.Top + (int)((skrect.Height - bkh) / 2);
							skrect.Height = bkh;
							break;
					}
					break;
			}

			IntColor color;
			switch (colorizeMode)
			{
				case HudRules.ColorizeMode.RedToYellowToGreen:
					// Red falls and green rises with the fill, then the smaller channel is raised
					// so the larger reaches 255: filled 0.25 gives (255,127,0), 0.5 gives yellow
					// (255,255,0), 1.0 gives (0,255,0).
					int r = (int)(255 * (1.0 - filled));
					int g = (int)(255 * filled);
					if (r >= g)
					{
						g += 255 - r;
						r = 255;
					}
					else
					{
						r += 255 - g;
						g = 255;
					}
					color = System.Drawing.Color.FromArgb(r, g, 0);
					break;
				case HudRules.ColorizeMode.BlackToWhite:
					byte bw = (byte)(255 * filled);
					color = new IntColor(bw, bw, bw);
					break;
				case HudRules.ColorizeMode.None:
					color = new IntColor(255, 255, 255);
					break;
				default:
					throw new NotImplementedException(String.Format("Unknown ColorizeMode '{0}'.", colorizeMode));
			}

			// Alpha is a separate white tint, so it multiplies with the sprite colour and the
			// colorize tint.
			IntColor alphaColor = new IntColor(alpha, 255, 255, 255);

			App.Display.State.SetTo(sprite);
			Quad quad = new Quad(pos, depth, 0, 0, 0, Vector.Zero, sprite.Color * color * alphaColor, srect, skrect);
			App.Display.Draw(ref quad);
		}

		/// <summary>
		/// Fraction of the turret's fire interval elapsed since its last shot, capped at 1. It uses
		/// the last turret on that button with ShowReadiness and returns 0 if there is none.
		/// Example: interval 30, last shot 12 frames ago gives 0.4.
		/// </summary>
		private double getReloadFraction(FireButton button, ClientTank tank)
		{
			TurretRules trules = null;
			int turretIdx = -1;
			for (int i = 0; i < tank.Rules.Turrets.Length; i++)
			{
				var t = tank.Rules.Turrets[i];
				if (t.FireButton == button && t.ShowReadiness)
				{
					trules = t;
					turretIdx = i;
				}
			}
			if (trules == null)
				return 0.0;

			return (double)Math.Min((long)Frame - (long)tank.GetLastFireFrame(turretIdx), (long)trules.FireInterval) / (double)trules.FireInterval;
		}

		/// <summary>
		/// True if any turret on the button needs no more ammo than the tank currently has; false
		/// for a null or dropped tank.
		/// </summary>
		private bool hasSufficientAmmo(FireButton button, ClientTank tank)
		{
			if (tank == null || !Tanks.Exists(tank.UniqueID))
				return false;

			foreach (var turret in tank.Rules.Turrets)
				if (turret.FireButton == button && tank.Ammo >= turret.Ammo)
					return true;
			return false;
		}

		/// <summary>
		/// Builds the bottom-right score text. With no teams, or when team scores don't matter, it
		/// shows own score over the best rival player. In a one-team game it shows that team's
		/// score, and otherwise own team over the best other team. When the mode has a time limit,
		/// the remaining time goes on its own line above.
		/// </summary>
		private void drawScoreText()
		{
			string text;

			if (Teams.Count == 0 || !Mode.TeamScoresMatter)
			{
				// draw personal score
				if (Players.Count > 1) {
					int usrScore = Players[PlayerID].Score;
					int maxScore = int.MinValue;

					foreach (Player player in Players)
						if (player.UniqueID != PlayerID)
							if (player.Score > maxScore)
								maxScore = player.Score;
					
					text = usrScore + " / " + maxScore;
				}
				else
					text = Players[PlayerID].Score.ToString();
			}
			else if (Teams.Count == 1)
			{
				text = Teams[Players[PlayerID].Team].Score.ToString();
			}
			else
			{
				// draw team score
				var myTeam = Teams[Players[PlayerID].Team];
				int maxScore = int.MinValue;

				foreach (Team team in Teams)
					if (team.Number != Players[PlayerID].Team)
						if (team.Score > maxScore)
							maxScore = team.Score;

				text = myTeam.Score + " / " + maxScore;
			}

			// prepend the timer if we're in timed mode
			if (Mode.TimeLimit.HasValue)
			{
				// This is the time remaining, e.g. 3:05.
				Time elapsed = Time.FromMinutes((double)Mode.TimeLimit.Value) - ElapsedTime;

				// Seconds come from the time's double value modulo 60, padded to two digits.
				text = ((int) elapsed.Minutes) + ":" + ((int)((double)elapsed % 60)).ToString("00") + "\n" + text;
			}

			scoreText.Text = text;
			if (scoreText.AutoSize)
				scoreText.DoAutoSize();

			// The margin from the screen corner is half the smaller text dimension.
			int padding = Math.Min(scoreText.Size.Width / 2, scoreText.Size.Height / 2);

			IntRect scorepos = new IntRect(
				App.Display.ScreenSize.Width - scoreText.Size.Width - padding,
				App.Display.ScreenSize.Height - scoreText.Size.Height - padding,
				scoreText.Size.Width,
				scoreText.Size.Height);
			scoreText.Position = scorepos;
			
			App.Display.PushState();
			App.Display.State.ProjectionTransform = App.Display.DefaultOrthogonalProjection;

			scoreText.Draw(App.Display, App.Clock, new Vector(1.0, 1.0));

			App.Display.PopState();
		}

		/// <summary>
		/// Sets the world projection, view and, for letterbox, clipping, then recomputes
		/// CursorWorldLoc and GameScreenRect; both depend on the transforms set here, so they must
		/// come after them.
		/// </summary>
		private void centerView()
		{
			System.Drawing.Size screenDim = App.Display.ScreenSize;
			double widthRatio;
			var viewSize = getViewSize(App.Settings.ViewStyle, out widthRatio);
			double gameWidth = viewSize.X;
			double gameHeight = viewSize.Y;

			// Letterbox bars fill the excess screen edges in screen space and clipping limits
			// drawing to the rest. Example: a 1600x900 screen with ratio 0.75 gives 1600*0.75 =
			// 1200, not below 900, so two 200 px side bars are drawn and clipping covers x 200 to
			// 1401.
			if (App.Settings.ViewStyle == ViewStyle.Letterbox)
			{
				App.Display.State.ProjectionTransform = App.Display.DefaultOrthogonalProjection;
				App.Display.State.ViewTransform = Matrix.Identity;
				App.Display.State.SetTo((ISprite)null);

				if (screenDim.Width * widthRatio < screenDim.Height)
				{
					Quad q = new Quad(new Rect(0, 0, screenDim.Width, (screenDim.Height - screenDim.Width * widthRatio) / 2), Rules.General.LetterboxColor, Rect.Zero);
					App.Display.Draw(ref q);

					q = new Quad(new Rect(0, screenDim.Height - (screenDim.Height - screenDim.Width * widthRatio) / 2, screenDim.Width, (screenDim.Height - screenDim.Width * widthRatio) / 2), Rules.General.LetterboxColor, Rect.Zero);
					App.Display.Draw(ref q);

					App.Display.State.Clipper = new IntRect(0, (int)((screenDim.Height - screenDim.Width * widthRatio) / 2), screenDim.Width, (int)(screenDim.Width * widthRatio) + 1);
				}
				else
				{
					Quad q = new Quad(new Rect(0, 0, (screenDim.Width - screenDim.Height / widthRatio) / 2, screenDim.Height), Rules.General.LetterboxColor, Rect.Zero);
					App.Display.Draw(ref q);

					q = new Quad(new Rect(screenDim.Width - (screenDim.Width - screenDim.Height / widthRatio) / 2, 0, (screenDim.Width - screenDim.Height / widthRatio) / 2, screenDim.Height), Rules.General.LetterboxColor, Rect.Zero);
					App.Display.Draw(ref q);

					App.Display.State.Clipper = new IntRect((int)((screenDim.Width - screenDim.Height / widthRatio) / 2), 0, (int)(screenDim.Height / widthRatio) + 1, screenDim.Height);
				}
			}

			// Orthographic game-space size, scaled by the zoom ratio.
			App.Display.State.ProjectionTransform = Matrix.ProjectionOrthogonal((float)gameWidth, (float)gameHeight, 1.0f) * Matrix.Scaling((float)App.Settings.ZoomRatio, (float)App.Settings.ZoomRatio, 1);

			// The translation by -CurViewLoc, the optional rotation and the shift by half the game
			// size over zoom together put the camera location at the screen centre.
			Matrix centerer = Matrix.Translation(-CurViewLoc);
			Matrix rotater = (App.Settings.RotateView) ? Matrix.RotationXY(CurViewRot) : Matrix.Identity;
			Matrix decenterer = Matrix.Translation(new Vector(gameWidth, gameHeight) / 2 / App.Settings.ZoomRatio);

			App.Display.State.ViewTransform = decenterer * rotater * centerer;
			App.Display.State.WorldTransform = Matrix.Identity;

			Rect minimap = getMinimapRect();
			// The mouse is rotated back by the minimap rotation so the test and mapping use
			// unrotated minimap coordinates.
			Vector mouseLoc = ((Vector)App.Mouse.Location).RotateAround(minimap.Center, -getMinimapRot());
			// With minimap targetting on, pointing at the minimap aims at the matching map spot
			// and swaps in the minimap cursor.
			if (App.Settings.MinimapTargetting &&
				minimap.Contains(mouseLoc))
			{
				// targetting things on the minimap
				CursorWorldLoc = new Vector((mouseLoc.X - minimap.Left) / minimap.Width * Map.PixelSize.X,
															(mouseLoc.Y - minimap.Top) / minimap.Height * Map.PixelSize.Y);

				// set the cursor
				App.CursorManager.Cursor = Rules.Minimap.Cursor;
			}
			else
			{
				// normal game targetting
				CursorWorldLoc = (Vector)App.Display.UntransformVector((Vector)App.Mouse.Location);
			}

			// Captured last, after every transform for this frame is set.
			GameScreenRect = App.Display.GetCurrentViewRect();
		}

		/// <summary>
		/// Returns the game-space width and height to project, and the view's height-to-width ratio
		/// through widthRatio. The scale comes from the user tank's rules, else the last target,
		/// else the first tank type. Its first use sets it at once; later changes blend over one
		/// second.
		/// </summary>
		private Vector getViewSize(ViewStyle style, out double widthRatio)
		{
			var screenSize = App.Display.ScreenSize;

			Vector vSize;
			if (UserTank != null)
				vSize = UserTank.Rules.ViewScale;
			else if (interpolatedViewScale.EndValue == Vector.Zero)
				vSize = Rules.Tanks[0].ViewScale;
			else
				vSize = interpolatedViewScale.EndValue;

			if (interpolatedViewScale.EndValue == Vector.Zero)
			{
				interpolatedViewScale.SetValueRange(vSize, App.Clock.Time, vSize, App.Clock.Time);
			}
			else if (interpolatedViewScale.EndValue != vSize)
			{
				interpolatedViewScale.SetValue(App.Clock.Time, vSize, App.Clock.Time + Time.FromSeconds(1.0));
			}

			vSize = interpolatedViewScale.Interpolate(App.Clock.Time);

			widthRatio = vSize.Y / vSize.X;

			double gameWidth, gameHeight;

			// Normal fills the screen and crops the longer side; Stretched uses the scale as is;
			// Letterbox shows more on the excess side, which centerView covers with bars. Example:
			// 1600x900 screen, scale 800x600 (ratio 0.75): Normal gives 800x450; Letterbox gives
			// about 1067x600, of which the clipped 1200 px middle shows exactly 800.
			switch (style)
			{
				case ViewStyle.Normal:
					if (screenSize.Width * widthRatio > screenSize.Height)
					{
						gameWidth = vSize.X;
						gameHeight = (double)screenSize.Height / (screenSize.Width * widthRatio) * vSize.Y;
					}
					else
					{
						gameWidth = (double)screenSize.Width * widthRatio / screenSize.Height * vSize.X;
						gameHeight = vSize.Y;
					}
					break;
				case ViewStyle.Stretched:
					gameWidth = vSize.X;
					gameHeight = vSize.Y;
					break;
				case ViewStyle.Letterbox:
					if (screenSize.Width * widthRatio < screenSize.Height)
					{
						gameWidth = vSize.X;
						gameHeight = (double)screenSize.Height / (screenSize.Width * widthRatio) * vSize.Y;
					}
					else
					{
						gameWidth = (double)screenSize.Width * widthRatio / screenSize.Height * vSize.X;
						gameHeight = vSize.Y;
					}
					break;
				default:
					throw new NotImplementedException(String.Format("Unknown view style '{0}'.", App.Settings.ViewStyle));
			}

			return new Vector(gameWidth, gameHeight);
		}

		/// <summary>
		/// Mode UI is drawn in screen space.
		/// </summary>
		private void drawModeUI()
		{
			App.Display.PushState();
			App.Display.State.ProjectionTransform = App.Display.DefaultOrthogonalProjection;

			Mode.DrawUI();

			App.Display.PopState();
		}

		/// <summary>
		/// Fits the minimap texture's aspect into Rules.Minimap.Size on its longer side and anchors
		/// it bottom-left, inset by the background's extra margin. Example: a 200x100 texture, size
		/// 150 and background scale 1.2 give 150x75, padding (180-150)/2 = 15, centred at (90,
		/// screen height - 90).
		/// </summary>
		private Rect getMinimapRect()
		{
			Texture map = Map.MinimapTexture;

			double width, height;
			double bmRatio = (double)map.SourceSize.Width / map.SourceSize.Height;
			if (bmRatio > 1)
			{
				width = Rules.Minimap.Size;
				height = Rules.Minimap.Size / bmRatio;
			}
			else
			{
				width = Rules.Minimap.Size * bmRatio;
				height = Rules.Minimap.Size;
			}


			double max = Math.Max(width, height);
			double padding = (max * Rules.Minimap.BackgroundScale - max) / 2;

			Vector loc = new Vector(padding + max / 2,
									App.Display.ScreenSize.Height - padding - max / 2);

			return new Rect(0, 0, width, height) { Center = loc };
		}

		/// <summary>
		/// The minimap turns with the view only when RotateMinimap is set.
		/// </summary>
		private Direction getMinimapRot()
		{
			return (App.Settings.RotateMinimap) ? CurViewRot : 0;
		}

		/// <summary>
		/// Draws in layers: square background, map texture, the camera's view rectangle when
		/// spectating or after the end, other tanks the mode allows, the user's tank, bullets, the
		/// user's radar sprite, then mode extras. Each marker maps its location by fraction of map
		/// size into the minimap, then rotates about the minimap centre.
		/// </summary>
		private void drawMinimap()
		{
			Rect drawingRect;
			Vector drawingLoc;
			Texture map = Map.MinimapTexture;

			App.Display.PushState();
			App.Display.State.ProjectionTransform = App.Display.DefaultOrthogonalProjection;

			Rect mmRect = getMinimapRect();
			Direction mmRot = getMinimapRot();

			// draw the background
			drawingRect = new Rect();
			// The background is a square over the longer side scaled by BackgroundScale, matching
			// the padding getMinimapRect leaves.
			double maxSize = Math.Max(mmRect.Width, mmRect.Height);
			drawingRect.Width = maxSize * this.App.Rules.Minimap.BackgroundScale;
			drawingRect.Height = maxSize * this.App.Rules.Minimap.BackgroundScale;
			drawingRect.Center = mmRect.Center;

			App.Display.State.SetTo(Rules.Minimap.Background);
			var q = new Quad(drawingRect, 0, 0, 0, 0, new Vector(.5, .5), Rules.Minimap.Background.Color, Rules.Minimap.Background.Source, Rules.Minimap.Background.Source2);
			App.Display.Draw(ref q);

			// draw the background map
			App.Display.State.SetTo(map);
			q = new Quad(mmRect, 0, 0, 0, mmRot, new Vector(.5, .5), Rules.Minimap.Color, map.SourceRect);
			App.Display.Draw(ref q);

			if ((UserTank == null && Mode.AllowScrolling) || Runner.IsEnded)
			{
				// draw the left user's view rectangle
				double widthRatio;
				// Letterbox's visible area equals the raw scale, which Stretched returns, so
				// Letterbox asks for Stretched here.
				Vector viewSize = getViewSize(App.Settings.ViewStyle == ViewStyle.Normal ? ViewStyle.Normal : ViewStyle.Stretched, out widthRatio);
				drawingLoc = new Vector(mmRect.Left + ((curViewLoc.X / Map.PixelSize.X) * mmRect.Width),
														mmRect.Top + ((curViewLoc.Y / Map.PixelSize.Y) * mmRect.Height));
				drawingLoc = drawingLoc.RotateAround(mmRect.Center, mmRot);

				drawingRect = new Rect();
				drawingRect.Width = (viewSize.X / Map.PixelSize.X) * mmRect.Width;
				drawingRect.Height = (viewSize.Y / Map.PixelSize.Y) * mmRect.Height;
				drawingRect.Center = drawingLoc;

				Direction viewRot = mmRot;
				if (App.Settings.RotateView)
					viewRot += CurViewRot;

				App.Display.State.SetTo(Rules.Minimap.ScreenSprite);
				q = new Quad(drawingRect, 0, 0, 0, viewRot, new Vector(.5, .5), Rules.Minimap.ScreenSprite.Color, Rules.Minimap.ScreenSprite.Source, Rules.Minimap.ScreenSprite.Source2);
				App.Display.Draw(ref q);
			}

			// draw other tanks
			foreach (ClientTank tank in Tanks)
			{
				if (tank != UserTank && Mode.ShouldDrawMinimapTank(tank))
				{
					Sprite sprite;
					// Team 0 counts as no team, so such tanks always get the enemy sprite.
					if (tank.Team == 0 || tank.Team != Players[PlayerID].Team)
						sprite = Rules.Minimap.EnemySprite;
					else
						sprite = Rules.Minimap.FriendlySprite;
					drawingLoc = new Vector(mmRect.Left + ((tank.InterpolatedLocation.X / Map.PixelSize.X) * mmRect.Width),
															mmRect.Top + ((tank.InterpolatedLocation.Y / Map.PixelSize.Y) * mmRect.Height));
					drawingLoc = drawingLoc.RotateAround(mmRect.Center, mmRot);

					drawingRect = new Rect();
					drawingRect.Size = sprite.Size;
					drawingRect.Center = drawingLoc;

					App.Display.State.SetTo(sprite);
					// Markers turn by the chassis rotation plus a right angle plus the minimap
					// rotation.
					q = new Quad(drawingRect, 0, 0, 0, tank.InterpolatedChassisRot + Angle.RightAngleRadians + mmRot, new Vector(.5, .5), sprite.Color, sprite.Source, sprite.Source2);
					App.Display.Draw(ref q);
				}
			}

			// draw the user's tank
			if (UserTank != null)
			{
				drawingLoc = new Vector(mmRect.Left + ((UserTank.InterpolatedLocation.X / Map.PixelSize.X) * mmRect.Width),
														mmRect.Top + ((UserTank.InterpolatedLocation.Y / Map.PixelSize.Y) * mmRect.Height));
				drawingLoc = drawingLoc.RotateAround(mmRect.Center, mmRot);

				drawingRect = new Rect();
				drawingRect.Size = Rules.Minimap.UserSprite.Size;
				drawingRect.Center = drawingLoc;

				App.Display.State.SetTo(Rules.Minimap.UserSprite);
				q = new Quad(drawingRect, 0, 0, 0, UserTank.InterpolatedChassisRot + Angle.RightAngleRadians + mmRot, new Vector(.5, .5), Rules.Minimap.UserSprite.Color, Rules.Minimap.UserSprite.Source, Rules.Minimap.UserSprite.Source2);
				App.Display.Draw(ref q);
			}

			// draw the bullets
			foreach (ClientBullet bullet in Bullets)
			{
				if (Mode.ShouldDrawMinimapBullet(bullet))
				{
					drawingLoc = new Vector(mmRect.Left + ((bullet.InterpolatedLocation.X / Map.PixelSize.X) * mmRect.Width),
						mmRect.Top + ((bullet.InterpolatedLocation.Y / Map.PixelSize.Y) * mmRect.Height));
					drawingLoc = drawingLoc.RotateAround(mmRect.Center, mmRot);

					drawingRect = new Rect();
					drawingRect.Size = Rules.Minimap.BulletSprite.Size;
					drawingRect.Center = drawingLoc;

					App.Display.State.SetTo(Rules.Minimap.BulletSprite);
					q = new Quad(drawingRect, 0, 0, 0, bullet.Direction + mmRot, new Vector(.5, .5), Rules.Minimap.BulletSprite.Color, Rules.Minimap.BulletSprite.Source, Rules.Minimap.BulletSprite.Source2);
					App.Display.Draw(ref q);
				}
			}

			if (UserTank != null)
			{
				// draw the user's radar
				drawingLoc = new Vector(mmRect.Left + ((UserTank.InterpolatedLocation.X / Map.PixelSize.X) * mmRect.Width),
														mmRect.Top + ((UserTank.InterpolatedLocation.Y / Map.PixelSize.Y) * mmRect.Height));
				drawingLoc = drawingLoc.RotateAround(mmRect.Center, mmRot);

				drawingRect = new Rect();
				// The radar sprite spans twice the radar range on each axis, scaled to minimap
				// pixels.
				drawingRect.Size = new Vector((UserTank.Rules.RadarRange / Map.PixelSize.X) * mmRect.Width * 2, (UserTank.Rules.RadarRange / Map.PixelSize.Y) * mmRect.Height * 2);
				drawingRect.Center = drawingLoc;

				App.Display.State.SetTo(Rules.Minimap.RadarSprite);
				q = new Quad(drawingRect, 0, 0, 0, 0, new Vector(.5, .5), Rules.Minimap.RadarSprite.Color, Rules.Minimap.RadarSprite.Source, Rules.Minimap.RadarSprite.Source2);
				App.Display.Draw(ref q);
			}

			Mode.DrawMinimap();

			App.Display.PopState();
		}

		/// <summary>
		/// Handles chat, zoom, spectator scrolling and self-destruct, then routes the remaining
		/// input to the overlay draw() shows, in the same priority. Only when no overlay applies
		/// and the info box did not react does the mouse latch fire clicks.
		/// </summary>
		protected override void input()
		{
			if (showChat)
			{
				setChatPos();
				chat.Input(App.Mouse, App.Keyboard, App.Clock, App.CursorManager, App.Squawker, new Vector(1.0, 1.0), Constants.GetVolumeFactor(App.Settings.SfxVolume));
			}

			// Slash opens chat, or closes it and sends any typed text prefixed with the player
			// name.
			if (App.Keyboard.KeyWasPressed(Key.Slash))
			{
				if (showChat)
				{
					if (chat.Text != "")
					{
						SendChatMessage(PlayerName + ": " + chat.Text);
						chat.Text = "";
					}
					showChat = false;
				}
				else
				{
					showChat = true;
				}
			}

			string quickchat = App.Assets.Quickchats.GetQuickchat(App.Keyboard);
			if (quickchat != null)
				SendChatMessage(PlayerName + ": " + quickchat);

			// Keyboard zoom is skipped while chat is open; the wheel test sits outside that guard.
			if (!showChat && (App.Keyboard.KeyWasPressed(Key.Equals) ||
				App.Keyboard.KeyWasPressed(Key.NumberPadPlus)) ||
				App.Mouse.WheelVelocity > 0)
			{
				App.Settings.ZoomIn();
			}

			if (!showChat && (App.Keyboard.KeyWasPressed(Key.Minus) ||
				App.Keyboard.KeyWasPressed(Key.NumberPadMinus)) ||
				App.Mouse.WheelVelocity < 0)
			{
				App.Settings.ZoomOut();
			}

			// Free scrolling starts half a second after death; otherwise the latches are cleared
			// so scrolling needs a fresh key press next time.
			if (!showChat && UserTank == null && Mode.AllowScrolling &&
				App.Clock.Time > UserDeathTime + Time.FromSeconds(.5))
			{
				// if dead, scroll around the map
				ScrollView();
			}
			else
			{
				scrollingLeft = false;
				scrollingRight = false;
				scrollingUp = false;
				scrollingDown = false;
			}

			if (UserTank != null && Tanks.Exists(UserTank.UniqueID))
			{
				// Delete asks the server to destroy the user's tank.
				if (App.Keyboard.KeyWasPressed(Key.Delete))
					SendTankDestructRequest(new TankDestructRequest(UserTank.UniqueID));
			}

			// infobox
			App.Assets.InfoBox.Input(App.Display, App.Mouse, App.Keyboard, App.Clock, App.CursorManager, App.Squawker);

			if (App.Keyboard.KeyIsDown(Key.Tab))
			{
				App.Assets.Scoreboard.Game = this;
				App.Assets.Scoreboard.Input(App.Display, App.Mouse, App.Keyboard, App.Clock, App.CursorManager, App.Squawker);
			}
			else if (App.Keyboard.KeyIsDown(Key.O) ||
				App.Clock.Time - _infoboardStartTime < App.Settings.InfoboardDuration * Time.FromSeconds(1))
			{
				App.Assets.Infoboard.Game = this;
				App.Assets.Infoboard.Input(App.Display, App.Mouse, App.Keyboard, App.Clock, App.CursorManager, App.Squawker);
				if (App.Keyboard.KeyIsDown(Key.Q) ||
					App.Mouse.ButtonIsDown(MouseButton.Left))
					_infoboardStartTime = -App.Settings.InfoboardDuration * Time.FromSeconds(1);
			}
			else if (UserTank == null || !Tanks.Exists(UserTank.UniqueID))
			{
				App.Assets.SelectTankPopup.Input(App.Display, App.Mouse, App.Keyboard, App.Clock, App.CursorManager, App.Squawker);
			}
			else if (!((IParent)App.Assets.InfoBox.Root).CheckChildReacted(null))
			{
				App.CursorManager.Cursor = Rules.General.ReticleCursor;
				if (UserTank != null)
				{
					if (Tanks.Exists(UserTank.UniqueID))
					{
						fireMouseLeft |= App.Mouse.ButtonIsDown(MouseButton.Left);
						fireMouseRight |= App.Mouse.ButtonIsDown(MouseButton.Right);
					}
					else
					{
						fireMouseLeft = false;
						fireMouseRight = false;
					}
				}
			}
		}

		/// <summary>
		/// One tick: apply local input, drain server updates, run the mode, effects and roofs, move
		/// the camera, refill the view interpolators, and count down the automatic spawn.
		/// </summary>
		protected override void update()
		{
			setNewInput();

			handleUpdates();
			handleTurretUpdates();

			Mode.Update();
			Effects.Update();
			Roofs.Update();

			if (UserTank != null && !Runner.IsEnded)
			{
				// Smooth follow: the camera velocity closes a set fraction of the gap to the
				// tank's velocity and the camera advances by it. It then closes a fraction of the
				// gap to a lead point ahead of the tank. With fraction 0.1 and a 50 unit gap it
				// moves 5 units. Rotation follows the same pattern.
				if (App.Settings.SmoothScrolling)
				{
					curViewVel = curViewVel.TranslateToward(UserTank.Velocity,
						curViewVel.DistanceTo(UserTank.Velocity) * App.Rules.General.SmoothVelocityInterpolateFraction);
					var lead = UserTank.InterpolatedLocation + curViewVel * App.Rules.General.TankLeadVelocityFactor;
					curViewLoc = curViewLoc + curViewVel;
					curViewLoc = curViewLoc.TranslateToward(lead,
						curViewLoc.DistanceTo(lead) * App.Rules.General.SmoothLocationInterpolateFraction);

					curViewRotVel = (Angle)curViewRotVel + ((Angle)UserTank.RotVelocity - (Angle)curViewRotVel) * App.Rules.General.SmoothRotationVelocityInterpolateFraction;
					curViewRot += curViewRotVel;
					curViewRot = curViewRot.RotateToward(-UserTank.InterpolatedChassisRot - Angle.RightAngleRadians, ((Angle)curViewRot).AngularDistanceTo((Angle)(-UserTank.InterpolatedChassisRot - Angle.RightAngleRadians)) * App.Rules.General.SmoothRotationInterpolateFraction);
				}
				else
				{
					// Without smoothing the camera snaps to the tank's raw, not interpolated,
					// state.
					curViewVel = UserTank.Velocity;
					curViewLoc = UserTank.Location;
					curViewRotVel = UserTank.RotVelocity;
					curViewRot = -UserTank.ChassisRot - Angle.RightAngleRadians;
				}
			}

			// The interpolators blend from this update to the next, so drawing between updates
			// sees in-between camera positions.
			interpolatedViewLoc.SetValue(App.Controller.UpdateTime, curViewLoc, App.Controller.NextUpdateTime);
			interpolatedViewRot.SetValue(App.Controller.UpdateTime, curViewRot, App.Controller.NextUpdateTime);

			// At zero with AutoSpawn on, a player on a team, or in a game without teams, respawns
			// the current tank or requests a new one. The count keeps going below zero, so it
			// fires once per setting.
			if (AutoSpawnCountdown == 0 && App.Settings.AutoSpawn)
			{
				if (Teams.Count == 0 || Players[PlayerID].Team != 0)
				{
					if (UserTank != null)
						SendRespawnRequest(new RespawnRequest(UserTank.UniqueID));
					else
						SendSpawnRequest(new SpawnRequest(PlayerID));
				}
			}
			AutoSpawnCountdown--;
		}

		/// <summary>
		/// Builds this tick's TankInput for a live user tank. It aims at CursorWorldLoc and takes
		/// movement from arrows always, WASD only with chat closed. Each turret fires once if its
		/// button was latched and CanFire allows it. The latches are cleared afterwards.
		/// </summary>
		private void setNewInput()
		{
			if (UserTank != null && Tanks.Exists(UserTank.UniqueID))
			{
				UserTank.SetNewAimLoc(CursorWorldLoc, 1);
				TankInput input = new TankInput(UserTank.Rules.Turrets.Length);
				input.MoveForeward = App.Keyboard.KeyIsDown(false, Key.UpArrow) || (!showChat && App.Keyboard.KeyIsDown(false, Key.W));
				input.MoveBackward = App.Keyboard.KeyIsDown(false, Key.DownArrow) || (!showChat && App.Keyboard.KeyIsDown(false, Key.S));
				input.RotateLeft = App.Keyboard.KeyIsDown(false, Key.LeftArrow) || (!showChat && App.Keyboard.KeyIsDown(false, Key.A));
				input.RotateRight = App.Keyboard.KeyIsDown(false, Key.RightArrow) || (!showChat && App.Keyboard.KeyIsDown(false, Key.D));
				for (int i = 0; i < input.FireCounts.Length; i++)
				{
					bool fire;
					switch (Tanks[UserTank.UniqueID].Rules.Turrets[i].FireButton)
					{
						case FireButton.MouseLeft:
							fire = fireMouseLeft;
							break;
						case FireButton.MouseRight:
							fire = fireMouseRight;
							break;
						default:
							throw new NotImplementedException(String.Format("Unknown FireButton '{0}'.", Tanks[UserTank.UniqueID].Rules.Turrets[i].FireButton));
					}

					input.FireCounts[i] = (fire && UserTank.CanFire(i)) ? 1 : 0;
				}

				UserTank.SetNewInput(input);

				fireMouseLeft = false;
				fireMouseRight = false;
			}
		}

		/// <summary>
		/// Drains the critical channel in order. A position or impact message whose tank or bullet
		/// is unknown is kept in delayedUpdate and draining stops until the next call. On that
		/// retry a tank position is applied without the check, while bullet messages that still
		/// miss are dropped.
		/// </summary>
		private void handleUpdates()
		{
			while (criticalUpdateChannel.QueuedMessageCount > 0 ||
				delayedUpdate != null)
			{
				bool delay;
				byte[] dataBytes;

				// The held message is retried first with delay already true, which tells the
				// handlers it is a second attempt.
				if (delayedUpdate != null)
				{
					dataBytes = delayedUpdate;
					delayedUpdate = null;
					delay = true;
				}
				else
				{
					dataBytes = criticalUpdateChannel.DequeueMessage();
					delay = false;
				}

				var dataReader = new System.IO.BinaryReader(new System.IO.MemoryStream(dataBytes));
				CriticalUpdateType updateType = (CriticalUpdateType)App.Serializer.BinaryDeserialize(dataReader, typeof(CriticalUpdateType));

				switch (updateType)
				{
					case CriticalUpdateType.TankPosition:
						handleTankPositionUpdate(dataReader, ref delay);
						break;
					case CriticalUpdateType.TankSpawn:
						handleTankSpawnUpdate(dataReader);
						break;
					case CriticalUpdateType.TankDrop:
						handleTankDropUpdate(dataReader);
						break;
					case CriticalUpdateType.TankDamage:
						handleTankDamageUpdate(dataReader);
						break;
					case CriticalUpdateType.TankApplyPowerup:
						handleTankApplyPowerupUpdate(dataReader);
						break;
					case CriticalUpdateType.BulletPosition:
						handleBulletPositionUpdate(dataReader, ref delay);
						break;
					case CriticalUpdateType.TankImpact:
						handleTankImpactUpdate(dataReader, ref delay);
						break;
					case CriticalUpdateType.BulletImpact:
						handleBulletImpactUpdate(dataReader, ref delay);
						break;
					case CriticalUpdateType.DoodadSpawn:
						handleDoodadSpawnUpdate(dataReader);
						break;
					case CriticalUpdateType.DoodadCollect:
						handleDoodadCollectUpdate(dataReader);
						break;
					case CriticalUpdateType.PlayerJoin:
						handlePlayerJoinUpdate(dataReader);
						break;
					case CriticalUpdateType.PlayerLeave:
						handlePlayerLeaveUpdate(dataReader);
						break;
					case CriticalUpdateType.TankTeam:
						handleTankTeamUpdate(dataReader);
						break;
					case CriticalUpdateType.PlayerTeam:
						handlePlayerTeamUpdate(dataReader);
						break;
					case CriticalUpdateType.ModeMessage:
						Mode.ReceiveServerModeMessage(App.Serializer.BinaryDeserialize<byte[]>(dataReader));
						break;
					default:
						throw new NotImplementedException(String.Format("Cannot handle update type '{0}'.", updateType));
				}

				// A handler asked to wait: keep the raw bytes and stop, leaving later messages
				// queued so their order is kept.
				if (delay)
				{
					delayedUpdate = dataBytes;
					return;
				}
			}
		}

		/// <summary>
		/// The first miss asks to delay; on the retry the existence check is skipped and the update
		/// applied. Updates for this client's own tank raise an exception.
		/// </summary>
		private void handleTankPositionUpdate(System.IO.BinaryReader stream, ref bool delay)
		{
			TankPosUpdate upd = App.Serializer.BinaryDeserialize<TankPosUpdate>(stream);

			if (!delay && !Tanks.Exists(upd.TankID))
			{
				delay = true;
				return;
			}
			else
			{
				delay = false;
			}

			ClientTank tank = Tanks[upd.TankID];

			if (tank.Owner == Owner)
				throw new InvalidOperationException("The server does not have permission to update a tank owned by this client.");

			updateTankPosition(tank, upd.Position, upd.Input);
		}

		/// <summary>
		/// Adds the tank; if it belongs to this client it becomes UserTank and the camera snaps to
		/// it. A second owned tank while the current one still exists raises an exception.
		/// </summary>
		private void handleTankSpawnUpdate(System.IO.BinaryReader stream)
		{
			TankInit tankSp = App.Serializer.BinaryDeserialize<TankInit>(stream);
			Tanks.Add(tankSp);

			if (tankSp.Owner == Owner)
			{
				if (UserTank != null && Tanks.Exists(UserTank.UniqueID))
					throw new InvalidOperationException("The server may not assign to a tank a user that is already assigned to an existing tank.");
				UserTank = Tanks[tankSp.TankID];
				curViewVel = UserTank.Velocity;
				curViewLoc = UserTank.Location;
				curViewRotVel = UserTank.RotVelocity;
				curViewRot = -UserTank.ChassisRot - Angle.RightAngleRadians;
				interpolatedViewLoc.Reset(curViewLoc);
				interpolatedViewRot.Reset(curViewRot);
			}

			Effects.CreateTankSpawn(Tanks[tankSp.TankID]);
		}

		private void handleTankDropUpdate(System.IO.BinaryReader stream)
		{
			int tankID = stream.ReadInt32();
			Tanks.Remove(tankID);
		}

		private void handleTankDamageUpdate(System.IO.BinaryReader stream)
		{
			TankDamageUpdate up = App.Serializer.BinaryDeserialize<TankDamageUpdate>(stream);
			Tanks[up.TankID].Damage(up.Damage, up.Goo, up.SourcePlayer, up.SourceTeam, up.Kick);
		}

		private void handleTankApplyPowerupUpdate(System.IO.BinaryReader stream)
		{
			TankApplyPowerupUpdate up = App.Serializer.BinaryDeserialize<TankApplyPowerupUpdate>(stream);
			Tanks[up.TankID].ApplyPowerups(up.InvisibilityDuration, up.SpeedyDuration, up.SpeedyFactor, up.PowerfulDuration, up.PowerfulFactor, up.ArmoredDuration, up.ArmoredFactor);
		}

		/// <summary>
		/// On a second miss the message is dropped instead of delayed again.
		/// </summary>
		private void handleBulletPositionUpdate(System.IO.BinaryReader stream, ref bool delay)
		{
			BulletPosUpdate upd = App.Serializer.BinaryDeserialize<BulletPosUpdate>(stream);

			// rule out a problem
			if (!Bullets.Exists(upd.BulletID))
			{
				if (!delay)
				{
					delay = true;
				}
				else
				{
					delay = false;
					// ignore this update; this probably means the bullet already hit a tank before this update arrived
					// this means it's okay
				}
				return;
			}
			else
			{
				delay = false;
			}

			ClientBullet bullet = Bullets[upd.BulletID];

			if (bullet.Owner == Owner)
				throw new InvalidOperationException("The server does not have permission to update a bullet owned by this client.");

			updateBulletPosition(bullet, upd);
		}

		private void handleTankImpactUpdate(System.IO.BinaryReader stream, ref bool delay)
		{
			TankImpactUpdate upd = App.Serializer.BinaryDeserialize<TankImpactUpdate>(stream);

			if (!Bullets.Exists(upd.BulletID))
			{
				if (!delay)
				{
					delay = true;
				}
				else
				{
					delay = false;
					// ignore this update; this probably means the bullet already hit a tank before this update arrived
					// this means it's okay
				}
				return;
			}
			else
			{
				delay = false;
			}

			ClientBullet bullet = Bullets[upd.BulletID];

			if (bullet != null && bullet.Owner == Owner)
				throw new InvalidOperationException("The server does not have permission to update a bullet owner by this client.");

			updateTankImpact(bullet, upd.BulletType, upd.BulletID.Tank, upd.VictimID, upd.SourcePlayer, upd.SourceTeam, upd.RelativeVictimLoc, upd.PowerupFactor);
		}

		private void handleBulletImpactUpdate(System.IO.BinaryReader stream, ref bool delay)
		{
			BulletImpactUpdate upd = App.Serializer.BinaryDeserialize<BulletImpactUpdate>(stream);

			if (!Bullets.Exists(upd.BulletID))
			{
				if (!delay)
				{
					delay = true;
				}
				else
				{
					delay = false;
					// ignore this update; this probably means the bullet already hit a tank before this update arrived
					// this means it's okay
				}
				return;
			}
			else
			{
				delay = false;
			}

			ClientBullet bullet = Bullets[upd.BulletID];

			if (bullet != null && bullet.Owner == Owner)
				throw new InvalidOperationException("The server does not have permission to update a bullet owner by this client.");

			updateBulletImpact(bullet, upd.BulletType, upd.BulletID.Tank, upd.VictimID, upd.SourcePlayer, upd.SourceTeam, upd.PowerupFactor);
		}

		private void handleDoodadSpawnUpdate(System.IO.BinaryReader stream)
		{
			DoodadInit doodad = App.Serializer.BinaryDeserialize<DoodadInit>(stream);
			Doodads.Add(doodad);
		}

		private void handleDoodadCollectUpdate(System.IO.BinaryReader stream)
		{
			DoodadCollectUpdate coll = App.Serializer.BinaryDeserialize<DoodadCollectUpdate>(stream);
			Tanks[coll.TankID].Collect(coll.DoodadID);
		}

		private void handlePlayerJoinUpdate(System.IO.BinaryReader stream)
		{
			PlayerInit pl = App.Serializer.BinaryDeserialize<PlayerInit>(stream);
			Players.Join(pl);
		}

		private void handlePlayerLeaveUpdate(System.IO.BinaryReader stream)
		{
			int playerID = App.Serializer.BinaryDeserialize<int>(stream);
			Players.Leave(playerID);
		}

		/// <summary>
		/// Rejects team changes when teams are locked and the tank already has a team or initial
		/// team selection is disallowed.
		/// </summary>
		private void handleTankTeamUpdate(System.IO.BinaryReader stream)
		{
			TankTeamUpdate up = App.Serializer.BinaryDeserialize<TankTeamUpdate>(stream);
			ClientTank tank = Tanks[up.TankID];
			if (Mode.LockTeams && (tank.Team != 0 || Mode.DisallowInitTeamSelect))
				throw new InvalidOperationException("A tank's team cannot be changed since teams are locked.");
			tank.Team = up.NewTeam;
		}

		/// <summary>
		/// Moves the player and each of their tanks to the new team, then announces it.
		/// </summary>
		private void handlePlayerTeamUpdate(System.IO.BinaryReader stream)
		{
			PlayerTeamUpdate up = App.Serializer.BinaryDeserialize<PlayerTeamUpdate>(stream);
			Player player = Players[up.PlayerID];
			player.Team = up.NewTeam;
			foreach (ClientTank tank in Tanks)
				if (tank.Player == up.PlayerID)
					tank.Team = up.NewTeam;

			Messages.ShowPlayerTeamChanged(player, up.NewTeam);
		}

		/// <summary>
		/// Turret messages carry no type tag; aims for unknown tanks are skipped, not delayed.
		/// </summary>
		private void handleTurretUpdates()
		{
			while (turretUpdateChannel.QueuedMessageCount > 0)
			{
				TankTurretUpdate upd = App.Serializer.BinaryDeserialize<TankTurretUpdate>(turretUpdateChannel.DequeueMessage());

				if (Tanks.Exists(upd.TankID))
				{
					ClientTank tank = Tanks[upd.TankID];

					if (tank.Owner == Owner)
						throw new InvalidOperationException("The server does not have permission to update a tank owned by this client.");

					tank.SetNewAimLoc(upd.AimLoc, upd.InterpolateInterval);
				}
			}
		}

		/// <summary>
		/// When the base accepts the impact and no local bullet is passed, the client recomputes
		/// the damage from the bullet rules to show the impact effect at the point
		/// FindPointAtDirection gives for the tank's absolute direction.
		/// </summary>
		protected override bool updateTankImpact(Bullet bullet, BulletType type, int sourceTank, int victimID, int sourcePlayer, int sourceTeam, Direction relativeVictimLoc, double powerupFactor)
		{
			if (base.updateTankImpact(bullet, type, sourceTank, victimID, sourcePlayer, sourceTeam, relativeVictimLoc, powerupFactor))
			{
				ClientTank tank = Tanks[victimID];
				ImpactZone zone = tank.GetRelativeImpactZone(relativeVictimLoc);

				// the position where the bullet impacted the tank
				Vector impactPoint = tank.Position.FindPointAtDirection(tank.GetAbsoluteDirection(relativeVictimLoc));

				if (bullet == null)
				{
					BulletRules bulletRules = App.Rules.Tanks[type.TankType].Turrets[type.Turret].Bullet;

					int damageDone = CalcTankDamage(tank, bulletRules, relativeVictimLoc, powerupFactor, tank.ArmorFactor);

					Effects.CreateBulletImpact(type, impactPoint, tank.Location.DirectionTo(impactPoint), zone, (int)damageDone, 1.0);
				}

				return true;
			}
			return false;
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

		/// <summary>
		/// Data sent with the disconnect is a GameEnd, and an Unknown cause is treated as the host
		/// quitting. A timeout ends the game with HostNotResponding, end ID 0 and the local player
		/// and team data. Other causes are ignored.
		/// </summary>
		private void onServerDisconnected(object sender, DisconnectedEventArgs e)
		{
			if (e.Cause == DisconnectionCause.ReceivedData)
			{
				GameEnd end = App.Serializer.BinaryDeserialize<GameEnd>(e.Data);
				if (end.Cause == GameEndCause.Unknown) // no reason specified, must be a quit
					end = new GameEnd(GameEndCause.HostQuit, end.EndID, end.Players, end.Teams);
				Runner.End(end);
			}
			else if (e.Cause == DisconnectionCause.ConnectionTimedOut)
			{
				Runner.End(new GameEnd(GameEndCause.HostNotResponding, 0, Players.GetInitData(), Teams.GetInitData()));
			}
		}

		/// <summary>
		/// Handled directly in the event, with Enqueue cleared so the message is not also queued on
		/// the channel.
		/// </summary>
		private void onChatReceived(object sender, MessageReceivedEventArgs e)
		{
			e.Enqueue = false;

			string data = App.Serializer.BinaryDeserialize<string>(e.Data);

			Messages.ShowChatMessage(data);
		}

		private void onInfoBoxOkayClicked(object sender, EventArgs e)
		{
			Mode.OnInfoBoxOkayClicked();
		}

		#region IParent Members

		/// <summary>
		/// The chat is the game's only GUI child, at zero offset; it reports Down while the left
		/// button is held.
		/// </summary>
		InputState IParent.GetClientInputState(IGui child)
		{
			return (App.Mouse.ButtonIsDown(MouseButton.Left)) ? InputState.Down : InputState.Normal;
		}

		System.Drawing.Point IParent.GetRelativeChildOffset(IGui child)
		{
			return new System.Drawing.Point(0, 0);
		}

		System.Drawing.Point IParent.GetAbsoluteChildOffset(IGui child)
		{
			var offset = new System.Drawing.Point(0, 0);
			var thisOffset = ((IParent)this).GetRelativeChildOffset(child);

			return new System.Drawing.Point(offset.X + thisOffset.X,
				offset.Y + thisOffset.Y);
		}

		IEnumerable<IGui> IParent.GetChildren()
		{
			yield return chat;
		}

		/// <summary>
		/// Reports whether the chat reacted, or false when asked to stop at the chat or when there
		/// is no chat.
		/// </summary>
		bool IParent.CheckChildReacted(IGui stop)
		{
			if (stop == chat || chat == null)
				return false;
			else
				return chat.Reacted;
		}

		#endregion
		#endregion Methods 
	}
}
