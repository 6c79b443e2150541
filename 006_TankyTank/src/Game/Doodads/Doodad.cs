using System;
using Halfling.Geometry.Dim2;

namespace TankyTank.Game.Doodads
{
    /// <summary>
	/// Holds all info about a client's representation of a doodad
    /// </summary>
	class Doodad : IDoodad
    {
		/// <summary>
		/// Game instance
		/// </summary>
		private readonly Game game;

		/// <summary>
		/// Unique ID of this doodad
		/// </summary>
		public int UniqueID { get; private set; }

		/// <summary>
		/// Type of doodad
		/// </summary>
		public int Type { get; private set; }

		/// <summary>
		/// Location of this doodad
		/// </summary>
		public Vector Location { get; private set; }

		/// <summary>
		/// Position of this doodad in the game world
		/// </summary>
		public Circle Position
		{
			// The collision circle grows with the doodad's scale.
			get { return new Circle(Location, Rules.Radius * Scale); }
		}

		/// <summary>
		/// Sprite index of this doodad
		/// </summary>
		public int SpriteIndex { get; private set; }

		/// <summary>
		/// Scaling of this doodad
		/// </summary>
		public double Scale { get; private set; }

		/// <summary>
		/// Direction of this doodad
		/// </summary>
		public Direction Orientation { get; private set; }

		/// <summary>
		/// Rules for this doodad
		/// </summary>
		public DoodadRules Rules
		{
			// Rules are looked up on every access by type index, so Type has to stay a valid index
			// into the game's doodad rules.
			get { return game.Rules.Doodads[Type]; }
		}

		/// <summary>
		/// Whether this doodad respawns
		/// </summary>
		private readonly bool respawns;

		/// <summary>
		/// Whether this doodad respawns
		/// </summary>
		public bool Respawns
		{
			// A doodad respawns only when both its setup record and its type's rules allow it.
			get { return respawns && Rules.Respawns; }
		}

		/// <summary>
		/// Creates a new doodad
		/// </summary>
		/// <param name="game">Game instance</param>
		/// <param name="init">Setup information</param>
		public Doodad(Game game, DoodadInit init)
		{
			this.game = game;

			Type = init.Type;
			UniqueID = init.DoodadID;
			Location = init.Location;
			respawns = init.Respawns;
			SpriteIndex = init.SpriteIndex;
			Scale = init.Scale;
			Orientation = init.Orientation;
		}

		/// <summary>
		/// Updates the doodad
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// Gets initialization data for this doodad
		/// </summary>
		/// <returns>Initialization data</returns>
		public DoodadInit GetInitData()
	    {
			// The raw respawn flag is passed on, not the combined Respawns value, so the record
			// rebuilds the same doodad.
			return new DoodadInit(UniqueID, Type, Location, respawns, SpriteIndex, Scale, Orientation);
	    }
    }
}
