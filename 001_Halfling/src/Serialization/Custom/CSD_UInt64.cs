/*
 * Converts ulong values for binary, XML and tree storage: eight raw bytes in a stream, or decimal
 * text in an XML element's content or a tree Field. The type checks test for equality, so only
 * ulong itself is handled.
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_UInt64 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_UInt64 Instance = new CSD_UInt64();

    private CSD_UInt64()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(ulong);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // BinaryWriter stores all eight bytes in little-endian order, and ReadUInt64 needs the same
      // eight bytes at the same stream position.
      stream.Write((ulong)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((ulong)obj).ToString();
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((ulong)obj).ToString());
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(ulong);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadUInt64();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // Values above 18446744073709551615 raise OverflowException; the trim removes whitespace
      // around the element content before parsing.
      return ulong.Parse(node.InnerXml.Trim(), CultureInfo.InvariantCulture.NumberFormat);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return ulong.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
      }
      else
      {
        // Reading a ulong needs a Field; any other node kind stops deserialization here.
        throw new DeserializeException("Cannot read ulong from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
