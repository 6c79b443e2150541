/*
 * Converts char values for binary, XML and tree storage, and writes the text forms as the numeric
 * UTF-16 code rather than the character itself. For example, 'A' is stored as "65" and read back
 * by parsing it as a ushort and casting to char.
 */
using Halfling.TreeData;

using System;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_Char : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_Char Instance = new CSD_Char();

    private CSD_Char()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(char);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // The bytes written depend on the BinaryWriter's encoding, so the reading BinaryReader must
      // use the same encoding for ReadChar to return the same character.
      stream.Write((char)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((ushort)((char)obj)).ToString();
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((ushort)((char)obj)).ToString());
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(char);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadChar();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // The text must be a number from 0 to 65535; a literal character such as "A" fails to parse.
      return (char)ushort.Parse(node.InnerXml.Trim());
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        return (char)ushort.Parse((node as Field).Value);
      }
      else
      {
        throw new DeserializeException("Cannot read char from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
