/*
 * Converts double and decimal values. The binary form uses BinaryWriter's fixed-size encodings: 8
 * bytes for double, 16 bytes for decimal. Text is written and parsed with the invariant culture,
 * so the decimal separator is always "." whatever the machine's culture. On reading, a trailing
 * "%" divides the value by 100.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Globalization;
using Halfling.TreeData;

namespace Halfling.Serialization.Custom
{
  public class CSD_Double : ISerializer, IDeserializer
  {
    public static readonly CSD_Double Instance = new CSD_Double();

    private CSD_Double() { }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(double);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((double)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      // Invariant formatting: 1.5 is always written as "1.5", never as "1,5".
      node.InnerXml = ((double)obj).ToString(CultureInfo.InvariantCulture.NumberFormat);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((double)obj).ToString(CultureInfo.InvariantCulture.NumberFormat));
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(double);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadDouble();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      string inner = node.InnerXml.Trim();
      // Percent form: "50%" has its "%" removed, is parsed as 50 and is divided by 100, giving
      // 0.5.
      bool percent = inner.EndsWith("%");
      if (percent)
        inner = inner.Substring(0, inner.Length - 1);
      double val = double.Parse(inner, CultureInfo.InvariantCulture.NumberFormat);
      if (percent)
        val /= 100;
      return val;
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        // Unlike the XML path, the Field value is not trimmed, so the "%" must be the very last
        // character.
        string inner = (node as Field).Value;
        bool percent = inner.EndsWith("%");
        if (percent)
          inner = inner.Substring(0, inner.Length - 1);
        double val = double.Parse(inner, CultureInfo.InvariantCulture.NumberFormat);
        if (percent)
          val /= 100;
        return val;
      }

      throw new DeserializeException("Cannot read double from non-Field node at path \"" + node.FullPath + "\".");
    }
  }

  /// <summary>
  /// Same layout and percent rule as CSD_Double, using decimal arithmetic, so "12.5%" gives exactly
  /// 0.125.
  /// </summary>
  public class CSD_Decimal : ISerializer, IDeserializer
  {
    public static readonly CSD_Decimal Instance = new CSD_Decimal();

    private CSD_Decimal() { }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(decimal);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      stream.Write((decimal)obj);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.InnerXml = ((decimal)obj).ToString(CultureInfo.InvariantCulture.NumberFormat);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Field.Replace(node, ((decimal)obj).ToString(CultureInfo.InvariantCulture.NumberFormat));
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(decimal);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return stream.ReadDecimal();
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      string inner = node.InnerXml.Trim();
      bool percent = inner.EndsWith("%");
      if (percent)
        inner = inner.Substring(0, inner.Length - 1);
      // decimal.Parse throws for text that is not a number, for example an empty value.
      decimal val = decimal.Parse(inner, CultureInfo.InvariantCulture.NumberFormat);
      if (percent)
        val /= 100;
      return val;
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        string inner = (node as Field).Value;
        bool percent = inner.EndsWith("%");
        if (percent)
          inner = inner.Substring(0, inner.Length - 1);
        decimal val = decimal.Parse(inner, CultureInfo.InvariantCulture.NumberFormat);
        if (percent)
          val /= 100;
        return val;
      }

      throw new DeserializeException("Cannot read decimal from non-Field node at path \"" + node.FullPath + "\".");
    }
  }
}
