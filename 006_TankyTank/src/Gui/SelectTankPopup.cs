using System.Collections.Generic;
using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.TreeData;
using TankyTank.Game;
using TankyTank.Game.Players;

namespace TankyTank.Gui
{
	/// <summary>
	/// Shown in a match while the user has no tank: picks the team (where the mode lets the user
	/// change it) and the tank type, then asks the server for a tank. It is the only place that
	/// sets the preferred tank and sends team changes.
	/// </summary>
	class SelectTankPopup : AutoMenu
	{
		App app;
		ClientGame game;

		Label team;
		Label note;
		Box teams;
		Box tanks;

		INode teamItemNode;
		INode tankItemNode;
		string teamItemFormat;
		string tankItemFormat;

		List<ColorButton> teamButtons = new List<ColorButton>();
		List<Button> tankButtons = new List<Button>();

		// {0} is the team number.
		[Serial] string teamFormat;
		[Serial] string noTeamText;
		// {0} is a team button's own text, for the team picked.
		[Serial] string selectedTeamFormat;
		[Serial] string randomTankText;
		[Serial] string chooseTeamText;
		[Serial] string randomOnlyText;

		bool shown;
		Time showAt;
		int selectedTeam;
		// The player's team when the selection began; the server may move the player meanwhile.
		int playerTeam;
		// The user's last tank, remembered while it lives so its respawn can be requested.
		bool hasLastTank;
		int lastTankID;

		public SelectTankPopup(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			AutoClear = false;

			team = (Label)GetTaggedGui("team");
			note = (Label)GetTaggedGui("note");
			teams = (Box)GetTaggedGui("teams");
			tanks = (Box)GetTaggedGui("tanks");

			teamItemNode = GetTaggedNode("teams").FindAtPath("Item");
			tankItemNode = GetTaggedNode("tanks").FindAtPath("Item");
			// The item texts are format strings: {0} is the team number or the tank name.
			teamItemFormat = app.Serializer.TreeDeserialize<string>(teamItemNode, "Text");
			tankItemFormat = app.Serializer.TreeDeserialize<string>(tankItemNode, "Text");
		}

		/// <summary>
		/// Sets up the popup for a new match, hidden, with one button per team and per tank type
		/// of the match's rules.
		/// </summary>
		public void NewGame(ClientGame game)
		{
			this.game = game;
			shown = false;
			hasLastTank = false;

			teams.Clear();
			teamButtons.Clear();
			// Team 0 means no team, so only teams 1 and up can be picked.
			for (int i = 1; i < game.Teams.Count; i++)
			{
				var button = (ColorButton)DeserializeGui(app.Serializer, teamItemNode, "");
				button.Color = Constants.TeamColors[i];
				int number = i;
				button.Clicked += delegate { onTeamClicked(number); };
				teams.Add(button);
				teamButtons.Add(button);
			}

			tanks.Clear();
			tankButtons.Clear();
			for (int i = -1; i < game.Rules.Tanks.Length; i++)
			{
				var button = (Button)DeserializeGui(app.Serializer, tankItemNode, "");
				// The first button asks for a random tank, which is tank -1.
				button.Text = string.Format(tankItemFormat, i == -1 ? randomTankText : game.Rules.Tanks[i].Name);
				int tank = i;
				button.Clicked += delegate { onTankClicked(tank); };
				tanks.Add(button);
				tankButtons.Add(button);
			}
		}

		public void Unhide()
		{
			UnhideAfter(0);
		}

		/// <summary>
		/// Shows the popup once the given number of milliseconds has passed.
		/// </summary>
		public void UnhideAfter(int milliseconds)
		{
			shown = true;
			showAt = app.Clock.Time + Time.FromMilliseconds(milliseconds);
			playerTeam = game.Players[game.PlayerID].Team;
			selectedTeam = playerTeam;
			refresh();
		}

		/// <summary>
		/// Called by the game every frame the user has a live tank; remembers that tank for the
		/// respawn request after it dies.
		/// </summary>
		public void Hide()
		{
			shown = false;
			if (game != null && game.UserTank != null)
			{
				hasLastTank = true;
				lastTankID = game.UserTank.UniqueID;
			}
		}

