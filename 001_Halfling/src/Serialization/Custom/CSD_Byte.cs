/*
 * Converts byte values to and from three forms: a single raw byte in binary streams, decimal text
 * in XML element content, and decimal text in a tree Field. The serializer checks the requested
 * type with CanSerialize or CanDeserialize, then calls the overload that matches the medium.
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_Byte : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    /// <summary>
    /// The class keeps no state, so this one shared instance serves every call, and the private
    /// constructor makes it the only way in.
    /// </summary>
    public static readonly CSD_Byte Instance = new CSD_Byte();

    private CSD_Byte()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(byte);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((byte)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((byte)obj).ToString();
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((byte)obj).ToString());
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(byte);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadByte();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // Trimming strips whitespace around the content; out-of-range text such as "256" raises
      // OverflowException and non-digit text raises FormatException.
      return byte.Parse(node.InnerXml.Trim(), CultureInfo.InvariantCulture.NumberFormat);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return byte.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
      }
      else
      {
        throw new DeserializeException("Cannot read byte from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
