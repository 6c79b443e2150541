namespace TankyTank.Game.Tanks
{
	using System;
	using System.Drawing;

	using Halfling.Geometry.Dim2;
	using Halfling.Graphics;
	using Halfling.Timing;

	/// <summary>
	/// Renders a tank.
	/// </summary>
	internal static class TankRenderer
	{
		/// <summary>
		/// Adds a tank's sprites to a sprite renderer.
		/// </summary>
		/// <param name="app">The application.</param>
		/// <param name="sr">The sprite renderer.</param>
		/// <param name="tankRules">The rules for the tank type.</param>
		/// <param name="color">The tank's color.  Note that it should just be drawn as is.  That is, the system color may try to override this.</param>
		/// <param name="time">The time at which it is being rendered.</param>
		/// <param name="loc">The location.</param>
		/// <param name="rot">The chassis rotation.</param>
		/// <param name="turretRots">The turret rotations.  Note that only the values of existing turrets in the argument are supplied.</param>
		/// <param name="lastFireTimes">The times the last bullets from turrets were fired.</param>
		/// <param name="scale">The tank scale.</param>
		/// <param name="invisibilityAlpha">The level of invisibility, represented as an alpha value.</param>
		/// <param name="speedPowerupFactor">The speed powerup factor.</param>
		/// <param name="powerfulFactor">The powerful powerup factor.  Note that it must not exceed the max allowed factor, but since that is a client value we cannot verify that.</param>
		/// <param name="armorFactor">The armor powerup factor.  Note that it must not exceed the max allowed factor, but since that is a client value we cannot verify that.</param>
		/// <param name="moveMode">The tank's movement mode.</param>
		/// <param name="damage">The damage of the tank, from 0 to 1, inclusive.</param>
		/// <param name="gooLevel">The level of goo, from 0 to 1, inclusive.</param>
		/// <param name="alpha">The alpha.</param>
		public static void AddSprites(App app, SpriteRenderer sr, TankRules tankRules, Color color, Time time, Vector loc, Direction rot, Direction[] turretRots, Time[] lastFireTimes, Vector scale, byte invisibilityAlpha, double speedPowerupFactor, double powerfulFactor, double armorFactor, TankMovementMode moveMode, double damage, double gooLevel, byte alpha)
		{
			// Used in both chassis and turret rendering.
			Rect rect = new Rect();
			// Reused for every chassis and turret sprite; its value is always set again before
			// each Quad is built from it.
			Sprite sprite;
			IntColor color2;
			// Only the alpha varies, so multiplying by this color fades a sprite toward the
			// cloaking level without tinting it.
			IntColor invisibilityColor = new IntColor(invisibilityAlpha, 255, 255, 255);

			// Chassis Sprites
			for (int i = 0; i < tankRules.Graphics.ChassisSprites.Length; ++i)
			{
				ChassisSpriteRules cRules = tankRules.Graphics.ChassisSprites[i];

				// High-detail sprites are skipped entirely at low detail, so they are not even
				// drawn as static frames.
				if (!app.Settings.HighDetail && cRules.HighDetail)
					continue;
				
				// First check: Animate mode
				// During this switch block, use and factor are set.
				bool use;
				double factor;
				// Every chassis mode except None scales the animation clock by the speed powerup,
				// so tracks run faster on a sped-up tank while the idle animation stays at normal
				// speed.
				switch (moveMode)
				{
					case TankMovementMode.None:
						use = (cRules.AnimateMode & ChassisAnimateMode.Still) != 0;
						factor = 1;
						break;
					case TankMovementMode.Forward:
						use = (cRules.AnimateMode & ChassisAnimateMode.Forward) != 0;
						factor = speedPowerupFactor;
						break;
					case TankMovementMode.Reverse:
						use = (cRules.AnimateMode & ChassisAnimateMode.Reverse) != 0;
						factor = speedPowerupFactor;
						break;
					case TankMovementMode.ForwardLeft:
						use = (cRules.AnimateMode & ChassisAnimateMode.ForwardLeft) != 0;
						factor = speedPowerupFactor;
						break;
					case TankMovementMode.ForwardRight:
						use = (cRules.AnimateMode & ChassisAnimateMode.ForwardRight) != 0;
						factor = speedPowerupFactor;
						break;
					case TankMovementMode.ReverseLeft:
						use = (cRules.AnimateMode & ChassisAnimateMode.ReverseLeft) != 0;
						factor = speedPowerupFactor;
						break;
					case TankMovementMode.ReverseRight:
						use = (cRules.AnimateMode & ChassisAnimateMode.ReverseRight) != 0;
						factor = speedPowerupFactor;
						break;
					case TankMovementMode.Left:
						use = (cRules.AnimateMode & ChassisAnimateMode.Left) != 0;
						factor = speedPowerupFactor;
						break;
					case TankMovementMode.Right:
						use = (cRules.AnimateMode & ChassisAnimateMode.Right) != 0;
						factor = speedPowerupFactor;
						break;
					default:
						// A new movement mode must be added here, or rendering throws for any tank
						// in that mode.
						throw new NotImplementedException("Unknown TankMovementMode '" + moveMode + "'.");
				}

				// Second check: Damage
				if (use)
				{
					// The damage band is open below and closed above, so bands such as (0, 0.5]
					// and (0.5, 1] cover every value once; a damage of exactly 0 matches no band
					// whose low end is 0.
					use &= (damage > cRules.DamageLow) && (damage <= cRules.DamageHigh);
				}

				// Third check:  Armor
				if (use)
				{
					// Same half-open rule as damage: with an armor factor of 0 a band must start
					// below 0 to match.
					use &= (armorFactor > cRules.ArmorLow) && (armorFactor <= cRules.ArmorHigh);
				}
				
				// Final use check.
				if (!use && !cRules.Static)
					continue;

				// Fourth check - goo.
				if (gooLevel <= 0 && cRules.Goo)
					continue;

				// Determine the position.
				Vector pos = loc + Vector.ComponentMultiply(cRules.Offset.Rotate(rot), scale) + cRules.ShadowOffset;

				// Determine goo color.
				byte gooAlpha = (cRules.Goo ? (byte)(255 * gooLevel) : (byte)255);
				// For a goo sprite at goo level 0.5 the alpha is 127, so the goo fades in and out
				// with the level.
				IntColor gooColor = new IntColor(gooAlpha, 255, 255, 255);

				// Determine the sprite.
				if (!use)
				{
					// A static sprite that fails a check still draws, frozen on its first frame.
					sprite = cRules.Animation.Frames[0];
				}
				else
				{
					// Multiplying the time by the speed factor advances the frame sequence faster;
					// at factor 2 a 1-second cycle plays in 0.5 seconds.
					sprite = cRules.Animation.GetSprite(time * factor);
				}
				
				// Determine the full area.
				rect.Size = new Vector(sprite.Size.X * scale.X, sprite.Size.Y * scale.Y);
				rect.Center = pos;

				// Determine the color.
				color2 = (cRules.Colorize ? (IntColor)color * sprite.Color : sprite.Color) * invisibilityColor * gooColor;

				// Determine rotation.
				Direction quadRot = rot;
				if (cRules.Rotating)
				{
					Time interval = cRules.RotateInterval;
					// Adds a steady spin: the fraction of the interval elapsed, times a full turn.
					// With a 2-second interval, at 0.5 seconds the sprite is a quarter turn past
					// the chassis.
					quadRot = (Direction)(quadRot + ((time % interval) / interval * (Math.PI * 2)));
				}

				// Add the sprite.
				Quad q = new Quad(rect, cRules.DepthLevel.ToRenderable(), 0, 0, quadRot, new Vector(0.5, 0.5), color2, sprite.Source, sprite.Source2);

				// Rotate source 1, if needed.
				if (cRules.Source1Rotating)
				{
					Time interval = cRules.Source1RotateInterval;
					Direction rotAmount = (Direction)((time % interval) / interval * (Math.PI * 2));
					Vector center = sprite.Source.Center;
					// Spins the texture coordinates around the source center, so the image turns
					// inside a quad that stays put.
					q.V1.Tex = (Vec2)((Vector)q.V1.Tex).RotateAround(center, rotAmount);
					q.V2.Tex = (Vec2)((Vector)q.V2.Tex).RotateAround(center, rotAmount);
					q.V3.Tex = (Vec2)((Vector)q.V3.Tex).RotateAround(center, rotAmount);
					q.V4.Tex = (Vec2)((Vector)q.V4.Tex).RotateAround(center, rotAmount);
				}

				// Rotate source 2, if needed.
				if (cRules.Source2Rotating)
				{
					Time interval = cRules.Source2RotateInterval;
					Direction rotAmount = (Direction)((time % interval) / interval * (Math.PI * 2));
					Vector center = sprite.Source2.Center;
					q.V1.Tex2 = (Vec2)((Vector)q.V1.Tex2).RotateAround(center, rotAmount);
					q.V2.Tex2 = (Vec2)((Vector)q.V2.Tex2).RotateAround(center, rotAmount);
					q.V3.Tex2 = (Vec2)((Vector)q.V3.Tex2).RotateAround(center, rotAmount);
					q.V4.Tex2 = (Vec2)((Vector)q.V4.Tex2).RotateAround(center, rotAmount);
				}

				// Depth level decides draw order, so it is passed both into the quad and to the
				// renderer.
				sr.Add(q, sprite, cRules.DepthLevel);
			}

			// Turret sprites.
			for (int t = 0; t < tankRules.Turrets.Length; ++t)
			{
				TurretRules tRules = tankRules.Turrets[t];
				// Turret offsets are scaled and rotated with the chassis, so turrets stay fixed to
				// the hull as it turns.
				Vector turretOffset = Vector.ComponentMultiply(tRules.TurretOffset, scale);
				Vector turretLoc = loc + turretOffset.Rotate(rot);
				// Requires turretRots and lastFireTimes to have one entry per turret in the rules.
				Direction turretRot = turretRots[t];

				for (int i = 0; i < tRules.Graphics.TurretSprites.Length; ++i)
				{
					TurretSpriteRules cRules = tRules.Graphics.TurretSprites[i];

					if (!app.Settings.HighDetail && cRules.HighDetail)
						continue;
				
					// First check: Animate mode
					// During this if block, use and time2 are set.
					bool use;
					Time time2 = Time.Zero;
					// The firing window lasts one full pass of the animation after the last shot;
					// with an interval of 0.1 and 5 frames, that is 0.5 seconds.
					if (time < lastFireTimes[t] + (cRules.Animation.Interval * cRules.Animation.Frames.Length))
					{
						if ((cRules.AnimateMode & TurretAnimateMode.Firing) != 0)
						{
							use = true;
							// Starting one interval in makes the firing animation start on its
							// second frame at the moment of firing.
							time2 = time - lastFireTimes[t] + cRules.Animation.Interval;
						}
						else
						{
							use = false;
						}
					}
					else
					{
						if ((cRules.AnimateMode & TurretAnimateMode.Still) != 0)
						{
							use = true;
							time2 = time;
						}
						else
						{
							use = false;
						}
					}

					// Second check: Damage
					if (use)
					{
						// Turret sprites use the damage band only; armor does not pick turret
						// sprites.
						use &= (damage > cRules.DamageLow) && (damage <= cRules.DamageHigh);
					}
				
					// Final use check.
					if (!use && !cRules.Static)
						continue;

					// Determine the position.
					Vector pos = turretLoc +
						Vector.ComponentMultiply(cRules.Offset.Rotate(turretRot), scale * powerfulFactor) + cRules.ShadowOffset;

					// Determine the sprite.
					if (!use)
					{
						// A static sprite that fails a check still draws, frozen on its first
						// frame.
						sprite = cRules.Animation.Frames[0];
					}
					else
					{
						sprite = cRules.Animation.GetSprite(time2);
					}
				
					// Determine the full area.
					rect.Size = new Vector(sprite.Size.X * scale.X * powerfulFactor, sprite.Size.Y * scale.Y * powerfulFactor);
					rect.Center = pos;

					// Determine the color.
					color2 = cRules.Colorize ? (IntColor)color * sprite.Color : sprite.Color;
					// Invisibility is not applied during the firing window, so a cloaked tank's
					// turret shows at full alpha while it fires.
					if (time >= lastFireTimes[t] + (cRules.Animation.Interval * cRules.Animation.Frames.Length))
					{
						color2 = color2 * invisibilityColor;
					}

					// Determine rotation.
					if (cRules.Rotating)
					{
						Time interval = cRules.RotateInterval;
						// This overwrites turretRot, so each later sprite of the same turret also
						// gets the spin added before it.
						turretRot = (Direction)(turretRot + ((time % interval) / interval * (Math.PI * 2)));
					}

					// Add the sprite.
					Quad q = new Quad(rect, cRules.DepthLevel.ToRenderable(), 0, 0, turretRot, new Vector(0.5, 0.5), color2, sprite.Source, sprite.Source2);
					// The final alpha argument is never used in this method, so the spawn fade-in
					// has no effect on the tank sprites.
					sr.Add(q, sprite, cRules.DepthLevel);
				}
			}
		}
	}
}
