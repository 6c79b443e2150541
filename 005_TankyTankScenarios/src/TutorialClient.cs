/*
 * Runs a scripted tutorial on the client as a list of messages from the tree file. The curMessage
 * field selects the current message. Each message's Special tag decides what moves the script on.
 * It can be the Okay button, a condition polled in Update (all flags gone, or a bullet fired from
 * a turret bound to a mouse button), an enemy kill, or collecting ammo or health. Command tags
 * send a message to the server mode and advance at once. AddSprites and DrawUI draw pulsing arrows
 * for the current step. After "finalphase", each kill shows a line from one of two kill-message
 * arrays.
 */
using System;
using System.Drawing;

using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.TreeData;

using TankyTank.Game;
using TankyTank.Game.Bullets;
using TankyTank.Game.Doodads;
using TankyTank.Game.Tanks;
using TankyTank.Modes;

namespace TankyTank.Scenarios
{
	public class TutorialClient : BaseClient
	{
		[AutoSerializable, DeserializeOnce]
		private class Strings
		{
			[Serial] public readonly string TutorialCompleted;
		}
		private Strings strings;
		
		private string infoBoxOkayText;
		private TutorialMessage[] tutorialMessages;
		/// <summary>
		/// Starts at 0 and indexes tutorialMessages everywhere, so the array must hold at least one
		/// entry.
		/// </summary>
		private int curMessage;
		
		private KillMessage[] userKillMessages;
		private int userKills;
		
		private KillMessage[] instructorKillMessages;
		/// <summary>
		/// Starts at -1, so the user's first death in the final phase shows nothing and the second
		/// shows instructorKillMessages[0]. In contrast, userKills starts at 0.
		/// </summary>
		private int instructorKills = -1;
		
		/// <summary>
		/// The narration sound of the current message. It is stopped before the next message plays,
		/// so only one plays at a time.
		/// </summary>
		private SoundInstance curSound;
		private bool finalPhase = false;
		
		/// <summary>
		/// draw4Arrows is set by "maketank0" and draw1Arrow by "maketank2". OnTankKilled clears
		/// both on the "killtank" step.
		/// </summary>
		private bool draw4Arrows = false;
		private bool draw1Arrow = false;
		private ISprite enemyArrow, enemyRearArrow, flagArrow, uiArrow;
		
		
		public TutorialClient(TreeFile file, Serializer ser)
			: base(file, ser)
		{
			strings					= ser.TreeDeserialize<Strings>			(file, "Strings");
			tutorialMessages		= ser.TreeDeserialize<TutorialMessage[]>(file, "TutorialMessages");
			userKillMessages		= ser.TreeDeserialize<KillMessage[]>	(file, "UserKillMessages");
			instructorKillMessages	= ser.TreeDeserialize<KillMessage[]>	(file, "InstructorKillMessages");
			infoBoxOkayText			= ser.TreeDeserialize<string>			(file, "InfoBoxOkayText");
			enemyArrow				= ser.TreeDeserialize<ISprite>			(file, "EnemyArrow");
			enemyRearArrow			= ser.TreeDeserialize<ISprite>			(file, "EnemyRearArrow");
			flagArrow				= ser.TreeDeserialize<ISprite>			(file, "FlagArrow");
			uiArrow					= ser.TreeDeserialize<ISprite>			(file, "UIArrow");
		}
		
		
		public override void StartGame(IClientGame game, byte[] initData)
		{
			base.StartGame(game, initData);
			
			game.InfoBoxOkayText = infoBoxOkayText;
			game.InfoBoxOkayVisible = true;
			game.InfoBoxVisible = true;
			
			// Shows message 0, with its Okay-button visibility and sound.
			showCurMessage();
		}
		
