/*
 * Serializes a System.Drawing.SizeF as float fields named Width and Height, and reads it back from
 * a stream by those names or from a tree node. Tree Group nodes give Width and Height by name;
 * tree List nodes give them by position, Width at 0 and Height at 1. Any other node kind causes a
 * DeserializeException carrying the node's full path.
 */
using System.Drawing;

namespace Halfling.Serialization.Custom
{
	/// <summary>
	/// SizeF.
	/// </summary>
	
	public class CSD_SizeF : IGenericSerializer, IGenericDeserializer, ITreeDeserializer
	{
		/// <summary>
		/// The private constructor leaves Instance as the only object of this class.
		/// </summary>
		private CSD_SizeF() { }
		
		// Singleton
		public static readonly CSD_SizeF Instance = new CSD_SizeF();

		// IGenericSerializable
		public bool CanSerialize(Serializer s, System.Type type)
		{
			return type == typeof(SizeF);
		}

		public void Serialize(Serializer s, SerialWriter stream, object obj, System.Type type, ProgressTracker progressTracker)
		{
			SizeF v = (SizeF)obj;
			s.GenericSerialize(stream, "Width", v.Width);
			s.GenericSerialize(stream, "Height", v.Height);
		}

		// IGenericDeserializable
		public bool CanDeserialize(Serializer s, System.Type type)
		{
			return type == typeof(SizeF);
		}

		public object Deserialize(Serializer s, SerialReader stream, System.Type type, ProgressTracker progressTracker)
		{
			return new SizeF()
			{
				Width = (float)s.GenericDeserialize(stream, "Width", typeof(float)),
				Height = (float)s.GenericDeserialize(stream, "Height", typeof(float)),
			};
		}

		public object Deserialize(Serializer s, TreeData.INode node, System.Type type, ProgressTracker progressTracker)
		{
			if (node is TreeData.Group)
			{
				TreeData.Group group = (node as TreeData.Group);
				return new SizeF()
				{
					Width = (float)s.TreeDeserialize(group["Width"], typeof(float)),
					Height = (float)s.TreeDeserialize(group["Height"], typeof(float)),
				};
			}
			else if (node is TreeData.List)
			{
				TreeData.List list = (node as TreeData.List);
				// For [2.5, 1.25] this yields Width 2.5 and Height 1.25; later list items are left
				// unread.
				return new SizeF()
				{
					Width = (float)s.TreeDeserialize(list[0], typeof(float)),
					Height = (float)s.TreeDeserialize(list[1], typeof(float)),
				};
			}
			else throw new DeserializeException("Cannot deserialize SizeF from non-Group/List node at path \"" + node.FullPath + "\".");
		}
	}
}
