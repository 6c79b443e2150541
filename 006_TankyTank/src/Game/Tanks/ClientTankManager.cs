namespace TankyTank.Game.Tanks
{
	using System.Collections.Generic;

	using Halfling.Geometry.Dim2;
	using Halfling.Geometry.Dim3;
	using Matrix = Halfling.Geometry.Dim3.Matrix;
	using Halfling.Graphics;

	/// <summary>
	/// Manages the tanks on the client side.
	/// </summary>
    internal class ClientTankManager : TankManager
	{
		/// <summary>
		/// The game.
		/// </summary>
		private ClientGame game;

		/// <summary>
		/// Create a new client tank manager.
		/// </summary>
		/// <param name="game">The client game.</param>
		public ClientTankManager(ClientGame game)
			: base(game)
		{
			this.game = game;
		}

		/// <summary>
		/// Adds the sprites for the tanks which are presumably drawn.
		/// </summary>
		public void AddSprites()
		{
			Rect cullRect = game.GameScreenRect;
			// The buffer keeps tanks whose center is off screen but whose sprites reach onto it.
			cullRect = cullRect.Inflate(game.Rules.General.DrawClipBuffer, game.Rules.General.DrawClipBuffer);
			
			// First pass, simulation to check if it can draw.
			IEnumerable<Tank> drawList = FindIntersectsWith(cullRect);

			// Now draw sprites.  Note that lots of data is simulated AGAIN in each of these.
			foreach (ClientTank t in drawList)
			{
				// Sprites go in this pass so that every tank's infoLoc is set before the info
				// delegate runs.
				t.AddSprites();
			}

			// Draw info in a delegate to ensure it is after the sprites.
			game.SpriteRenderer.Add(delegate(Display display)
			{
				display.PushState();
				// Info is drawn in screen space, so all the transforms are reset and the saved
				// state is put back afterwards.
				display.State.ProjectionTransform = display.DefaultOrthogonalProjection;
				display.State.ViewTransform = Matrix.Identity;
				display.State.WorldTransform = Matrix.Identity;
				foreach (ClientTank c in drawList)
				{
					// With no user tank, every name shows; otherwise roofs hide the info of tanks
					// the user cannot see.
					if (game.UserTank == null || game.UserTank == c || game.Roofs.PointCanSeePoint(game.UserTank.InterpolatedLocation, c.InterpolatedLocation))
						c.DrawInfo();
				}
				display.PopState();
			}, (DepthLevel)0);
		}

		/// <summary>
		/// Gets a tank by ID.
		/// </summary>
		/// <param name="id">The ID.</param>
		public new ClientTank this[int id]
		{
			get
			{
				// Gives null when the tank is missing or is not a ClientTank.
				return base[id] as ClientTank;
			}
		}
		
		protected override Tank makeTank(TankInit init)
		{
			// Makes the manager create client tanks, which the casts above depend on.
			return new ClientTank(game, init);
		}
	}
}