		public override void Update()
		{
			base.Update();
			
			// Runs every frame. Command tags advance straight after sending, so each command goes
			// to the server once. Check tags keep polling until their condition holds.
			string special = tutorialMessages[curMessage].Special;
			
			switch(special)
			{
			case "getflags":
				specialGetFlags();
				break;
			case "fireprimary":
				specialFirePrimary();
				break;
			case "firesecondary":
				specialFireSecondary();
				break;
			case "maketank0":
				game.MessageServerMode(ser.BinarySerialize("maketank0"));
				showNextMessage();
				// draw some extra arrows so the user has an easier time finding where the tank he's supposed to kill is
				draw4Arrows = true;
				break;
			case "maketank2":
				game.MessageServerMode(ser.BinarySerialize("maketank2"));
				showNextMessage();
				draw1Arrow = true;
				break;
			case "makedrone0":
				game.MessageServerMode(ser.BinarySerialize("makedrone0"));
				showNextMessage();
				break;
			case "damageuser":
				game.MessageServerMode(ser.BinarySerialize("damageuser"));
				showNextMessage();
				break;
			case "makedrone2":
				game.MessageServerMode(ser.BinarySerialize("makedrone2"));
				showNextMessage();
				break;
			case "makepowerup":
				game.MessageServerMode(ser.BinarySerialize("makepowerup"));
				showNextMessage();
				break;
			case "finalphase":
				game.MessageServerMode(ser.BinarySerialize("finalphase"));
				// Sets the user's score back to 0 as the final phase begins.
				game.SetPlayerScore(game.UserTank.Player, 0);
				finalPhase = true;
				showNextMessage();
				break;
			}
		}
		
		public override void AddSprites()
		{
			base.AddSprites();
			
			if(draw4Arrows)
			{
				ITank tank = findEnemyTank();
				if(tank != null)
				{
					// Places four arrows 64 units left, above, right and below the enemy tank,
					// each turned toward the tank's location.
					Vector arrowPos = tank.Location + new Vector(-64, 0);
					addArrowSprite(enemyArrow, arrowPos, arrowPos.DirectionTo(tank.Location));
					arrowPos = tank.Location + new Vector(0, -64);
					addArrowSprite(enemyArrow, arrowPos, arrowPos.DirectionTo(tank.Location));
					arrowPos = tank.Location + new Vector(64, 0);
					addArrowSprite(enemyArrow, arrowPos, arrowPos.DirectionTo(tank.Location));
					arrowPos = tank.Location + new Vector(0, 64);
					addArrowSprite(enemyArrow, arrowPos, arrowPos.DirectionTo(tank.Location));
					
				}
			}
			
			if(draw1Arrow)
			{
				ITank tank = findEnemyTank();
				if(tank != null)
				{
					// Places the arrow 64 units behind the chassis, pointing the way the chassis
					// faces.
					Vector arrowPos = tank.Location + Vector.FromAngle(tank.ChassisRot) * -64;
					addArrowSprite(enemyRearArrow, arrowPos, tank.ChassisRot);
				}
			}
			
			// Here the flags are "CTFFlag1" doodads. Squared distances are enough to find the
			// nearest one.
			if(tutorialMessages[curMessage].Special == "getflags")
			{
				// find closest flag
				IDoodad closestFlag = null;
				double closestFlagDistanceSquared = double.MaxValue;
				foreach(IDoodad doodad in game.Doodads)
					if(doodad.Rules == game.Rules.Doodads[StringHasher.Instance.GetPortableHash("CTFFlag1")])
					{
						// this is a flag
						double dist = game.UserTank.Location.DistanceSquaredTo(doodad.Location);
						if(dist < closestFlagDistanceSquared)
						{
							closestFlagDistanceSquared = dist;
							closestFlag = doodad;
						}
					}
				
				if(closestFlag != null)
				{
					// draw arrow pointing to it
					Vector arrowPos = closestFlag.Location + Vector.FromAngle(closestFlag.Location.DirectionTo(game.UserTank.Location)) * 64;
					addArrowSprite(flagArrow, arrowPos, arrowPos.DirectionTo(closestFlag.Location));
				}
			}
		}
		
