/*
 * Converts int values for three media: four raw bytes in a binary stream, and decimal text
 * formatted and parsed with the invariant culture in XML content or a tree Field. The owning
 * serializer picks the overload after CanSerialize or CanDeserialize reports an exact int type
 * match.
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_Int32 : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_Int32 Instance = new CSD_Int32();

    private CSD_Int32()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      // Only an exact match counts, so a nullable int or an enum backed by int is not handled
      // here.
      return type == typeof(int);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((int)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((int)obj).ToString(CultureInfo.InvariantCulture);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((int)obj).ToString(CultureInfo.InvariantCulture));
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(int);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadInt32();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // Whitespace around the content is trimmed, but thousands separators are rejected, so
      // "1,000" raises FormatException and "3000000000" raises OverflowException.
      return int.Parse(node.InnerXml.Trim(), CultureInfo.InvariantCulture.NumberFormat);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        // Unlike the XML path, this value is not trimmed first, though int.Parse's default style
        // still accepts leading and trailing whitespace.
        return int.Parse((node as Field).Value, CultureInfo.InvariantCulture.NumberFormat);
      }
      else
      {
        throw new DeserializeException("Cannot read int from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
