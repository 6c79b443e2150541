/*
 * Holds a game's teams and their score counters, and converts them to and from TeamInit records so
 * team state can be serialized and rebuilt. TeamManager builds its teams either from a TeamInit
 * array or from a count with zeroed stats, in both cases through makeTeam. It exposes the teams by
 * number, by enumeration, and as a score ranking that leaves out the team at index 0.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Halfling.Serialization;

using TankyTank.Game;

namespace TankyTank.Game.Teams
{
	[AutoSerializable]
	class Team : ITeam
    {
        Game game;

        public Team(Game game, TeamInit init)
        {
            this.game = game;

            Number = init.Number;
            Kills = init.Kills;
            Deaths = init.Deaths;
            Oops = init.Oops;
            Score = init.Score;
        }

        /// <summary>
        /// Takes a snapshot of the current counters; passing it back to the Team constructor gives
        /// a team with the same values.
        /// </summary>
        public TeamInit GetInitData()
        {
            return new TeamInit(Number, Kills, Deaths, Oops, Score);
        }

        public int Number { get; private set; }

        /// <summary>
        /// The color is read from Constants.TeamColors by Number, so Number must be a valid index
        /// into that table.
        /// </summary>
        public Color Color { get { return Constants.TeamColors[Number]; } }

        public int Kills { get; set; }
        public int Deaths { get; set; }
        public int Oops { get; set; }
        public int Score { get; set; }
    }

    [AutoSerializable]
    class TeamInit
    {
        [Serial] public readonly int Number;
        [Serial] public readonly int Kills;
        [Serial] public readonly int Deaths;
        [Serial] public readonly int Oops;
        [Serial] public readonly int Score;

        /// <summary>
        /// Creates a team record with every counter at zero.
        /// </summary>
        public TeamInit(int number)
            : this(number, 0, 0, 0, 0)
        {
        }

        public TeamInit(int number, int kills, int deaths, int oops, int score)
        {
            Number = number;
            Kills = kills;
            Deaths = deaths;
            Oops = oops;
            Score = score;
        }
    }

    class TeamManager : ITeams, IEnumerable<ITeam>, IEnumerable<Team>
	{
		Game game;

        /// <summary>
        /// When built from a count, index i holds team number i; when built from init data, index i
        /// holds whatever number that entry carries.
        /// </summary>
        Team[] teams;
        		
		public TeamManager(Game game, TeamInit[] teams)
        {
            this.game = game;
            this.teams = new Team[teams.Length];
            for (int i = 0; i < teams.Length; i++)
                this.teams[i] = makeTeam(teams[i]);
        }

        public TeamManager(Game game, int count)
        {
            this.game = game;
            teams = new Team[count];
            for (int i = 0; i < count; i++)
                teams[i] = makeTeam(new TeamInit(i));
        }

        public IEnumerator<Team> GetEnumerator()
        {
            foreach (Team team in teams)
                yield return team;
        }

        IEnumerator<ITeam> IEnumerable<ITeam>.GetEnumerator()
        {
            foreach (Team team in this)
                yield return team;
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Skips index 0 and sorts the rest by score, highest first, breaking ties by lower number:
        /// scores 5, 8, 5 for teams 1, 2, 3 give the order 2, 1, 3. Each call builds a new list.
        /// </summary>
        public IEnumerable<Team> SortedAndNotFirst
        {
            get
            {
                List<Team> teamList = new List<Team>(teams.Length - 1);
                for (int i = 1; i < teams.Length; i++)
                    teamList.Add(teams[i]);
                teamList.Sort(delegate(Team team1, Team team2)
                {
                    if (team1.Score == team2.Score)
                        return team1.Number - team2.Number;
                    else
                        return team2.Score - team1.Score;
                });

                return teamList;
            }
        }

        /// <summary>
        /// Checks only the index range; the indexer itself does no check.
        /// </summary>
        public bool Exists(int id)
        {
            return id >= 0 && id < teams.Length;
        }

        public TeamInit[] GetInitData()
        {
            List<TeamInit> initList = new List<TeamInit>(Count);
            foreach (Team team in this)
                initList.Add(team.GetInitData());
            return initList.ToArray();
        }

        public int Count { get { return teams.Length; } }

        public Team this[int number] { get { return teams[number]; } }
        ITeam ITeams.this[int number] { get { return this[number]; } }

        /// <summary>
        /// Factory used by both constructors, which a derived manager can override to create its
        /// own Team type.
        /// </summary>
        protected virtual Team makeTeam(TeamInit init)
        {
            return new Team(game,init);
        }	
	}
}