		public override void DrawUI()
		{
			base.DrawUI();
			
			if(tutorialMessages[curMessage].Special == "showammo")
			{
				Rect r = game.GetAmmoRect();
				// Centres the arrow horizontally on the HUD rectangle, half a sprite height from
				// its Top edge, pointing along Direction.Zero.
				Vector arrowPos = new Vector(r.Center.X, r.Top - uiArrow.Size.Y / 2);
				drawUIArrow(uiArrow, arrowPos, Direction.Zero);
			}
			else if(tutorialMessages[curMessage].Special == "showhealth")
			{
				Rect r = game.GetHealthRect();
				Vector arrowPos = new Vector(r.Center.X, r.Top - uiArrow.Size.Y / 2);
				drawUIArrow(uiArrow, arrowPos, Direction.Zero);
			}
			else if(tutorialMessages[curMessage].Special == "showminimap")
			{
				Rect r = game.GetMinimapRect();
				Vector arrowPos = new Vector(r.Center.X, r.Top - uiArrow.Size.Y / 2);
				drawUIArrow(uiArrow, arrowPos, Direction.Zero);
			}
			else if(tutorialMessages[curMessage].Special == "showreload")
			{
				Rect r1 = game.GetPrimaryReloadRect();
				Rect r2 = game.GetSecondaryReloadRect();
				// Puts one arrow beside the outer edge of each reload rectangle: left of the
				// primary at 270 degrees and right of the secondary at 90 degrees.
				Vector arrowPos1 = new Vector(r1.Left - uiArrow.Size.X / 2, r1.Center.Y);
				Vector arrowPos2 = new Vector(r2.Right + uiArrow.Size.X / 2, r2.Center.Y);
				drawUIArrow(uiArrow, arrowPos1, Direction.FromDegrees(270));
				drawUIArrow(uiArrow, arrowPos2, Direction.FromDegrees(90));
			}
			else if(tutorialMessages[curMessage].Special == "showscore")
			{
				Rect r = game.GetScoreTextRect();
				Vector arrowPos = new Vector(r.Center.X, r.Top - uiArrow.Size.Y / 2);
				drawUIArrow(uiArrow, arrowPos, Direction.Zero);
			}
		}
		
		public override void OnTankKilled(ITank tank, bool killedByZero)
		{
			string special = tutorialMessages[curMessage].Special;
			
			// On this step only the death of a tank other than the user's advances the script.
			if(special == "killtank")
				if(tank != game.UserTank)
				{
					// now the user can chase the active instructor to try and kill it
					showNextMessage();
					draw4Arrows = false;
					draw1Arrow = false;
				}
			
			if(finalPhase)
			{
				// In the final phase, each enemy death shows the next user kill message in order.
				// Each user death increases instructorKills.
				if(tank != game.UserTank)
				{
					showKillMessage(userKillMessages[userKills]);
					userKills++;
				}
				else
				{
					if(instructorKills >= 0)
						showKillMessage(instructorKillMessages[instructorKills]);
					
					instructorKills++;
				}
			}
		}
		
		public override void OnDoodadCollected(ITank tank, IDoodad doodad)
		{
			string special = tutorialMessages[curMessage].Special;
			
			if(special == "getammo")
			{
				// The step advances only when the collected doodad's rules match those stored
				// under "Ammo"; "gethealth" does the same with "Health".
				if(doodad.Rules == game.Rules.Doodads[StringHasher.Instance.GetPortableHash("Ammo")])
					showNextMessage();
			}
			else if(special == "gethealth")
			{
				if(doodad.Rules == game.Rules.Doodads[StringHasher.Instance.GetPortableHash("Health")])
					showNextMessage();
			}
		}
		
		public override void OnInfoBoxOkayClicked()
		{
			showNextMessage();
		}
		
		public override string GetEndText(GameEndCause cause, int endID)
		{
			return strings.TutorialCompleted;
		}
		
		public override string GetInfoboardTextLeft()
		{
			return null;
		}
		
		public override string GetInfoboardTextRight()
		{
			return null;
		}
		
		private ITank findEnemyTank()
		{
			foreach(ITank tank in game.Tanks)
				if(tank != game.UserTank)
					return tank;
			
			return null;
		}
		
