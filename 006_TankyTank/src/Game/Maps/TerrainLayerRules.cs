using System.Linq;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Game.Maps.Terrain;
using Halfling.PortableHashing;
using Halfling.Geometry.Dim2;

namespace TankyTank.Game.Maps
{
	/// <summary>
	/// Determines how generic tile layers should behave
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public class TerrainLayerRules
    {
        /// <summary>
		/// Rendering depth of the layer
		/// </summary>
		[Serial]
		[PortableHash]
		public readonly DepthLevel DepthLevel;

        /// <summary>
		/// Tiles of the layer
		/// </summary>
		[Serial]
		[PortableHash]
		public readonly TileSet<GeneralType> Tiles;

        /// <summary>
		/// Shadow tiles of the layer, read from the same tile data
		/// </summary>
		[Serial]
		[Alias("Tiles")]
		[PortableHash]
		public readonly TileSet<GeneralShadowType> ShadowTiles;
	}
}
