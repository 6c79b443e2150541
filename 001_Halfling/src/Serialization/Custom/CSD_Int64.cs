/*
 * Converts long values for binary, XML and tree storage: eight raw bytes in a stream, or
 * invariant-culture decimal text in an XML element's content or a tree Field. Each Deserialize
 * overload reverses the Serialize overload for the same medium, and CanSerialize and
 * CanDeserialize accept only the exact long type.
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_Int64 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_Int64 Instance = new CSD_Int64();

    private CSD_Int64()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(long);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // BinaryWriter emits eight little-endian bytes and ReadInt64 consumes exactly eight, so
      // binary reads must come in the same order as the writes.
      stream.Write((long)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((long)obj).ToString(CultureInfo.InvariantCulture);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((long)obj).ToString(CultureInfo.InvariantCulture));
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(long);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadInt64();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      return long.Parse(node.InnerXml.Trim(), CultureInfo.InvariantCulture.NumberFormat);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return long.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
      }
      else
      {
        // A non-Field node has no Value to parse, so reading fails here and the message gives the
        // node's FullPath.
        throw new DeserializeException("Cannot read long from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
