using System.IO;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;

namespace TankyTank.Gui
{
	/// <summary>
	/// What the match is: mode and map, the mode's instructions and settings texts, and the user's
	/// team. The game draws it at the start of a match and while O is held.
	/// </summary>
	class Infoboard : AutoMenu
	{
		App app;
		ClientGame game;

		Label title;
		Label instructions;
		Label left;
		Label right;
		Label team;

		// {0} is the mode name, {1} the map name.
		[Serial] string titleFormat;
		// {0} is the team number.
		[Serial] string teamFormat;
		[Serial] string noTeamText;

		public Infoboard(App app, INode node, ClientGame game)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			AutoClear = false;

			title = (Label)GetTaggedGui("title");
			instructions = (Label)GetTaggedGui("instructions");
			left = (Label)GetTaggedGui("left");
			right = (Label)GetTaggedGui("right");
			team = (Label)GetTaggedGui("team");

			Game = game;
		}

		/// <summary>
		/// Setting a game refreshes the texts, since the mode's texts and the user's team can
		/// change during the match.
		/// </summary>
		public ClientGame Game
		{
			get { return game; }
			set
			{
				game = value;
				if (game != null)
					refresh();
			}
		}

		public void NewGame(ClientGame game)
		{
			Game = game;
		}

		void refresh()
		{
			// A scenario's client has no map file and names the scenario as its mode, so the
			// title names only what is there.
			string map = game.MapFile == null ? "" : Path.GetFileNameWithoutExtension(game.MapFile);
			string mode = game.ModeName ?? "";
			if (map == "")
				setText(title, mode);
			else if (mode == "")
				setText(title, map);
			else
				setText(title, string.Format(titleFormat, mode, map));
			setText(instructions, game.Mode.GetInfoboardInstructions() ?? "");
			setText(left, game.Mode.GetInfoboardTextLeft() ?? "");
			setText(right, game.Mode.GetInfoboardTextRight() ?? "");

			// Only a match with teams has a team line.
			string teamText = "";
			if (game.Teams.Count > 1)
			{
				int number = game.Players[game.PlayerID].Team;
				teamText = (number == 0 ? noTeamText : string.Format(teamFormat, number))
					+ "\n" + app.Strings.Game.TeamInfoBlurb;
			}
			setText(team, teamText);
		}

		static void setText(Label label, string text)
		{
			if (label.Text != text)
				label.Text = text;
		}
	}
}