		/// <summary>
		/// The popup stays away once the match has ended.
		/// </summary>
		bool isShowing
		{
			get { return shown && game != null && !game.Runner.IsEnded && app.Clock.Time >= showAt; }
		}

		public override void Draw(Display dis, Clock clock)
		{
			if (isShowing)
			{
				// A team the server gave the player while the popup was open replaces the pick.
				int team = game.Players[game.PlayerID].Team;
				if (team != playerTeam)
				{
					playerTeam = team;
					selectedTeam = team;
					refresh();
				}
				base.Draw(dis, clock);
			}
		}

		public override void Input(Display dis, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker)
		{
			if (isShowing)
				base.Input(dis, mouse, kb, clock, cm, squawker);
		}

		/// <summary>
		/// Whether the mode lets the user move to another team now: the first pick unless the
		/// mode assigns the first team, later changes unless teams are locked. The server refuses
		/// the same cases.
		/// </summary>
		public static bool CanChangeTeam(int teamCount, int currentTeam, bool lockTeams, bool disallowInitTeamSelect)
		{
			if (teamCount <= 1)
				return false;
			return currentTeam == 0 ? !disallowInitTeamSelect : !lockTeams;
		}

		/// <summary>
		/// A tank can be asked for once a team is picked, unless the user cannot pick one.
		/// </summary>
		public static bool CanSpawn(int teamCount, int selectedTeam, bool canChangeTeam)
		{
			return teamCount <= 1 || selectedTeam != 0 || !canChangeTeam;
		}

		bool canChangeTeam
		{
			get { return CanChangeTeam(game.Teams.Count, game.Players[game.PlayerID].Team, game.Mode.LockTeams, game.Mode.DisallowInitTeamSelect); }
		}

		void refresh()
		{
			bool changeable = canChangeTeam;
			bool canSpawn = CanSpawn(game.Teams.Count, selectedTeam, changeable);

			// A player the mode puts on a team itself has no team line until it has one.
			team.Visible = game.Teams.Count > 1 && (changeable || selectedTeam != 0);
			team.Text = selectedTeam == 0 ? noTeamText : string.Format(teamFormat, selectedTeam);

			teams.Visible = changeable;
			for (int i = 0; i < teamButtons.Count; i++)
			{
				bool selected = i + 1 == selectedTeam;
				teamButtons[i].Selected = selected;
				teamButtons[i].Text = selected ? string.Format(selectedTeamFormat, string.Format(teamItemFormat, i + 1)) : string.Format(teamItemFormat, i + 1);
			}

			// With forced random tanks only the random button stays usable.
			for (int i = 0; i < tankButtons.Count; i++)
				tankButtons[i].Enabled = canSpawn && (i == 0 || !game.Mode.ForceRandomTanks);

			if (!canSpawn)
				note.Text = chooseTeamText;
			else if (game.Mode.ForceRandomTanks)
				note.Text = randomOnlyText;
			else
				note.Text = "";

			// Hidden team rows shrink the box, so it is centred again.
			DoPosition(app.Display);
		}

		void onTeamClicked(int number)
		{
			selectedTeam = number;
			refresh();
		}

		void onTankClicked(int tank)
		{
			// A click that reaches a button after the popup closed, or one the mode does not
			// allow, is ignored.
			if (!isShowing || !tankButtons[tank + 1].Enabled)
				return;

			// The preference is kept when tanks are random, so it still holds in later matches.
			if (!game.Mode.ForceRandomTanks)
			{
				game.PreferredTank = tank;
				app.Settings.PreferredTank = tank;
			}

			// The team change goes first on the same ordered channel, so the tank is made on the
			// new team.
			if (canChangeTeam && selectedTeam != 0 && selectedTeam != game.Players[game.PlayerID].Team)
				game.SendPlayerTeamUpdate(new PlayerTeamUpdate(game.PlayerID, selectedTeam));

			if (hasLastTank)
				game.SendRespawnRequest(new RespawnRequest(lastTankID));
			else
				game.SendSpawnRequest(new SpawnRequest(game.PlayerID));

			shown = false;
		}
	}
}
