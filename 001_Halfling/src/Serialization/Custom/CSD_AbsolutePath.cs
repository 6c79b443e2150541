using Halfling.TreeData;

using System;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  /// <summary>
  /// AbsolutePath converter. Every format stores the path as its string form; a relative path read
  /// back is made absolute by the AbsolutePath constructor.
  /// </summary>
  public class CSD_AbsolutePath : ISerializer, IDeserializer
  {
    public static readonly CSD_AbsolutePath Instance = new CSD_AbsolutePath();

    private CSD_AbsolutePath()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(AbsolutePath);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // Same bytes as a string, so a reader may take the value as either type.
      stream.Write((string)(AbsolutePath)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerText = (string)(AbsolutePath)obj;
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, (string)(AbsolutePath)obj);
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(AbsolutePath);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return new AbsolutePath(stream.ReadString());
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      return new AbsolutePath(node.InnerText.Trim());
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return new AbsolutePath((node as Field).Value);
      }
      else
      {
        throw new DeserializeException("Cannot read path from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
