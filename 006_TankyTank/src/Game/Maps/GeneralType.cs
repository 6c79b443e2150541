using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Serialization;
using Halfling.TreeData;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Game.Maps.Terrain;
using Halfling.PortableHashing;

namespace TankyTank.Game.Maps
{
	/// <summary>
	/// What this type does to the map
	/// </summary>
	[DeserializeOnce]
	[AutoPortableHashable]
	public class GeneralType : GeneralType<GeneralType>
	{
		/// <summary>
		/// Icon for this tile
		/// </summary>
		[Serial]
		[Alias("Icon")]
		private Sprite icon;

		/// <summary>
		/// Whether the tile is drawn on the minimap
		/// </summary>
		[Serial]
		[Alias("ShowOnMinimap")]
		[Optional(true)]
		private bool showOnMinimap;

		/// <summary>
		/// Color on the minimap
		/// </summary>
		[Serial]
		[Alias("MinimapColor")]
		[Optional]
		private System.Drawing.Color minimapColor;

		/// <summary>
		/// What this tile does to tank movement
		/// </summary>
		[Serial]
		[Alias("Moveable")]
		[Optional(true)]
		[PortableHash]
		private bool moveable;

		/// <summary>
		/// What this tile does to tank block movement
		/// </summary>
		[Serial]
		[Alias("BlocksMovement")]
		[Optional(false)]
		[PortableHash]
		private bool blockMovement;

		/// <summary>
		/// What this tile does to movement speed of a tank
		/// </summary>
		[Serial]
		[Alias("MoveSpeed")]
		[Optional(1)]
		[PortableHash]
		private double moveSpeed;

		/// <summary>
		/// What this tile does to movement friction on a tank
		/// </summary>
		[Serial]
		[Alias("MoveFriction")]
		[Optional(0)]
		[PortableHash]
		private double moveFriction;

		/// <summary>
		/// What this tile does to rotation speed of a tank
		/// </summary>
		[Serial]
		[Alias("RotSpeed")]
		[Optional(1)]
		[PortableHash]
		private double rotSpeed;

		/// <summary>
		/// What this tile does to rotation friction on a tank
		/// </summary>
		[Serial]
		[Alias("RotFriction")]
		[Optional(0)]
		[PortableHash]
		private double rotFriction;

		/// <summary>
		/// Whether this tile is tall
		/// </summary>
		[Serial]
		[Alias("Tall")]
		[Optional(false)]
		[PortableHash]
		private bool tall;

		/// <summary>
		/// Damage the tile does to tanks
		/// </summary>
		[Serial]
		[Alias("Damage")]
		[Optional(0)]
		[PortableHash]
		private int damage;

		/// <summary>
		/// Whether this tile is trackable
		/// </summary>
		[Serial]
		[Alias("Trackable")]
		[Optional(true)]
		[PortableHash]
		private bool trackable;

		/// <summary>
		/// Whether this tile is rendered above or below the line for tanks
		/// </summary>
		[Serial]
		[Alias("DepthLevel")]
		[Optional]
		[PortableHash]
		private DepthLevel depthLevel;

		/// <summary>
		/// Items associated with this tile
		/// </summary>
		[Serial]
		[Alias("AssociatedTiles")]
		[Optional]
		private AssociatedTile[] associatedTiles;

		/// <summary>
		/// Reads in a serialized instance of this class
		/// </summary>
		/// <param name="s">Context of deserialization</param>
		/// <param name="node">Base from which to read data</param>
		/// <param name="progressTracker">Tracks serialization progress</param>
		public GeneralType(Serializer s, INode node, ProgressTracker progressTracker)
			: base(s, node, null)
		{
		}

		/// <summary>
		/// Generates a hash of this object based solely on its value
		/// </summary>
		/// <returns>Hash of the value of this instance</returns>
		public override int GetHashCode()
		{
			// Only fields marked for portable hashing take part, so the icon, minimap settings and
			// associated tiles never change this hash.
			return Halfling.Auto.AutoHasher.HashAttributedObject(this);
		}

		/// <summary>
		/// Icon for this tile
		/// </summary>
		public Sprite Icon
		{
			get { return icon; }
		}

		/// <summary>
		/// Whether the tile is drawn on the minimap
		/// </summary>
		public bool ShowOnMinimap
		{
			get { return showOnMinimap; }
		}

		/// <summary>
		/// Color on the minimap
		/// </summary>
		public System.Drawing.Color MinimapColor
		{
			get { return minimapColor; }
		}

		/// <summary>
		/// What this tile does to tank movement
		/// </summary>
		public bool Moveable
		{
			get { return moveable; }
		}

		/// <summary>
		/// What this tile does to tank block movement
		/// </summary>
		public bool BlocksMovement
		{
			get { return blockMovement; }
		}

		/// <summary>
		/// What this tile does to forward movement speed of a tank
		/// </summary>
		public double MoveSpeed
		{
			get { return moveSpeed; }
		}

		/// <summary>
		/// What this tile does to forward movement friction on a tank
		/// </summary>
		public double MoveFriction
		{
			get { return moveFriction; }
		}

		/// <summary>
		/// What this tile does to rotation speed of a tank
		/// </summary>
		public double RotSpeed
		{
			get { return rotSpeed; }
		}

		/// <summary>
		/// What this tile does to rotation friction on a tank
		/// </summary>
		public double RotFriction
		{
			get { return rotFriction; }
		}

		/// <summary>
		/// Whether this tile is tall
		/// </summary>
		public bool Tall
		{
			get { return tall; }
		}

		/// <summary>
		/// Damage the tile does to tanks
		/// </summary>
		public int Damage
		{
			get { return damage; }
		}

		/// <summary>
		/// Whether this tile is trackable
		/// </summary>
		public bool Trackable
		{
			get { return trackable; }
		}

		/// <summary>
		/// Rendering depth
		/// </summary>
		public DepthLevel DepthLevel
		{
			get { return depthLevel; }
		}


		/// <summary>
		/// Items associated with this tile
		/// </summary>
		internal IEnumerable<AssociatedTile> AssociatedTiles
		{
			get
			{
                // A tile with no associated tiles yields an empty sequence instead of null, so
                // callers can loop without checking.
                if (associatedTiles != null)
                    foreach (AssociatedTile at in associatedTiles)
                        yield return at;
			}
		}

		/// <summary>
		/// Gets the Z-Value for this type
		/// </summary>
		/// <returns>Z-Value</returns>
		protected override float GetTileDepth()
		{
			// The depth level decides the draw depth, so tiles above the tank line are drawn over
			// tanks and the rest under them.
			return depthLevel.ToRenderable();
		}
	}
}
