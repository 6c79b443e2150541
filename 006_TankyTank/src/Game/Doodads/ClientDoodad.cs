using Halfling.Geometry.Dim2;
using Halfling.Graphics;

namespace TankyTank.Game.Doodads
{
	/// <summary>
	/// Manages a doodad for the client
	/// </summary>
	class ClientDoodad : Doodad
	{
		/// <summary>
		/// Game instance
		/// </summary>
		private ClientGame game;

		/// <summary>
		/// Time that I was spawned
		/// </summary>
		private readonly Halfling.Timing.Time spawnTime;

		/// <summary>
		/// Creates a new doodad given an initialization record
		/// </summary>
		/// <param name="game">Game instance</param>
		/// <param name="init">Initialization record to use</param>        
		public ClientDoodad(ClientGame game, DoodadInit init)
			: base(game, init)
		{
			this.game = game;
			// The spawn time is stored so that animations run relative to when this doodad
			// appeared.
			this.spawnTime = game.App.Clock.Time;
		}

		/// <summary>
		/// Adds my sprites to the sprite stream
		/// </summary>
		public void AddSprites()
		{
			// Doodads whose rules turn off in-game drawing add no sprites.
			if (!Rules.DrawInGame)
				return;

			DoodadRenderer.AddSprites(game.App, game.SpriteRenderer, Rules, Location, Orientation, SpriteIndex, Scale,
				game.App.Clock.Time - spawnTime);
		}
	}
}
