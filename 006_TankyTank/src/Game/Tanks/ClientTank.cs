namespace TankyTank.Game.Tanks
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	using Halfling;
	using Halfling.Audio;
	using Halfling.Geometry.Dim2;
	using Halfling.Graphics;
	using Halfling.Graphics.Text;
	using Halfling.Interpolation;
	using Halfling.Timing;

	using TankyTank.Game.Doodads;

	/// <summary>
	/// A tank in the game.
	/// </summary>
    internal class ClientTank : Tank
	{
		/// <summary>
		/// The game.
		/// </summary>
		private ClientGame game;

		/// <summary>
		/// Information used in interpolation.
		/// </summary>
		private TerpVector2D interpolatedLoc;
		/// <summary>
		/// Used in interpolation.
		/// </summary>
		private TerpDirection interpolatedChassisRot;
		/// <summary>
		/// Used in interpolation.
		/// </summary>
		private TerpDirection[] interpolatedTurretRots;
		/// <summary>
		/// Used in interpolation.
		/// </summary>
		private TerpDouble interpolatedHealth;
		/// <summary>
		/// Used in interpolation.
		/// </summary>
		private TerpDouble interpolatedAmmo;
		/// <summary>
		/// Used in interpolation.
		/// </summary>
		private TerpDouble interpolatedPowerfulFactor = new TerpDouble(1);
		/// <summary>
		/// Used in interpolation.
		/// </summary>
		private TerpDouble interpolatedInvisibility = new TerpDouble(255);
		/// <summary>
		/// Used in interpolation.
		/// </summary>
		private TerpDouble interpolatedArmor = new TerpDouble(0);

		/// <summary>
		/// The time the tank spawned.
		/// </summary>
		private Time spawnTime;

		/// <summary>
		/// The last fire time.
		/// </summary>
		private Time[] lastFireTimes;

		/// <summary>
		/// The loction of the info (tank bars and name).
		/// </summary>
		private Vector infoLoc;

		/// <summary>
		/// Renders the player's name.
		/// </summary>
		private TextRenderer nameRenderer;

		/// <summary>
		/// The sound instances played by the tank.
		/// </summary>
		private readonly List<SoundInstance> soundInstances = new System.Collections.Generic.List<Halfling.Audio.SoundInstance>();

		/// <summary>
		/// Creates a new client tank.
		/// </summary>
		/// <param name="game">The game.</param>
		/// <param name="init">The init.</param>
		public ClientTank(ClientGame game, TankInit init)
			: base(game, init)
		{
			// Keeps the ClientGame reference, which the base class only holds as its own type.
			this.game = game;

			// Setup interpolation.
			interpolatedLoc = new TerpVector2D(init.Position.Location);
			interpolatedChassisRot = new TerpDirection(init.Position.ChassisRot);
			interpolatedTurretRots = new TerpDirection[Rules.Turrets.Length];
			for (int i = 0; i < interpolatedTurretRots.Length; ++i)
			{
				// Turret rotations start from the base tank's value, so there is no swing from
				// zero on the first frame.
				interpolatedTurretRots[i] = new TerpDirection(GetTurretRot(i));
			}
			interpolatedHealth = new TerpDouble(init.Health);
			interpolatedAmmo = new TerpDouble(init.Ammo);

			// Setup the spawn time.
			spawnTime = game.App.Clock.Time;

			// Setup the last fire time.
			lastFireTimes = new Time[Rules.Turrets.Length];
			for (int i = 0; i < lastFireTimes.Length; ++i)
			{
				// MinValue keeps every turret outside its firing window until its first shot.
				lastFireTimes[i] = Time.MinValue;
			}
		}
		/// <summary>
		/// Runs once per game update. Each target is set to arrive by the next update, so motion
		/// stays smooth between updates.
		/// </summary>
		public override void Update()
		{
			// Update the actual tank.
			base.Update();

			// Update interpolated position
			interpolatedLoc.SetValue(game.App.Clock.Time, Location, game.App.Controller.NextUpdateTime);

			// Update interpolated rotation
			interpolatedChassisRot.SetValue(game.App.Clock.Time, ChassisRot, game.App.Controller.NextUpdateTime);

			// Create tank track effects.
			if (Velocity.Magnitude > 1 && Invisibility == TankInvisibility.None)
			{
				// Cloaked tanks leave no tracks, so the tracks cannot give away where they are.
				game.Effects.CreateTankTracks(this);
			}
			
			// Remove unused sound instances.
			soundInstances.RemoveAll(instance => instance == null || instance.IsStopped);
		}
		/// <summary>
		/// Only turrets whose rotation changed are given a new target, so steady turrets keep
		/// interpolating without restarting.
		/// </summary>
		public override void SetNewAimLoc(Vector aimLoc, int interpolateInterval)
		{
			// Do the default behavior.
			base.SetNewAimLoc(aimLoc, interpolateInterval);

			// For all the turrets which changed, interpolate.
			for (int i = 0; i < Rules.Turrets.Length; ++i)
			{
				if (GetTurretRot(i) != interpolatedTurretRots[i].EndValue)
				{
					// The interpolation ends a number of update intervals after the current update
					// time, not after the current clock time.
					Time endTime = game.App.Controller.UpdateTime + (game.App.Controller.UpdateInterval * interpolateInterval);
					interpolatedTurretRots[i].SetValue(game.App.Clock.Time, GetTurretRot(i), endTime);
				}
			}
		}
		/// <summary>
		/// The health bar eases to the new health over BarInterpolateInterval instead of jumping.
		/// </summary>
		public override void Damage(int damage, double goo, int sourcePlayer, int sourceTeam, Vector kick)
		{
			base.Damage(damage, goo, sourcePlayer, sourceTeam, kick);

			// Update interpolated health.
			if (Health != interpolatedHealth.EndValue)
			{
				interpolatedHealth.SetValue(game.App.Clock.Time, Health, game.App.Controller.UpdateTime + game.Rules.General.BarInterpolateInterval);
			}
		}
		/// <summary>
		/// The effect is created before the base call, which may change the doodad state the effect
		/// depends on.
		/// </summary>
		public override void Collect(int doodadID)
		{
			// Do the effect.
			ClientDoodad d = game.Doodads[doodadID];
			game.Effects.CreateDoodadCollect(d, this);

			// Do the default behavior.
			base.Collect(doodadID);
		}
		/// <summary>
		/// The kill message is skipped if either player has already left the game.
		/// </summary>
		public override void Kill(int sourcePlayer, int sourceTeam)
		{
			// Do the default behavior.
			base.Kill(sourcePlayer, sourceTeam);

			// Do the effect.
			game.Effects.CreateTankDeath(this);

			// Drop the KIA message.
			if (game.Players.Exists(Player) && game.Players.Exists(sourcePlayer))
			{
				// Team 0 is treated as no team, so killing a team-0 tank always counts as an enemy
				// kill.
				if (Player == sourcePlayer)
					game.Messages.ShowPlayerSuicide(game.Players[Player]);
				else if (Team == sourceTeam && Team != 0)
					game.Messages.ShowTeammateKill(game.Players[Player], game.Players[sourcePlayer]);
				else
					game.Messages.ShowEnemyKill(game.Players[Player], game.Players[sourcePlayer]);
			}

			// Remove the user if it's killed (in case of autospawn)
			if (game.UserTank == this)
			{
				// Clearing this before the respawn prompt means an automatic respawn does not keep
				// the dead tank as the user tank.
				game.ClearUserTank();
			}

			// Possibly show the spawn popup.
			if (Owner == game.Owner && game.Mode.CanSpawn)
			{
				// With forced random tanks there is no tank choice to make, so the respawn is
				// requested straight away when there are no teams or the player's team is fixed.
				if (game.Mode.ForceRandomTanks && (game.Teams.Count == 0 || (game.Players[game.PlayerID].Team != 0 && game.Mode.LockTeams)))
				{
					game.SendRespawnRequest(new RespawnRequest(UniqueID));
				}
				else
				{
					game.App.Assets.SelectTankPopup.UnhideAfter(512);
				}
				if (game.App.Settings.AutoSpawn)
				{
					game.AutoSpawnCountdown = game.Mode.RespawnDelay;
				}
			}

			// Stop the tank sound.
			foreach (SoundInstance si in soundInstances)
			{
				if (si != null && !si.IsStopped)
					si.Stop();
			}
			// Every sound is stopped, then the list is cleared, so a dead tank never leaves sounds
			// looping.
			soundInstances.Clear();
		}
		/// <summary>
		/// Rebuilds every drawn value from the interpolators for the current clock, and stores
		/// infoLoc for DrawInfo to use later.
		/// </summary>
		public void AddSprites()
		{
			// Determine current time.
			Time curTime = game.App.Clock.Time;

			// Determine location (interpolated).
			Vector loc = interpolatedLoc.Interpolate(curTime);

			// Determine chassis rot (interpolated)
			Direction chassisRot = interpolatedChassisRot.Interpolate(curTime);

			// Determine turret rots (interpolated)
			Direction[] turretRots = new Direction[Rules.Turrets.Length];
			for (int i = 0; i < Rules.Turrets.Length; ++i)
			{
				turretRots[i] = GetInterpolatedTurretRot(i);
			}

			// Determine the target invisibility level.
			byte target;
			if (Invisibility == TankInvisibility.None)
			{
				target = 255;
			}
			else if (Invisibility == TankInvisibility.Partial || this == game.UserTank || (Team != 0 && Team == game.Players[game.PlayerID].Team))
			{
				target = game.Rules.General.PartialInvisibilityAlpha;
			}
			else
			{
				target = game.Rules.General.TotalInvisibilityAlpha;
			}
			if (interpolatedInvisibility.EndValue != target)
			{
				// Cloaking fades over half a second instead of snapping.
				interpolatedInvisibility.SetValue(game.App.Clock.Time, target, game.App.Clock.Time + new Time(0.5));
			}
			
			// Determine the move mode.
			TankMovementMode mode;
			TankInput i2 = getInput();
			// Holding both rotate keys counts as not rotating.
			if (i2.MoveForeward)
			{
				if (i2.RotateLeft && !i2.RotateRight)
				{
					mode = TankMovementMode.ForwardLeft;
				}
				else if (i2.RotateRight && !i2.RotateLeft)
				{
					mode = TankMovementMode.ForwardRight;
				}
				else
				{
					mode = TankMovementMode.Forward;
				}
			}
			else if (i2.MoveBackward)
			{
				if (i2.RotateLeft && !i2.RotateRight)
				{
					mode = TankMovementMode.ReverseLeft;
				}
				else if (i2.RotateRight && !i2.RotateLeft)
				{
					mode = TankMovementMode.ReverseRight;
				}
				else
				{
					mode = TankMovementMode.Reverse;
				}
			}
			else
			{
				if (i2.RotateLeft && !i2.RotateRight)
				{
					mode = TankMovementMode.Left;
				}
				else if (i2.RotateRight && !i2.RotateLeft)
				{
					mode = TankMovementMode.Right;
				}
				else
				{
					mode = TankMovementMode.None;
				}
			}

			// Determine the tank alpha.
			byte alpha;
			if (game.App.Clock.Time < spawnTime + game.Rules.General.TankSpawnFadeInTime)
			{
				// Fades in linearly from spawn; halfway through the fade-in time, the alpha is
				// 127.
				alpha = (byte)(((game.App.Clock.Time - spawnTime) / game.Rules.General.TankSpawnFadeInTime) * 255);
			}
			else
			{
				alpha = 255;
			}
			
			// Determine the target powerful factor.
			double targetFactor = SqrtPowerfulFactor;
			if (interpolatedPowerfulFactor.EndValue != targetFactor)
			{
				interpolatedPowerfulFactor.SetValue(game.App.Clock.Time, targetFactor, game.App.Clock.Time + new Time(0.5));
			}

			// Determine the target armor factor: 0 without the armor powerup, 1 with it.
			double targetArmor = (ArmorFactor == 1 ? 0 : 1);
			if (interpolatedArmor.EndValue != targetArmor)
			{
				interpolatedArmor.SetValue(game.App.Clock.Time, targetArmor, game.App.Clock.Time + new Time(0.5));
			}

			// Add the sprites, which are rendered by TankRenderer.
			TankRenderer.AddSprites(game.App, game.SpriteRenderer, Rules, Color, curTime, loc, chassisRot, turretRots,
				lastFireTimes, new Vector(1, 1), (byte)interpolatedInvisibility.Interpolate(game.App.Clock.Time),
				SpeedyFactor, interpolatedPowerfulFactor.Interpolate(game.App.Clock.Time),
				interpolatedArmor.Interpolate(game.App.Clock.Time), mode, (double)Health / Rules.Combat.MaxHealth, GooLevel, alpha);

			// Add the team circles, if necessary.
			addTeamCircleSprites();

			// Determine info location.
			infoLoc = interpolatedLoc.Interpolate(curTime);
			// When the view rotates, the offset turns with it, so the bars stay above the tank on
			// the screen.
			Vector offset = new Vector(0, game.Rules.General.TankInfoVerticalOffset);
			if (game.App.Settings.RotateView)
				offset = offset.Rotate(game.CurViewRot);
			infoLoc = infoLoc + offset;
			// Turns the world position into screen space, for drawing under the identity
			// transforms set up in the tank manager.
			infoLoc = (Vector)game.App.Display.TransformVector((Halfling.Geometry.Dim3.Vector)infoLoc);
		}
		/// <summary>
		/// Must be called after AddSprites in the same frame, since it reads infoLoc.
		/// </summary>
		public void DrawInfo()
		{
			byte alpha = getInfoAlpha();
			if (Invisibility == TankInvisibility.None || this == game.UserTank || (Team != 0 && Team == game.Players[game.PlayerID].Team))
			{
				// With the HUD hidden, the user's own bars always draw at full alpha whatever the
				// cursor distance.
				game.DrawTankBars(this, infoLoc, !game.App.Settings.ShowHud && game.UserTank == this ? (byte)255 : alpha);
			}
			drawNameText(alpha);
		}
		/// <summary>
		/// Keeps the smoothed turret rotation within its arc around the current chassis rotation,
		/// which changes between turret updates.
		/// </summary>
		public Direction GetInterpolatedTurretRot(int turret)
		{
			// Get the last position
			TurretRules tRules = Rules.Turrets[turret];
			Direction last = interpolatedTurretRots[turret].Interpolate(game.App.Clock.Time);
			
			// Compare it with the turret rotation (before arc constraint), and if it's too far off, adjust it.
			if (last.AngularDistanceTo(tRules.Direction + InterpolatedChassisRot) <= tRules.Arc / 2)
			{
				return last;
			}

			// Things are a bit off, so rotate the last direction towards where it should be.
			return (tRules.Direction + InterpolatedChassisRot).RotateToward(last, tRules.Arc / 2);
		}

		/// <summary>
		/// Gets the interpolated location of the tank.
		/// </summary>
		public Vector InterpolatedLocation
		{
			get
			{
				return interpolatedLoc.Interpolate(game.App.Clock.Time);
			}
		}

		/// <summary>
		/// Gets the interpolated chassis rotation of the tank.
		/// </summary>
		public Direction InterpolatedChassisRot
		{
			get
			{
				return interpolatedChassisRot.Interpolate(game.App.Clock.Time);
			}
		}

		/// <summary>
		/// Gets the interpolated health.
		/// </summary>
		public double InterpolatedHealth
		{
			get
			{
				return interpolatedHealth.Interpolate(game.App.Clock.Time);
			}
		}

		/// <summary>
		/// Gets the interpolated ammo.
		/// </summary>
		public double InterpolatedAmmo
		{
			get
			{
				return interpolatedAmmo.Interpolate(game.App.Clock.Time);
			}
		}

		/// <summary>
		/// Gets the alpha (and whether it should draw) based on the proximity.
		/// </summary>
		/// <returns>The alpha.</returns>
		private byte getInfoAlpha()
		{
			// Alpha fades linearly between the two distances; with full at 100 and none at 300, a
			// distance of 200 gives 127.
			double dist = game.CursorWorldLoc.DistanceTo(InterpolatedLocation);
			double none = game.Rules.General.TankInfoProximityNone;
			double full = game.Rules.General.TankInfoProximityFull;

			if (dist > none)
				return 0;
			else if (dist > full)
				return (byte)((1 - ((dist - full) / (none - full))) * 255);
			else
				return 255;
		}
		/// <summary>
		/// Adds two team-colored rings under the tank, at the lowest depth so they draw beneath
		/// everything else.
		/// </summary>
		private void addTeamCircleSprites()
		{
			// Don't do it if there are no teams!
			if (game.Teams.Count == 0)
				return;

			// Don't draw it if invisible, except if it's own tank or team.
			if (Invisibility != TankInvisibility.None && this != game.UserTank && (Team == 0 || Team != game.Players[game.PlayerID].Team))
			{
				return;
			}

			// First circle.
			{
				// Determine the time.
				Time curTime = game.App.Clock.Time;

				// Determine the rectangle.
				Rect rect = new Rect();
				rect.Size = Rules.Graphics.TeamCircle1.Size;
				rect.Center = interpolatedLoc.Interpolate(curTime);

				// Set up the display.
				game.App.Display.State.SetTo(Rules.Graphics.TeamCircle1);

				// Determine the rotation.  It can't be directly animated because of the way rotation works (do no want it going from
				// 0 to 360 degrees in just a few frames ever, it's okay if the frames throw it off every now and then).
				Time rotInterval = Rules.Graphics.TeamCircle1RotInterval;
				// Team 0 and the animation setting both leave the ring still.
				Direction rotation = ((Team == 0 || !game.App.Settings.AnimateTeamCircles) ? (Direction)0 : (Direction)((curTime % rotInterval) / rotInterval * (Math.PI * 2)));

				// Determine the quad.
				Quad q = new Quad(rect, DepthLevel.MinValue.ToRenderable(), 0, 0, rotation, new Vector(0.5, 0.5),
					(IntColor)game.Teams[Team].Color, Rules.Graphics.TeamCircle1.Source, Rules.Graphics.TeamCircle1.Source2);

				// Draw the quad.
				game.SpriteRenderer.Add(q, Rules.Graphics.TeamCircle1, DepthLevel.MinValue);
			}

			// Second circle.
			{
				// Determine the time.
				Time curTime = game.App.Clock.Time;

				// Determine the rectangle.
				Rect rect = new Rect();
				rect.Size = Rules.Graphics.TeamCircle2.Size;
				rect.Center = interpolatedLoc.Interpolate(curTime);

				// Set up the display.
				game.App.Display.State.SetTo(Rules.Graphics.TeamCircle2);

				// Determine the rotation.  It can't be directly animated because of the way rotation works (do no want it going from
				// 0 to 360 degrees in just a few frames ever, it's okay if the frames throw it off every now and then).
				Time rotInterval = Rules.Graphics.TeamCircle2RotInterval;
				Direction rotation = ((Team == 0 || !game.App.Settings.AnimateTeamCircles) ? (Direction)0 : (Direction)((curTime % rotInterval) / rotInterval * (Math.PI * 2)));

				// Determine the quad.
				Quad q = new Quad(rect, DepthLevel.MinValue.ToRenderable(), 0, 0, rotation, new Vector(0.5, 0.5),
					(IntColor)game.Teams[Team].Color, Rules.Graphics.TeamCircle2.Source, Rules.Graphics.TeamCircle2.Source2);

				// Draw the quad.
				game.SpriteRenderer.Add(q, Rules.Graphics.TeamCircle2, DepthLevel.MinValue);
			}
		}
		private void drawNameText(byte alpha)
		{
			// Names of cloaked enemies are hidden, by the same rule as the bars.
			if (Invisibility == TankInvisibility.None || this == game.UserTank || (Team != 0 && Team == game.Players[game.PlayerID].Team))
			{
				if (game.Players.Exists(Player))
				{
					if (nameRenderer == null)
					{
						// Created once and reused for each later name draw.
						nameRenderer = new TextRenderer(game.App.Display, game.App.DefaultFont);
						nameRenderer.Clip = false;
						nameRenderer.HAlignment = HAlignment.Center;
						nameRenderer.VAlignment = VAlignment.Top;
						nameRenderer.Depth = 0.65f;
					}
					Vector loc = infoLoc;
					IntRect destRect = new IntRect();
					destRect.X = (int)loc.X;
					// The info offset is taken back out, so the name sits at its own offset from
					// the tank.
					destRect.Y = (int)(loc.Y + game.Rules.General.TankNameVerticalOffset - game.Rules.General.TankInfoVerticalOffset);
					destRect.Width = 0;
					destRect.Height = 0;
					nameRenderer.Color = (IntColor)Color.FromArgb(alpha, Color);
					nameRenderer.Position = destRect;
					nameRenderer.Text = game.Players[Player].PrintedName;
					nameRenderer.Draw(game.App.Display);
				}
				else
				{
					// Drops the renderer once the player is gone, and makes a new one if the
					// player comes back.
					nameRenderer = null;
				}
			}
		}
		protected override void onBulletFired(int turret)
		{
			// Update the last fire time (for the firing animation).
			if (!Rules.Turrets[turret].EffectOnBurst)
			{
				// The firing time is recorded either at fire or at burst, never at both, depending
				// on EffectOnBurst.
				lastFireTimes[turret] = game.App.Clock.Time;
				
				// Effect.
				SoundInstance effects = game.Effects.CreateCannonFire(Type, turret, Location);
				if (effects != null)
					soundInstances.Add(effects);
			}
		}
		protected override void onBulletBurst(int turret)
		{
			// Update the last fire time (for the firing animation).
			if (Rules.Turrets[turret].EffectOnBurst)
			{
				lastFireTimes[turret] = game.App.Clock.Time;

				// Effect.
				SoundInstance effects = game.Effects.CreateCannonFire(Type, turret, Location);
				if (effects != null)
					soundInstances.Add(effects);
			}
		}
		protected override void onAmmoChanged()
		{
			// Update interpolated ammo.
			if (Ammo != interpolatedAmmo.EndValue)
			{
				// The ammo bar eases over the same interval as the health bar.
				interpolatedAmmo.SetValue(game.App.Clock.Time, Ammo, game.App.Controller.UpdateTime + game.Rules.General.BarInterpolateInterval);
			}
		}
		protected override void onNoAmmo(int turret)
		{
			game.Effects.CreateNoAmmo(Type, turret, Location);
		}
	}
}
