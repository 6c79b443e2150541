/*
 * Serializes a System.Drawing.Point as named int fields X and Y, and reads it back either from the
 * same named stream fields or from a tree node. A tree Group supplies the values by name, while a
 * tree List supplies them by position, X first then Y; any other node kind raises
 * DeserializeException with the node's path.
 */
using System.Drawing;

namespace Halfling.Serialization.Custom
{
	/// <summary>
	/// Point.
	/// </summary>
	
	public class CSD_Point : IGenericSerializer, IGenericDeserializer, ITreeDeserializer
	{
		private CSD_Point() { }
		
		// Singleton
		public static readonly CSD_Point Instance = new CSD_Point();

		// IGenericSerializable
		public bool CanSerialize(Serializer s, System.Type type)
		{
			return type == typeof(Point);
		}

		public void Serialize(Serializer s, SerialWriter stream, object obj, System.Type type, ProgressTracker progressTracker)
		{
			Point v = (Point)obj;
			// The names written here must match those Deserialize reads.
			s.GenericSerialize(stream, "X", v.X);
			s.GenericSerialize(stream, "Y", v.Y);
		}

		// IGenericDeserializable
		public bool CanDeserialize(Serializer s, System.Type type)
		{
			return type == typeof(Point);
		}

		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker)
		{
			return new Point()
			{
				X = (int)s.GenericDeserialize(stream, "X", typeof(int)),
				Y = (int)s.GenericDeserialize(stream, "Y", typeof(int)),
			};
		}

		public object Deserialize(Serializer s, TreeData.INode node, System.Type type, ProgressTracker progressTracker)
		{
			if (node is TreeData.Group)
			{
				TreeData.Group group = (node as TreeData.Group);
				return new Point()
				{
					X = (int)s.TreeDeserialize(group["X"], typeof(int)),
					Y = (int)s.TreeDeserialize(group["Y"], typeof(int)),
				};
			}
			else if (node is TreeData.List)
			{
				TreeData.List list = (node as TreeData.List);
				// For a list such as [3, 4], X becomes 3 and Y 4; items after index 1 are ignored.
				return new Point()
				{
					X = (int)s.TreeDeserialize(list[0], typeof(int)),
					Y = (int)s.TreeDeserialize(list[1], typeof(int)),
				};
			}
			else throw new DeserializeException("Cannot read Point from non-Group/List node at path \"" + node.FullPath + "\".");
		}
	}
}
