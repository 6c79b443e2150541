/*
 * Describes the three kinds of scene light, directional, point and spot, each taking its color
 * from the shared base. The base constructor is private, so only the nested classes can derive
 * from Light, which makes these three the only subclasses. Each subclass marks the members that
 * belong in its portable hash with PortableHash.
 */
using System;

using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Graphics;

namespace Halfling.Graphics
{
	public abstract class Light
	{
		private Light()
		{
		}

		[AutoPortableHashable]
		public class Directional : Light
		{
			/// <summary>
			/// The direction vector is stored as given and is not normalized here.
			/// </summary>
			public Directional( IntColor color, Vec3 direction )
			{
				this.Color = color;
				this.Direction = direction;
			}

			[PortableHash]
			public Vec3 Direction
			{
				get;
				private set;
			}
		}

		[AutoPortableHashable]
		public class Point : Light
		{
			public Point( IntColor color, Vec3 pos, float range, float att1, float att2, float att3 )
			{
				this.Color = color;
				this.Position = pos;
				this.Range = range;
				this.Attenuation1 = att1;
				this.Attenuation2 = att2;
				this.Attenuation3 = att3;
			}

			[PortableHash]
			public Vec3 Position
			{
				get;
				private set;
			}

			[PortableHash]
			public float Attenuation1
			{
				get;
				private set;
			}

			[PortableHash]
			public float Attenuation2
			{
				get;
				private set;
			}

			[PortableHash]
			public float Attenuation3
			{
				get;
				private set;
			}

			/// <summary>
			/// Unlike the other members, Range is a public field, so it stays writable after
			/// construction.
			/// </summary>
			[PortableHash]
			public float Range;
		}

		[AutoPortableHashable]
		public class Spot : Light
		{
			/// <summary>
			/// All arguments are stored as given, with no checks on their ranges or on how the two
			/// cone angles relate.
			/// </summary>
			public Spot( IntColor color, Vec3 pos, Vec3 dir, float range, float att1, float att2, float att3, float innerConeAngle, float outerConeAngle, float falloff )
			{
				this.Color = color;
				this.Position = pos;
				this.Direction = dir;
				this.Range = range;
				this.Attenuation1 = att1;
				this.Attenuation2 = att2;
				this.Attenuation3 = att3;
				this.InnerConeAngle = innerConeAngle;
				this.OuterConeAngle = outerConeAngle;
				this.Falloff = falloff;
			}

			[PortableHash]
			public Vec3 Position
			{
				get;
				private set;
			}

			[PortableHash]
			public Vec3 Direction
			{
				get;
				private set;
			}

			[PortableHash]
			public float Attenuation1
			{
				get;
				private set;
			}

			[PortableHash]
			public float Attenuation2
			{
				get;
				private set;
			}

			[PortableHash]
			public float Attenuation3
			{
				get;
				private set;
			}

			[PortableHash]
			public float InnerConeAngle
			{
				get;
				private set;
			}

			[PortableHash]
			public float OuterConeAngle
			{
				get;
				private set;
			}

			[PortableHash]
			public float Falloff
			{
				get;
				private set;
			}

			[PortableHash]
			public float Range;
		}

		/// <summary>
		/// Set by each subclass constructor through the protected setter; unlike the subclass
		/// members, it has no PortableHash attribute.
		/// </summary>
		public IntColor Color
		{
			get;
			protected set;
		}
	}
}
