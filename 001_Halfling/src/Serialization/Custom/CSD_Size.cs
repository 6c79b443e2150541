/*
 * Serializes a System.Drawing.Size as int fields named Width and Height, and reads it back from a
 * stream by those names or from a tree node. Tree Group nodes give Width and Height by name; tree
 * List nodes give them by position, Width at 0 and Height at 1. Any other node kind causes a
 * DeserializeException carrying the node's full path.
 */
using System.Drawing;

namespace Halfling.Serialization.Custom
{
	/// <summary>
	/// Size.
	/// </summary>
	
	public class CSD_Size : IGenericSerializer, IGenericDeserializer, ITreeDeserializer
	{
		/// <summary>
		/// The private constructor leaves Instance as the only object of this class.
		/// </summary>
		private CSD_Size() { }
		
		// Singleton
		public static readonly CSD_Size Instance = new CSD_Size();

		// IGenericSerializable
		public bool CanSerialize(Serializer s, System.Type type)
		{
			return type == typeof(Size);
		}

		public void Serialize(Serializer s, SerialWriter stream, object obj, System.Type type, ProgressTracker progressTracker)
		{
			Size v = (Size)obj;
			s.GenericSerialize(stream, "Width", v.Width);
			s.GenericSerialize(stream, "Height", v.Height);
		}

		// IGenericDeserializable
		public bool CanDeserialize(Serializer s, System.Type type)
		{
			return type == typeof(Size);
		}

		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker)
		{
			return new Size()
			{
				Width = (int)s.GenericDeserialize(stream, "Width", typeof(int)),
				Height = (int)s.GenericDeserialize(stream, "Height", typeof(int)),
			};
		}

		public object Deserialize(Serializer s, TreeData.INode node, System.Type type, ProgressTracker progressTracker)
		{
			if (node is TreeData.Group)
			{
				TreeData.Group group = (node as TreeData.Group);
				return new Size()
				{
					Width = (int)s.TreeDeserialize(group["Width"], typeof(int)),
					Height = (int)s.TreeDeserialize(group["Height"], typeof(int)),
				};
			}
			else if (node is TreeData.List)
			{
				TreeData.List list = (node as TreeData.List);
				// For [640, 480] this yields Width 640 and Height 480; later list items are left
				// unread.
				return new Size()
				{
					Width = (int)s.TreeDeserialize(list[0], typeof(int)),
					Height = (int)s.TreeDeserialize(list[1], typeof(int)),
				};
			}
			else throw new DeserializeException("Cannot deserialize Size from non-Group/List at path \"" + node.FullPath + "\".");
		}
	}
}
