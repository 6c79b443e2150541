using Halfling.Game.Maps.Terrain;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace TankyTank.Game.Maps
{
	/// <summary>
	/// Holds all of the terrain types
	/// </summary>
	[AutoSerializable]
	[AutoPortableHashable]
	public class TerrainRules
	{        
		/// <summary>
		/// Size of each tile
		/// </summary>
        [Serial]
        [PortableHash]
        public readonly Vector TileSize;

		/// <summary>
		/// All of the terrain types
		/// </summary>
        [Serial]
        [PortableHash]
		public readonly TerrainLayerRules[] Layers;
	}
}
