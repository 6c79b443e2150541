/*
 * Serializes a System.Drawing.PointF as named float fields X and Y, and deserializes either from
 * those stream fields or from a tree node. Group nodes are read by the names X and Y, List nodes
 * by position 0 and 1; other nodes throw DeserializeException naming the node's full path.
 */
using System.Drawing;

namespace Halfling.Serialization.Custom
{
	/// <summary>
	/// PointF.
	/// </summary>
	
	public class CSD_PointF : IGenericSerializer, IGenericDeserializer, ITreeDeserializer
	{
		private CSD_PointF() { }
		
		// Singleton
		public static readonly CSD_PointF Instance = new CSD_PointF();

		// IGenericSerializable
		public bool CanSerialize(Serializer s, System.Type type)
		{
			return type == typeof(PointF);
		}

		public void Serialize(Serializer s, SerialWriter stream, object obj, System.Type type, ProgressTracker progressTracker)
		{
			PointF v = (PointF)obj;
			// X is written before Y, and the stream reader below reads them in that order.
			s.GenericSerialize(stream, "X", v.X);
			s.GenericSerialize(stream, "Y", v.Y);
		}

		// IGenericDeserializable
		public bool CanDeserialize(Serializer s, System.Type type)
		{
			return type == typeof(PointF);
		}

		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker)
		{
			return new PointF()
			{
				X = (float)s.GenericDeserialize(stream, "X", typeof(float)),
				Y = (float)s.GenericDeserialize(stream, "Y", typeof(float)),
			};
		}

		public object Deserialize(Serializer s, TreeData.INode node, System.Type type, ProgressTracker progressTracker)
		{
			if (node is TreeData.Group)
			{
				TreeData.Group group = (node as TreeData.Group);
				return new PointF()
				{
					X = (float)s.TreeDeserialize(group["X"], typeof(float)),
					Y = (float)s.TreeDeserialize(group["Y"], typeof(float)),
				};
			}
			else if (node is TreeData.List)
			{
				TreeData.List list = (node as TreeData.List);
				// A list such as [1.5, 2] yields X 1.5 and Y 2; entries beyond index 1 are not
				// read.
				return new PointF()
				{
					X = (float)s.TreeDeserialize(list[0], typeof(float)),
					Y = (float)s.TreeDeserialize(list[1], typeof(float)),
				};
			}
			else throw new DeserializeException("Cannot read PointF from non-Group/List node at path \"" + node.FullPath + "\".");
		}
	}
}
