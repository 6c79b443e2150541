/*
 * Converts ushort values for binary, XML and tree storage: two raw bytes in a stream, or decimal
 * text in XML content or a tree Field. CSD_Char also stores characters as ushort numbers, but
 * chars go through that class because type matching here is exact.
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_UInt16 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_UInt16 Instance = new CSD_UInt16();

    private CSD_UInt16()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(ushort);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((ushort)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      // Unsigned values have no sign or separators, so the text is plain digits such as "65535".
      node.InnerXml = ((ushort)obj).ToString();
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((ushort)obj).ToString());
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(ushort);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadUInt16();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // Text above 65535, such as "70000", raises OverflowException, and negative numbers like
      // "-1" fail the same way.
      return ushort.Parse(node.InnerXml.Trim(), CultureInfo.InvariantCulture.NumberFormat);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return ushort.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
      }
      else
      {
        throw new DeserializeException("Cannot read ushort from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
