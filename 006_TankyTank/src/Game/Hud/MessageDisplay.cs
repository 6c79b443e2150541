/*
 * Keeps a growing list of timed text messages, such as joins, leaves, team changes, chat, kills
 * and mode notices, and draws them stacked from the top-left of the display. Each Show method
 * stamps a message with the current clock time and appends it. Draw is called each frame. It first
 * drops expired messages, then writes the remaining ones one below another. A message leaves
 * either when its own KillCheck returns true or, if it has none, once ten seconds have passed
 * since it was added. Each message alternates between its two colors on a quarter-second blink.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Halfling;
using Halfling.Application;
using Halfling.Application.Bases;
using Halfling.Input;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Timing;


using TankyTank.Game.Players;
using TankyTank.Game.Tanks;
using TankyTank.Game.Doodads;
using TankyTank.Game.Maps;
using TankyTank.Game.Roofs;

namespace TankyTank.Game.Hud
{
	class MessageDisplay
	{
		ClientGame game;

		/// <summary>
		/// Lifetime for messages without a KillCheck, measured from DisplayTime.
		/// </summary>
		readonly Time duration = Time.FromSeconds(10);
		/// <summary>
		/// Half of the blink period. Over each 0.5 s the first 0.25 s shows Color1 and the rest
		/// shows Color2.
		/// </summary>
		readonly Time blinkInterval = Time.FromSeconds(0.25);

		static readonly Color joinColor = Color.Yellow;
		static readonly Color leaveColor = Color.Yellow;
		static readonly Color playerTeamChangedColor = Color.Yellow;
		static readonly Color chatColor = Color.White;
		static readonly Color killColor = Color.Red;
		static readonly Color suicideColor = Color.Red;

		static readonly Color backgroundColor = Color.Transparent;

		/// <summary>
		/// List order is draw order: older messages are drawn higher and new ones are added at the
		/// bottom.
		/// </summary>
		List<Message> messages = new List<Message>();

		public MessageDisplay(ClientGame game)
		{
			this.game = game;
		}
		public void ShowPlayerJoin(PlayerInit init)
		{
			this.messages.Add(new Message(String.Format(this.game.App.Strings.Game.PlayerJoin, init.Name), joinColor, this.game.App.Clock.Time));
		}
		public void ShowPlayerLeave(Player player)
		{
			this.messages.Add(new Message(String.Format(this.game.App.Strings.Game.PlayerLeave, player.PrintedName), leaveColor, this.game.App.Clock.Time));
		}
		public void ShowPlayerTeamChanged(Player player, int newTeam)
		{
			this.messages.Add(new Message(String.Format(this.game.App.Strings.Game.PlayerTeamChanged, player.Name, newTeam), playerTeamChangedColor, this.game.App.Clock.Time));
		}
		public void ShowChatMessage(string message)
		{
			this.messages.Add(new Message(message, chatColor, this.game.App.Clock.Time));
		
			// A taunt sound plays only when the text splits into exactly two parts. "Bob: lol"
			// plays "lol", while "a:b:c", or text with no colon, plays nothing.
			string[] parts = message.Split(':');
			if (parts.Length == 2)
				this.game.App.Assets.Taunter.Play(parts[1].Trim());
		}
		public void ShowEnemyKill(Player victim, Player source)
		{
			this.messages.Add(new Message(String.Format(this.game.App.Strings.Game.EnemyKill, victim.PrintedName, source.PrintedName), killColor, this.game.App.Clock.Time));
		}
		public void ShowPlayerSuicide(Player player)
		{
			this.messages.Add(new Message(String.Format(this.game.App.Strings.Game.PlayerSuicide, player.PrintedName), suicideColor, this.game.App.Clock.Time));
		}
		public void ShowTeammateKill(Player victim, Player source)
		{
			this.messages.Add(new Message(String.Format(this.game.App.Strings.Game.TeammateKill, victim.PrintedName, source.PrintedName), killColor, this.game.App.Clock.Time));
		}
		public void ShowModeMessage(string message, Color color)
		{
			this.messages.Add(new Message(message, color, this.game.App.Clock.Time));
		}

		public void Draw()
		{
			// Expired messages are gathered first and removed after the loop, because removing
			// from a List while enumerating it with foreach throws InvalidOperationException.
			var removals = new List<Message>();
			foreach (var message in this.messages)
			{
				// When a KillCheck is present, it alone decides removal and the ten-second
				// duration is ignored.
				if (message.KillCheck != null)
				{
					if (message.KillCheck())
						removals.Add(message);
				}
				else
				{
					// The comparison is strict, so a message still shows at exactly ten seconds
					// and disappears on the next frame after that.
					if (this.game.App.Clock.Time > message.DisplayTime + this.duration)
						removals.Add(message);
				}
			}
			foreach (var message in removals)
				this.messages.Remove(message);

			// Each DrawText call returns the drawn rectangle, and its Bottom becomes the top of
			// the next message.
			double y = 0;
			foreach (var message in this.messages)
			{
				// For example, at a clock time of 1.3 s, 1.3 % 0.5 = 0.3, which is not below 0.25,
				// so Color2 is used. Messages from the one-color constructor have equal colors, so
				// they do not visibly blink.
				y = this.game.App.DefaultFont.DrawText(this.game.App.Display, message.Text, new Vector(0, y), 1, 1, 0, (IntColor)((this.game.App.Clock.Time % (this.blinkInterval * 2)) < this.blinkInterval ? message.Color1 : message.Color2), (IntColor)backgroundColor, false, false, true).Bottom;
			}
		}

		class Message
		{
			public readonly string Text;
			public readonly Color Color1;
			public readonly Color Color2;
			public readonly Time DisplayTime;

			public delegate bool KillChecker();

			public readonly KillChecker KillCheck;

			/// <summary>
			/// Uses the same color for both blink phases and leaves KillCheck null, so the message
			/// expires on the timer.
			/// </summary>
			public Message(string text, Color color, Time displayTime)
			{
				this.Text = text;
				this.Color1 = color;
				this.Color2 = color;
				this.DisplayTime = displayTime;
				this.KillCheck = null;
			}
			/// <summary>
			/// Takes two alternating colors and a removal predicate that, when non-null, replaces
			/// the timed expiry.
			/// </summary>
			public Message(string text, Color color1, Color color2, Time displayTime, KillChecker killCheck)
			{
				this.Text = text;
				this.Color1 = color1;
				this.Color2 = color2;
				this.DisplayTime = displayTime;
				this.KillCheck = killCheck;
			}
		}
	}
}
