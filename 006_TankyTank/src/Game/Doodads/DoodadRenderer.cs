using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Application;
using Halfling.Timing;
using TankyTank.Game.Maps;

namespace TankyTank.Game.Doodads
{
	/// <summary>
	/// Helper class to render a doodad on the screen
	/// </summary>
	static class DoodadRenderer
	{
		/// <summary>
		/// Adds sprites to a sprite stream
		/// </summary>
		/// <param name="app">App to use for info</param>
		/// <param name="sr">Renderer to which to add the sprites</param>
		/// <param name="rules">Rules of the doodad to add</param>
		/// <param name="loc">Location from which to add the sprites</param>
		/// <param name="rot">Direction from which to add the sprites</param>
		/// <param name="spriteIndex">Which sprite to display</param>        
		/// <param name="scale">Scaling for the world sprite</param>
		/// <param name="time">Amount of time sprite has been alive</param>
		public static void AddSprites(App app, SpriteRenderer sr,
			DoodadRules rules, Vector loc, Direction rot,
			int spriteIndex, double scale, Time time)
		{
			// Only the sprite set picked by spriteIndex is drawn, and that index has to exist in
			// the doodad's graphics rules.
			foreach (DoodadSpriteRules spriteRules in rules.Graphics.DoodadSprites[spriteIndex])
			{
				// High detail sprites are skipped unless the high detail setting is turned on.
				if (spriteRules.HighDetail && !app.Settings.HighDetail)
					continue;

				// Time here is measured from when the doodad was spawned, so each doodad starts
				// its animation at its own first frame.
				int frame = spriteRules.Animation.GetFrame(time);
				Sprite sprite = spriteRules.Animation.Frames[frame];
				Rect imageRect = new Rect
				{
					Size = sprite.Size * scale,
					Center = loc + spriteRules.Offset.Rotate(rot) * scale + spriteRules.ShadowOffset
				};

			    Quad quad = new Quad(imageRect, spriteRules.DepthLevel.ToRenderable(), 0, 0, rot,
				                     new Vector(.5, .5), sprite.Color, sprite.Source, sprite.Source2);

				sr.Add(quad, sprite, spriteRules.DepthLevel);
			}
		}
	}
}