		private void addArrowSprite(ISprite pic, Vector loc, Direction dir)
		{
			// Maps sin(ClockTime / 200) from [-1, 1] to [0, 1] and scales it into 100..255. For
			// example, sin = 0 gives 0.5 * 155 + 100 = 177.5, which the byte cast makes 177. This
			// value tints the sprite's own colour so the arrow pulses.
			IntColor alphaColor = new IntColor((byte)((System.Math.Sin((double)game.ClockTime / 200) + 1) / 2 * 155 + 100), 255, 255, 255);
			
			DepthLevel depthLevel = new DepthLevel(0);
			Quad alphaMod = new Quad(new Rect { Size = pic.Size, Center = loc },
			                         depthLevel.ToRenderable(), 0, 0, dir + Direction.FromDegrees(90), new Vector(0.5, 0.5),
			                         pic.Color * alphaColor, pic.Source);
			game.AddSprite(alphaMod, pic, depthLevel);
		}
		
		private void drawUIArrow(ISprite pic, Vector loc, Direction dir)
		{
			// Same pulse as addArrowSprite but with a period divisor of 125, so it pulses faster.
			// The quad is drawn directly in the UI pass, turned by dir plus 180 degrees.
			IntColor alphaColor = new IntColor((byte)((System.Math.Sin((double)game.ClockTime / 125) + 1) / 2 * 155 + 100), 255, 255, 255);
			
			Quad alphaMod = new Quad(new Rect { Size = pic.Size, Center = loc },
			                         0.0f, 0, 0, dir + Direction.FromDegrees(180), new Vector(0.5, 0.5),
			                         pic.Color * alphaColor, pic.Source);
			game.Draw(ref alphaMod, pic);
		}
		
		private void showNextMessage()
		{
			// Wraps from the last message back to the first; with 10 messages, index 9 goes to 0.
			curMessage = (curMessage + 1) % tutorialMessages.Length;
			showCurMessage();
		}
		
		private void showCurMessage()
		{
			game.InfoBoxText = tutorialMessages[curMessage].Message;
			game.InfoBoxOkayVisible = tutorialMessages[curMessage].ShowNext;
			// Stops any narration still playing before the new message's sound starts.
			if(curSound != null && !curSound.IsStopped)
			{
				curSound.Stop();
				curSound = null;
			}
			// A message with no Effect leaves no sound playing.
			if(tutorialMessages[curMessage].Effect != null)
				curSound = game.PlaySound(tutorialMessages[curMessage].Effect, true);
		}
		
		private void showKillMessage(KillMessage km)
		{
			game.InfoBoxText = km.Message;
			game.InfoBoxOkayVisible = false;
			if(curSound != null && !curSound.IsStopped)
			{
				curSound.Stop();
				curSound = null;
			}
			if(km.Effect != null)
				curSound = game.PlaySound(km.Effect, true);
		}
		
		private void specialGetFlags()
		{
			// Returns while any "CTFFlag1" doodad remains; the step advances once none are left.
			foreach(IDoodad doodad in game.Doodads)
				if(doodad.Rules == game.Rules.Doodads[StringHasher.Instance.GetPortableHash("CTFFlag1")])
					return;
			
			showNextMessage();
		}
		
		private void specialFirePrimary()
		{
			// Advances once any bullet owned by the user's tank uses the bullet rules of a turret
			// fired with the left mouse button.
			foreach(IBullet bullet in game.Bullets)
				if(bullet.UniqueID.Tank == game.UserTank.UniqueID)
					foreach(TurretRules turret in game.UserTank.Rules.Turrets)
						if(turret.Bullet == bullet.Rules && turret.FireButton == FireButton.MouseLeft)
						{
							showNextMessage();
							return;
						}
		}
		
		private void specialFireSecondary()
		{
			// Same check as specialFirePrimary, but for turrets fired with the right mouse button.
			foreach(IBullet bullet in game.Bullets)
				if(bullet.UniqueID.Tank == game.UserTank.UniqueID)
					foreach(TurretRules turret in game.UserTank.Rules.Turrets)
						if(turret.Bullet == bullet.Rules && turret.FireButton == FireButton.MouseRight)
						{
							showNextMessage();
							return;
						}
		}
	}
}
