using System.Drawing;
using System.Text;

namespace TankyTank.Game.Players
{
    /// <summary>
    /// One player of the game, human or AI, with the statistics the modes count.
    /// </summary>
    class Player : IPlayer
    {
        public Player(PlayerInit init)
        {
            UniqueID = init.PlayerID;
            Owner = init.Owner;
            Name = init.Name;
            Color = init.Color;
            Team = init.Team;
            IsAI = init.IsAI;
            Kills = init.Kills;
            Deaths = init.Deaths;
            Oops = init.Oops;
            Score = init.Score;
        }

        public PlayerInit GetInitData()
        {
            return new PlayerInit(UniqueID, Owner, Name, Color, Team, IsAI, Kills, Deaths, Oops, Score);
        }

        public int UniqueID { get; private set; }
        public int Owner { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Name without control characters, which names from other clients may carry and which
        /// would break the one-line texts the name is shown in.
        /// </summary>
        public string PrintedName
        {
            get
            {
                StringBuilder printed = new StringBuilder(Name.Length);
                foreach (char c in Name)
                    if (!char.IsControl(c))
                        printed.Append(c);
                return printed.ToString();
            }
        }

        public Color Color { get; private set; }
        public bool IsAI { get; private set; }

        public int Team { get; set; }

        public int Kills { get; set; }
        public int Deaths { get; set; }
        public int Oops { get; set; }
        public int Score { get; set; }
    }
}
