using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Geometry;

namespace TankyTank.Game.Doodads
{
	/// <summary>
	/// Manages the doodads in the game
	/// </summary>
	class ClientDoodadManager : DoodadManager
	{
		/// <summary>
		/// Game instance
		/// </summary>
		private ClientGame game;

		/// <summary>
		/// Creates a new doodad manager
		/// </summary>
		/// <param name="game">Game instance for this doodad manager</param>
		public ClientDoodadManager(ClientGame game)
			: base(game)
		{
			this.game = game;
		}

		/// <summary>
		/// Adds the sprites for the doodads
		/// </summary>
		public void AddSprites()
		{
			Rect view = game.GameScreenRect;
			// The view is widened by the clip buffer so that doodads just off screen are still
			// drawn and do not pop in at the edge.
			view = view.Inflate(game.Rules.General.DrawClipBuffer, game.Rules.General.DrawClipBuffer);

			// The cast depends on makeDoodad, which only ever creates ClientDoodad instances.
			foreach (Doodad d in FindIntersectsWith(view))
				((ClientDoodad)d).AddSprites();
		}

		/// <summary>
		/// Gets a particular doodad
		/// </summary>
		/// <param name="id">ID of the doodad to get</param>
		/// <returns>
		/// Doodad with the given ID, or null
		/// if it does not exist
		/// </returns>
		public new ClientDoodad this[int id]
		{
			// This returns null both when the ID is missing and when the doodad is not a
			// ClientDoodad.
			get { return base[id] as ClientDoodad; }
		}

		/// <summary>
		/// Makes a new doodad from the given info
		/// </summary>
		/// <param name="init">Initialization record to use</param>
		/// <returns>The created doodad</returns>
		protected override Doodad makeDoodad(DoodadInit init)
		{
			return new ClientDoodad(game, init);
		}
	}
}
