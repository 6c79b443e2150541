/*
 * Reads and writes bool values in binary, XML and tree forms. The text forms write
 * bool.ToString(), "True" or "False", while parse accepts several spellings without regard to
 * case.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using Halfling.TreeData;

namespace Halfling.Serialization.Custom
{
  public class CSD_Boolean : ISerializer, IDeserializer
  {
    public static readonly CSD_Boolean Instance = new CSD_Boolean();

    private CSD_Boolean() { }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(bool);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((bool)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((bool)obj).ToString();
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((bool)obj).ToString());
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(bool);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadBoolean();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // XML text is trimmed before parsing; the tree Field value below is passed as it stands.
      return parse(node.InnerXml.Trim());
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
        return parse((node as Field).Value);

      throw new DeserializeException("Cannot read bool from non-Field node at path \"" + node.FullPath + "\".");
    }

    private static bool parse(string str)
    {
      // Lowercasing makes the match case-insensitive: "YES", "Y" and "True" all give true, and "N"
      // gives false. Anything else, including an empty string, throws.
      str = str.ToLower();
      if (str == "true" || str == "yes" || str == "1" || str == "y")
        return true;
      if (str == "false" || str == "no" || str == "0" || str == "n")
        return false;

      throw new DeserializeException("Unable to parse boolean from string \"" + str + "\".");
    }
  }
}
