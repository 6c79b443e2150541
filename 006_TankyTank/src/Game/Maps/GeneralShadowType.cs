using System.Linq;
using Halfling;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.TreeData;
using Halfling.Game.Maps.Terrain;
using Halfling.PortableHashing;

namespace TankyTank.Game.Maps
{
	/// <summary>
	/// What this type does to appearance
	/// </summary>
	[DeserializeOnce]
	[AutoPortableHashable]
	public class GeneralShadowType : GeneralType<GeneralShadowType>
	{
		/// <summary>
		/// Length of this tile's shadow
		/// </summary>
		[Serial]
		[Alias("ShadowLength")]
		[Optional(0)]
		[PortableHash]
		private int shadowLength;

		/// <summary>
		/// Whether this tile is rendered above or below the line for tanks
		/// </summary>
		[Serial]
		[Alias("DepthLevel")]
		[Optional]
		[PortableHash]
		private DepthLevel depthLevel;

		/// <summary>
		/// Reads in a serialized instance of this class
		/// </summary>
		/// <param name="s">Context of deserialization</param>
		/// <param name="node">Base from which to read data</param>
		/// <param name="progressTracker">Tracks serialization progress</param>
		public GeneralShadowType(Serializer s, INode node, ProgressTracker progressTracker)
			: base(s, node, null)
		{
		}

		/// <summary>
		/// Generates a hash of this object based solely on its value
		/// </summary>
		/// <returns>Hash of the value of this instance</returns>
		public override int GetHashCode()
		{
			// The hash covers only the fields marked for portable hashing, so it follows shadow
			// length and depth level and changes whenever either does.
			return Halfling.Auto.AutoHasher.HashAttributedObject(this);
		}

		/// <summary>
		/// Shadow length
		/// </summary>
		public int ShadowLength
		{
			get { return shadowLength; }
		}

		/// <summary>
		/// Rendering depth
		/// </summary>
		public DepthLevel DepthLevel
		{
			get { return depthLevel; }
		}

		/// <summary>
		/// Gets the Z-Value for this type
		/// </summary>
		/// <returns>Z-Value</returns>
		protected override float GetTileDepth()
		{
			// Shadow tiles take their draw depth from the same depth level as their layer, so a
			// shadow sorts with the tiles it falls across.
			return depthLevel.ToRenderable();
		}

		/// <summary>
		/// Makes an unambiguous game tile out of this type when rotated
		/// </summary>
		/// <param name="parent">The parent of this tile</param>
		/// <param name="sitCode">The situation's 8-bit code</param>
		/// <param name="rot">The rotation in which this tile will be projected</param>
		/// <returns>An unambiguous game tile</returns>
		protected override UnambiguousType<GeneralShadowType>
			MakeUnambiguousType(AmbiguousType<GeneralShadowType> parent, string sitCode, TypeRotation rot)
		{
			// Every rotated variant is built as a shadow type, so shadow drawing info is generated
			// per rotation rather than per ambiguous tile.
			return new UnambiguousShadowType(parent, sitCode, rot);
		}
	}
}
