/*
 * Converts short values between boxed objects and three storage forms: two bytes in binary
 * streams, and invariant-culture decimal text in XML content or a tree Field. A read reverses the
 * matching write as long as the same medium is used both ways.
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_Int16 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_Int16 Instance = new CSD_Int16();

    private CSD_Int16()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(short);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // BinaryWriter writes the value as two little-endian bytes, which ReadInt16 reads back.
      stream.Write((short)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      // The invariant culture writes a negative value as "-5" whatever the machine's locale, which
      // matches the invariant parse used on reading.
      node.InnerXml = ((short)obj).ToString(CultureInfo.InvariantCulture);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((short)obj).ToString(CultureInfo.InvariantCulture));
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(short);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadInt16();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // Text outside -32768..32767, such as "40000", raises OverflowException.
      return short.Parse(node.InnerXml.Trim(), CultureInfo.InvariantCulture.NumberFormat);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return short.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
      }
      else
      {
        throw new DeserializeException("Cannot read short from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
