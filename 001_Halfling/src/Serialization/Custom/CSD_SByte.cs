/*
 * Converts sbyte values between objects and three forms: one raw byte in a binary stream, and
 * invariant-culture decimal text in XML content or a tree Field. The text form keeps the sign, so
 * -128 is written as "-128" rather than as its byte pattern.
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_SByte : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_SByte Instance = new CSD_SByte();

    private CSD_SByte()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(sbyte);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // The signed value takes one byte in two's complement, so -1 is stored as 0xFF and ReadSByte
      // turns it back into -1.
      stream.Write((sbyte)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((sbyte)obj).ToString(CultureInfo.InvariantCulture);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((sbyte)obj).ToString(CultureInfo.InvariantCulture));
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(sbyte);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadSByte();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // Accepted text runs from "-128" to "127"; "200" raises OverflowException even though it
      // would fit in an unsigned byte.
      return sbyte.Parse(node.InnerXml.Trim(), CultureInfo.InvariantCulture.NumberFormat);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return sbyte.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
      }
      else
      {
        throw new DeserializeException("Cannot read sbyte from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
