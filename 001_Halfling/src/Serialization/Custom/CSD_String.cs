/*
 * Converts string values for binary, XML and tree storage. The binary form is the length-prefixed
 * string that BinaryWriter writes. XML content passes through StringTools formatting on write and
 * its reverse on read, and tree Fields hold the raw string unchanged.
 */
using Halfling.TreeData;

using System;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_String : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_String Instance = new CSD_String();

    private CSD_String()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(string);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((string)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      // InnerText, unlike the InnerXml used for numbers, escapes markup characters, so the
      // formatted string is stored as literal text.
      node.InnerText = StringTools.FormatString((string)obj, false);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, (string)obj);
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(string);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadString();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // Trimming happens before DeformatString, so whitespace at either end of the element content
      // never reaches it.
      return StringTools.DeformatString(node.InnerText.Trim());
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return (node as Field).Value;
      }
      else
      {
        throw new DeserializeException("Cannot read string from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
