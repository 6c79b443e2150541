using System;
using System.Collections.Generic;
using System.Text;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;
using TankyTank.Game.Players;
using TankyTank.Game.Teams;

namespace TankyTank.Gui
{
	/// <summary>
	/// Kills, deaths, oops and score of every player and team, in columns. The game draws it while
	/// Tab is held; at the end of a match it is pushed as a state above the end dialog and closed
	/// with its close button. Setting Game takes a snapshot of the scores; setting it to null keeps
	/// the last snapshot.
	/// </summary>
	class Scoreboard : AutoMenu
	{
		App app;
		ClientGame game;

		Label names;
		Label kills;
		Label deaths;
		Label oops;
		Label score;
		Button close;

		// {0} is the team number.
		[Serial] string teamFormat;
		[Serial] string noTeamText;
		// {0} is the player's name; used for the user's own line.
		[Serial] string userFormat;

		public Scoreboard(App app, INode node, ClientGame game)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			AutoClear = false;

			names = (Label)GetTaggedGui("names");
			kills = (Label)GetTaggedGui("kills");
			deaths = (Label)GetTaggedGui("deaths");
			oops = (Label)GetTaggedGui("oops");
			score = (Label)GetTaggedGui("score");
			close = (Button)GetTaggedGui("close");

			// The close button is only for the board pushed as a state.
			close.Visible = false;
			close.Clicked += onCloseClicked;

			Game = game;
		}

		public ClientGame Game
		{
			get { return game; }
			set
			{
				game = value;
				if (game != null)
					takeSnapshot();
			}
		}

		/// <summary>
		/// Starts the board on a new match, dropping the previous match's snapshot.
		/// </summary>
		public void NewGame(ClientGame game)
		{
			Game = game;
		}

		void takeSnapshot()
		{
			var rows = new List<string[]>();

			if (game.Teams.Count > 1)
			{
				foreach (Team team in game.Teams.SortedAndNotFirst)
				{
					rows.Add(makeRow(string.Format(teamFormat, team.Number), team.Kills, team.Deaths, team.Oops, team.Score));
					addPlayers(rows, team.Number, "    ");
				}

				// Players still without a team are listed last under their own heading.
				if (countPlayers(0) > 0)
				{
					rows.Add(new string[] { noTeamText, "", "", "", "" });
					addPlayers(rows, 0, "    ");
				}
			}
			else
			{
				addPlayers(rows, -1, "");
			}

			setColumn(names, rows, 0);
			setColumn(kills, rows, 1);
			setColumn(deaths, rows, 2);
			setColumn(oops, rows, 3);
			setColumn(score, rows, 4);
		}

		int countPlayers(int team)
		{
			int count = 0;
			foreach (Player player in game.Players)
				if (player.Team == team)
					count++;
			return count;
		}

		/// <summary>
		/// Adds the players of the team (all players for -1), best score first, then most kills,
		/// then fewest deaths.
		/// </summary>
		void addPlayers(List<string[]> rows, int team, string indent)
		{
			var players = new List<Player>();
			foreach (Player player in game.Players)
				if (team == -1 || player.Team == team)
					players.Add(player);

			players.Sort(delegate(Player a, Player b)
			{
				if (a.Score != b.Score)
					return b.Score - a.Score;
				if (a.Kills != b.Kills)
					return b.Kills - a.Kills;
				return a.Deaths - b.Deaths;
			});

			foreach (Player player in players)
			{
				string name = player.UniqueID == game.PlayerID ? string.Format(userFormat, player.PrintedName) : player.PrintedName;
				rows.Add(makeRow(indent + name, player.Kills, player.Deaths, player.Oops, player.Score));
			}
		}

		static string[] makeRow(string name, int kills, int deaths, int oops, int score)
		{
			return new string[] { name, kills.ToString(), deaths.ToString(), oops.ToString(), score.ToString() };
		}

		static void setColumn(Label label, List<string[]> rows, int column)
		{
			var text = new StringBuilder();
			for (int i = 0; i < rows.Count; i++)
			{
				if (i > 0)
					text.Append('\n');
				text.Append(rows[i][column]);
			}

			// Set only on a change, since the game sets Game every frame while Tab is held.
			string value = text.ToString();
			if (label.Text != value)
				label.Text = value;
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);
			close.Visible = true;
		}

		protected override void Popped(Controller con)
		{
			base.Popped(con);
			close.Visible = false;
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			// The end dialog and the ended match stay visible beneath.
			drawParent();
			base.Draw(con, drawParent);
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			updateParent();
		}

		void onCloseClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
