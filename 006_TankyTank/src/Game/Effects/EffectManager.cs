/*
 * Turns game events (spawns, shots, impacts, deaths, track marks, pickups and floating text) into
 * particles and sounds for the client view. It keeps one particle system per depth level.
 * AddSprites hooks each system into the sprite renderer at its level, and Update advances the
 * systems and drops finished sounds. Each effect is checked by squared distance from the screen
 * center against MaxEffectsRangeSquared. Sound volume falls off linearly with distance through
 * getVolumeFactor, and a sound is not played when that factor is not positive. Particle motion is
 * drawn at random from the ranges in ParticlePhysicsRules, which SpecialEffectRules loads together
 * with its particle list and sound.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Halfling.Particles;
using Halfling.Particles.Dim2;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;
using Halfling.Graphics;
using Halfling.Interpolation;
using Halfling.Audio;
using Halfling.Timing;

using TankyTank.Game;
using TankyTank.Game.Tanks;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;

namespace TankyTank.Game.Effects
{
	/// <summary>
	/// Holds the per-depth particle systems and the sound instances it has started or been given,
	/// so those sounds can be stopped together.
	/// </summary>
	internal class EffectManager
	{
		ClientGame game;
		/// <summary>
		/// One system for each DepthLevel from MinValue to MaxValue inclusive, and slot i serves
		/// level MinValue + i; if MinValue were 2 and MaxValue 5 there would be four systems, with
		/// level 3 at slot 1.
		/// </summary>
		ParticleSystem[] particleSystems = new ParticleSystem[(int)DepthLevel.MaxValue - (int)DepthLevel.MinValue + 1];
		/// <summary>
		/// Filled by every effect that plays a sound and by AddSoundInstance, pruned of stopped
		/// sounds in Update and emptied by StopSounds.
		/// </summary>
		readonly HashSet<SoundInstance> soundInstances = new HashSet<SoundInstance>();

		public EffectManager(ClientGame game)
		{
			this.game = game;

			for (int i = 0; i < particleSystems.Length; i++)
				particleSystems[i] = new ParticleSystem();
		}

		/// <summary>
		/// Needed so the systems are drawn at all: each registered callback draws its own system at
		/// the clock's current time.
		/// </summary>
		public void AddSprites()
		{
			for (int i = 0; i < particleSystems.Length; i++)
				addParticleSystemSprites(i);
		}

		public void Update()
		{
			// Each system is stepped from the current clock time to the controller's next update
			// time.
			Time updateTime = game.App.Controller.NextUpdateTime;

			for (int i = 0; i < particleSystems.Length; i++)
				particleSystems[i].Update(game.App.Clock.Time, updateTime);

			// Removes null entries and finished sounds so the set does not keep growing during
			// play; AddSoundInstance does not filter out nulls.
			soundInstances.RemoveWhere(delegate(SoundInstance instance)
			{
				return instance == null || instance.IsStopped;
			});
		}

		/// <summary>
		/// Stops every tracked sound that is still playing, then forgets all of them, including
		/// those already stopped.
		/// </summary>
		public void StopSounds()
		{
			foreach (SoundInstance instance in soundInstances)
				if (instance != null && !instance.IsStopped)
					instance.Stop();
			soundInstances.Clear();
		}

		public void AddSoundInstance(SoundInstance instance)
		{
			soundInstances.Add(instance);
		}

		/// <summary>
		/// In team games the spawn effect takes the team's color, and otherwise the tank's own
		/// color; it plays at the interpolated position.
		/// </summary>
		public void CreateTankSpawn(ClientTank tank)
		{
			IntColor color;
			if (game.Teams.Count > 0)
				color = (IntColor)game.Teams[tank.Team].Color;
			else
				color = (IntColor)tank.Color;

			createSpecialEffect(game.Rules.General.TankSpawnEffect, tank.InterpolatedLocation, color);
		}

		/// <summary>
		/// Returns the started instance so the caller can control it, or null when the volume
		/// factor is zero or negative, meaning the shot is too far from the screen center.
		/// </summary>
		public SoundInstance CreateCannonFire(int tankType, int turret, Vector loc)
		{
			Halfling.Audio.Effect effect = game.Rules.Tanks[tankType].Turrets[turret].Sounds.Fire;
			double volFactor = getVolumeFactor(loc);

			if (volFactor > 0)
			{
				SoundInstance instance = game.App.Squawker.Play(effect.Sound, effect.Volume * volFactor, effect.Speed, false);
				soundInstances.Add(instance);
				return instance;
			}

			return null;
		}

		/// <summary>
		/// Works like CreateCannonFire with the turret's no-ammo sound, but the instance is only
		/// tracked and not returned.
		/// </summary>
		public void CreateNoAmmo(int tankType, int turret, Vector loc)
		{
			Halfling.Audio.Effect effect = game.Rules.Tanks[tankType].Turrets[turret].Sounds.NoAmmo;
			double volFactor = getVolumeFactor(loc);

			if (volFactor > 0)
			{
				SoundInstance instance = game.App.Squawker.Play(effect.Sound, effect.Volume * volFactor, effect.Speed, false);
				soundInstances.Add(instance);
			}
		}

		/// <summary>
		/// Unlike the other effects, impact particles are rotated to the bullet direction and
		/// scaled by damage, and the impact sound is scaled by damage as well.
		/// </summary>
		public void CreateBulletImpact(BulletType type, Vector loc, Direction dir, ImpactZone impact, int damage, double powerupFactor)
		{
			Bullets.BulletRules rules = game.Rules.Tanks[type.TankType].Turrets[type.Turret].Bullet;
			Vector center = game.GameScreenRect.Center;

			if (loc.DistanceSquaredTo(center) <= game.Rules.General.MaxEffectsRangeSquared)
			{
				// A non-negative override replaces the real damage for effect sizing: an override
				// of 10 with powerupFactor 1.5 gives damage 15, truncated to an int.
				if (rules.OverrideEffectDamageScaling >= 0)
					damage = (int)(rules.OverrideEffectDamageScaling * powerupFactor);

				SpecialEffectRules effectRules;
				switch (impact)
				{
				case ImpactZone.Front:
					effectRules = rules.ImpactEffects.Front;
					break;
				case ImpactZone.Side:
					effectRules = rules.ImpactEffects.Side;
					break;
				case ImpactZone.Rear:
					effectRules = rules.ImpactEffects.Rear;
					break;
				default:
					// Only Front, Side and Rear have effect rules, and any other zone throws.
					throw new NotImplementedException("Unknown impact type: " + impact);
				}

				foreach (SpecialEffectRules.ParticleRules particle in effectRules.Particles)
				{
					// Square-root scaling: damage 40 against TypicalDamageGFX 10 gives a scale of
					// 2, doubling both the rotated offset and the first frame's size, while damage
					// 10 keeps the scale at 1.
					double damageScale = Math.Sqrt(damage / (double)rules.ImpactEffects.TypicalDamageGFX);

					AnimatedParticle p = new AnimatedParticle
					{
						Location = new TerpVector2D(loc + (particle.Offset.Rotate(dir) * damageScale)),
						Depth = particle.DepthLevel.ToRenderable(),
						Rot = new TerpDirection(dir),
						Animation = particle.Animation,
						AnimationOffset = game.App.Clock.Time,
						DeadAt = Time.MaxValue,
						Size = new Vector(particle.Animation.Frames[0].Size.X * damageScale,particle.Animation.Frames[0].Size.Y * damageScale)
					};
					setParticlePhysics(p, particle.Physics);
					getParticleSystem(particle.DepthLevel).AddDelayed(p);
				}

				// Volume grows linearly with damage: damage 20 against TypicalDamageSFX 40 halves
				// the volume before the distance factor is applied, and zero damage plays nothing
				// because the factor must be positive.
				double volFactor = (double)damage / (double)rules.ImpactEffects.TypicalDamageSFX;
				volFactor *= getVolumeFactor(loc);
				if (volFactor > 0)
				{
					SoundInstance instance = game.App.Squawker.Play(effectRules.SoundEffect.Sound, effectRules.SoundEffect.Volume * volFactor, effectRules.SoundEffect.Speed, false);
					soundInstances.Add(instance);
				}
			}
		}

		/// <summary>
		/// Nothing is created unless the tank's interpolated position is within effects range, and
		/// debris additionally needs the ShowWreckage setting.
		/// </summary>
		public void CreateTankDeath(ClientTank tank)
		{
			Vector center = game.GameScreenRect.Center;

			if (tank.InterpolatedLocation.DistanceSquaredTo(center) <= game.Rules.General.MaxEffectsRangeSquared)
			{
				if (game.App.Settings.ShowWreckage)
					for (int i = 0; i < tank.Rules.Graphics.ChassisSprites.Length; i++)
					{
						ChassisSpriteRules rules = tank.Rules.Graphics.ChassisSprites[i];
						// Colorized sprites multiply the first frame's color by the tank color;
						// chassis pieces are cut around the tank's location at the chassis
						// rotation, on the lowest depth level.
						if (rules.Debris.CreatesDebris)
							createDeathEffectParticles(rules.Animation.Frames[0], (Color)(rules.Colorize ? (IntColor)tank.Color * rules.Animation.Frames[0].Color : rules.Animation.Frames[0].Color), tank.Location, tank.ChassisRot, rules.Debris.XLow, rules.Debris.XHigh, rules.Debris.YLow, rules.Debris.YHigh, DepthLevel.MinValue, rules.Debris.Physics);
					}

				if (game.App.Settings.ShowWreckage)
					for (int i = 0; i < tank.Rules.Turrets.Length; i++)
					{
						TurretRules turretRules = tank.Rules.Turrets[i];
						for (int j = 0; j < turretRules.Graphics.TurretSprites.Length; j++)
						{
							TurretSpriteRules rules = turretRules.Graphics.TurretSprites[j];
							// Turret pieces are centered on the turret location plus the sprite
							// offset rotated by that turret's own rotation.
							if (rules.Debris.CreatesDebris)
								createDeathEffectParticles(rules.Animation.Frames[0], (Color)(rules.Colorize ? (IntColor)tank.Color * rules.Animation.Frames[0].Color : rules.Animation.Frames[0].Color), tank.GetTurretLocation(i) + rules.Offset.Rotate(tank.GetTurretRot(i)), tank.GetTurretRot(i), rules.Debris.XLow, rules.Debris.XHigh, rules.Debris.YLow, rules.Debris.YHigh, DepthLevel.MinValue, rules.Debris.Physics);
						}
					}

				// The death effect runs whether or not wreckage is shown, tinted white.
				createSpecialEffect(tank.Rules.DeathEffect, tank.Location, (IntColor)Color.White);
			}
		}

		/// <summary>
		/// A track mark is left only when ShowTracks is on, the tank is in range and the map cell
		/// under it is trackable.
		/// </summary>
		public void CreateTankTracks(ClientTank tank)
		{
			Vector center = game.GameScreenRect.Center;
			if (game.App.Settings.ShowTracks)
				if (tank.InterpolatedLocation.DistanceSquaredTo(center) <= game.Rules.General.MaxEffectsRangeSquared)
				{
					Point xyUnder = game.Map.GetXYUnder(tank.InterpolatedLocation);
					if (game.Map.IsTrackable(xyUnder.X, xyUnder.Y))
					{
						// Velocities are zero, so the mark stays in place and only its alpha
						// changes: it starts at 255 and is driven by an AA of -33/1000.
						SpriteParticle p = new SpriteParticle
						{
							Sprite = tank.Rules.Graphics.Tracks,
							Position = new Rect
							{
								Size = tank.Rules.Graphics.Tracks.Size,
								Center = tank.InterpolatedLocation
							},
							Depth = DepthLevel.MinValue.ToRenderable(),
							Rot = new TerpDirection(tank.ChassisRot),
							Alpha = new TerpDouble(255),
							VX = 0,
							VY = 0,
							VR = 0,
							AA = -33f / 1000,
							DX = 1,
							DY = 1,
							DR = 1
						};
						getParticleSystem(DepthLevel.MinValue).Add(p);
					}
				}
		}

		public void CreateDoodadCollect(ClientDoodad doodad, ClientTank tank)
		{
			createSpecialEffect(doodad.Rules.CollectEffect, doodad.Location, (IntColor)Color.White);
		}

		/// <summary>
		/// Text is centered on loc at the top depth level and starts at alpha 255 with VA -3; it
		/// uses the same ShowTracks setting and range check as track marks.
		/// </summary>
		public void CreateFloatingText(string text, Vector loc, IntColor color)
		{
			Vector center = game.GameScreenRect.Center;
			if (game.App.Settings.ShowTracks)
				if (loc.DistanceSquaredTo(center) <= game.Rules.General.MaxEffectsRangeSquared)
				{
					TextParticle p = new TextParticle(game.App.Display, game.App.DefaultFont)
					{
						Position = new Rect(loc, Size.Empty),
						Color = color,
						Alpha = new TerpDouble(255),
						Depth = DepthLevel.MaxValue.ToRenderable(),
						VA = -3
					};
					p.Text.Text = text;
					p.Text.HAlignment = Halfling.Graphics.Text.HAlignment.Center;
					p.Text.VAlignment = Halfling.Graphics.Text.VAlignment.Center;
					p.Text.Color = color;

					getParticleSystem(DepthLevel.MaxValue).Add(p);
				}
		}

		/// <summary>
		/// Maps a depth level to its array slot by subtracting MinValue, the inverse of the cast in
		/// addParticleSystemSprites.
		/// </summary>
		ParticleSystem getParticleSystem(DepthLevel depthLevel)
		{
			return particleSystems[(int)depthLevel - (int)DepthLevel.MinValue];
		}

		/// <summary>
		/// Taking i as a parameter gives each delegate its own copy of the index; the depth level
		/// passed to the renderer is i + MinValue.
		/// </summary>
		void addParticleSystemSprites(int i)
		{
			game.SpriteRenderer.Add(delegate(Display d)
			{
				particleSystems[i].Draw(game.App.Display, game.App.Clock.Time);
			}, (DepthLevel)(i + DepthLevel.MinValue));
		}

		/// <summary>
		/// Shared by the spawn, death and pickup effects: it checks range, plays the sound when
		/// audible, and adds each particle at loc plus its unrotated offset, tinted with color.
		/// </summary>
		void createSpecialEffect(SpecialEffectRules eRules, Vector loc, IntColor color)
		{
			Vector center = game.GameScreenRect.Center;

			if (loc.DistanceSquaredTo(center) <= game.Rules.General.MaxEffectsRangeSquared)
			{
				Halfling.Audio.Effect effect = eRules.SoundEffect;
				if (getVolumeFactor(loc) > 0)
				{
					SoundInstance instance = game.App.Squawker.Play(effect.Sound, effect.Volume * getVolumeFactor(loc), effect.Speed, false);
					soundInstances.Add(instance);
				}

				foreach (SpecialEffectRules.ParticleRules particle in eRules.Particles)
				{
					AnimatedParticle p = new AnimatedParticle();
					p.Location.Reset(loc + particle.Offset);
					p.Depth = particle.DepthLevel.ToRenderable();
					p.Animation = particle.Animation;
					p.AnimationOffset = game.App.Clock.Time;
					p.Color = color;
					setParticlePhysics(p, particle.Physics);
					getParticleSystem(particle.DepthLevel).Add(p);
				}
			}
		}

		/// <summary>
		/// Linear falloff from the screen center. maxDist is the length of the view scale divided
		/// by the zoom ratio, using the user's tank or, when there is none, tank type 0. With
		/// maxDist 800 and a sound 200 away the base factor is 0.75; at 800 or more it is zero or
		/// negative, which callers treat as inaudible. The result is then multiplied by the global
		/// effect volume and the SFX volume setting.
		/// </summary>
		double getVolumeFactor(Vector loc)
		{
			Vector center = game.GameScreenRect.Center;
			Vector viewScale = game.UserTank != null ? game.UserTank.Rules.ViewScale : game.Rules.Tanks[0].ViewScale;
			double maxDist = viewScale.Magnitude / game.App.Settings.ZoomRatio;
			double curDist = center.DistanceTo(loc);
			return (((maxDist - curDist) / maxDist) * game.Rules.General.GlobalEffectVolume) * Constants.GetVolumeFactor(game.App.Settings.SfxVolume);
		}

		/// <summary>
		/// Breaks a sprite into a random grid of numX by numY pieces, each placed where it sits on
		/// the whole sprite; a zero count makes no pieces, so the loops never reach the divisions.
		/// </summary>
		void createDeathEffectParticles(Sprite sprite, Color color, Vector center, Direction rot, int xLow, int xHigh, int yLow, int yHigh, DepthLevel depthLevel, ParticlePhysicsRules physics)
		{
			Rect target = new Rect();
			target.Size = sprite.Size;
			target.Center = center;

			int numX = game.App.Rand.Int32(xLow, xHigh);
			int numY = game.App.Rand.Int32(yLow, yHigh);

			for (int i = 0; i < numX; i++)
				for (int j = 0; j < numY; j++)
					createDeathEffectParticle(sprite, color, target, rot, i, j, numX, numY, depthLevel, physics);
		}

		/// <summary>
		/// Cuts cell (x, y) from both the target rectangle and the sprite source: with a 40 by 30
		/// target and a 2 by 3 grid the cells are 20 by 10, and cell (1, 2) starts at X+20, Y+20.
		/// The cell center is then rotated around the target center so the pieces line up with the
		/// rotated sprite.
		/// </summary>
		void createDeathEffectParticle(Sprite sprite, Color color, Rect target, Direction rot, int x, int y, int numX, int numY, DepthLevel depthLevel, ParticlePhysicsRules physics)
		{
			Rect dest = new Rect();
			dest.Width = target.Width / numX;
			dest.X = target.X + (x * dest.Width);
			dest.Height = target.Height / numY;
			dest.Y = target.Y + (y * dest.Height);
			dest.Center = dest.Center.RotateAround(target.Center, rot);

			Rect thisSource = new Rect();
			thisSource.Width = sprite.Source.Width / numX;
			thisSource.X = sprite.Source.X + (thisSource.Width * x);
			thisSource.Height = sprite.Source.Height / numY;
			thisSource.Y = sprite.Source.Y + (thisSource.Height * y);

			Sprite s = new Sprite 
			{
				Texture = sprite.Texture,
				TextureMode = sprite.TextureMode,
				Color = (IntColor)color,
				Source = thisSource,
				Size = sprite.Size
			};

			SpriteParticle p = new SpriteParticle
			{
				Sprite = s,
				Position = dest,
				Depth = depthLevel.ToRenderable(),
				Rot = new TerpDirection(rot)
			};

			setParticlePhysics(p, physics);
			getParticleSystem(depthLevel).Add(p);
		}

		/// <summary>
		/// Sets each motion value at random between its rule's Low and High; with the rule
		/// defaults, the V and A values come out 0 and the D values 1.
		/// </summary>
		void setParticlePhysics(PhysicsParticle p, ParticlePhysicsRules physics)
		{
			p.VX = game.App.Rand.Double(physics.VXLow, physics.VXHigh);
			p.VY = game.App.Rand.Double(physics.VYLow, physics.VYHigh);
			p.VR = game.App.Rand.Double(physics.VRLow, physics.VRHigh);
			p.VA = game.App.Rand.Double(physics.VALow, physics.VAHigh);
			p.AX = game.App.Rand.Double(physics.AXLow, physics.AXHigh);
			p.AY = game.App.Rand.Double(physics.AYLow, physics.AYHigh);
			p.AR = game.App.Rand.Double(physics.ARLow, physics.ARHigh);
			p.AA = game.App.Rand.Double(physics.AALow, physics.AAHigh);
			p.DX = game.App.Rand.Double(physics.DXLow, physics.DXHigh);
			p.DY = game.App.Rand.Double(physics.DYLow, physics.DYHigh);
			p.DR = game.App.Rand.Double(physics.DRLow, physics.DRHigh);
			p.DA = game.App.Rand.Double(physics.DALow, physics.DAHigh);
		}
	}

	/// <summary>
	/// Low/High pairs bounding each random motion value set by setParticlePhysics; the V and A
	/// pairs default to 0, the D pairs to 1, and the angle pairs to the Optional default.
	/// </summary>
	[AutoSerializable]
	public class ParticlePhysicsRules
	{
		[Serial, Optional(0)] public readonly double VXLow;
		[Serial, Optional(0)] public readonly double VXHigh;
		[Serial, Optional(0)] public readonly double VYLow;
		[Serial, Optional(0)] public readonly double VYHigh;
		[Serial, Optional] public readonly Halfling.Geometry.Angle VRLow;
		[Serial, Optional] public readonly Halfling.Geometry.Angle VRHigh;
		[Serial, Optional(0)] public readonly double VALow;
		[Serial, Optional(0)] public readonly double VAHigh;
		[Serial, Optional(0)] public readonly double AXLow;
		[Serial, Optional(0)] public readonly double AXHigh;
		[Serial, Optional(0)] public readonly double AYLow;
		[Serial, Optional(0)] public readonly double AYHigh;
		[Serial, Optional] public readonly Halfling.Geometry.Angle ARLow;
		[Serial, Optional] public readonly Halfling.Geometry.Angle ARHigh;
		[Serial, Optional(0)] public readonly double AALow;
		[Serial, Optional(0)] public readonly double AAHigh;
		[Serial, Optional(1)] public readonly double DXLow;
		[Serial, Optional(1)] public readonly double DXHigh;
		[Serial, Optional(1)] public readonly double DYLow;
		[Serial, Optional(1)] public readonly double DYHigh;
		[Serial, Optional(1)] public readonly double DRLow;
		[Serial, Optional(1)] public readonly double DRHigh;
		[Serial, Optional(1)] public readonly double DALow;
		[Serial, Optional(1)] public readonly double DAHigh;
	}

	/// <summary>
	/// Defines one particle per ParticleRules entry plus one sound, as read by createSpecialEffect
	/// and CreateBulletImpact.
	/// </summary>
	[AutoSerializable]
	public class SpecialEffectRules
	{
		[AutoSerializable]
		public class ParticleRules
		{
			[Serial, Optional] public readonly Vector Offset;
			[Serial] public readonly DepthLevel DepthLevel;
			[Serial] public readonly AnimatedSprite Animation;
			[Serial] public readonly ParticlePhysicsRules Physics;
		}

		[Serial] public readonly ParticleRules[] Particles;
		[Serial] public readonly Halfling.Audio.Effect SoundEffect;
	}
}
