/*
 * Converts float values for binary, XML and tree storage, using four raw bytes in streams and
 * invariant-culture text elsewhere. When reading text it also accepts a percentage: a trailing "%"
 * is stripped and the parsed number is divided by 100. Writing never adds the sign, so a value
 * read as "50%" is written back as "0.5".
 */
using Halfling.TreeData;

using System;
using System.Globalization;
using System.IO;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_Single : ISerializer, IBinarySerializer, IXmlSerializer, ITreeSerializer, IDeserializer, IBinaryDeserializer, IXmlDeserializer, ITreeDeserializer
  {
    public static readonly CSD_Single Instance = new CSD_Single();

    private CSD_Single()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(float);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((float)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      // Invariant formatting uses "." as the decimal point, so text written here parses under any
      // locale.
      node.InnerXml = ((float)obj).ToString(CultureInfo.InvariantCulture.NumberFormat);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((float)obj).ToString(CultureInfo.InvariantCulture.NumberFormat));
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(float);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadSingle();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      string str = node.InnerXml.Trim();
      // The check runs after trimming, so "  50% " is recognised as a percentage.
      bool hadPercent = str.EndsWith("%");
      if (hadPercent)
      {
        str = str.Substring(0, str.Length - 1);
      }

      float res = float.Parse(str, CultureInfo.InvariantCulture.NumberFormat);

      if (hadPercent)
      {
        // Example: "12.5%" becomes "12.5", which parses to 12.5 and ends as 0.125.
        res /= 100;
      }

      return res;
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        string str = (node as Field).Value;
        // This value is not trimmed, so the "%" must be the last character; "50% " keeps the sign
        // and float.Parse rejects it with FormatException.
        bool hadPercent = str.EndsWith("%");
        if (hadPercent)
        {
          str = str.Substring(0, str.Length - 1);
        }

        float res = float.Parse(str, CultureInfo.InvariantCulture.NumberFormat);

        if (hadPercent)
        {
          res /= 100;
        }

        return res;
      }
      else
      {
        throw new DeserializeException("Cannot read float from non-Field node at path \"" + node.FullPath + "\".");
      }
    }
  }
}
