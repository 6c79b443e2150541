/*
 * Converts enum values. The binary form stores the underlying integral value through the
 * Serializer, and the text forms store names. Types marked [Flags] are written as the list of
 * names of the declared values whose bits are all set. On reading, those names are ORed back into
 * a single value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Halfling.TreeData;

namespace Halfling.Serialization.Custom
{
  public class CSD_Enum : ISerializer, IDeserializer
  {
    public static readonly CSD_Enum Instance = new CSD_Enum();

    private CSD_Enum() { }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type.IsSubclassOf(typeof(Enum));
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // Converts to the underlying integral type, for example byte for an enum declared ": byte",
      // so the Serializer writes it like a plain number of that type.
      object val = Convert.ChangeType(obj, Enum.GetUnderlyingType(type));
      s.BinarySerialize(stream, val);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Enum val = (Enum)obj;
      if (type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
      {
        List<string> names = new List<string>();
        // Each declared value counts if all of its bits are set in obj. For Flags {None=0, A=1,
        // B=2, AB=3} with value 3, the names are None, A, B and AB, because a zero value always
        // matches.
        foreach (int item in Enum.GetValues(type))
        {
          if (((int)obj & item) == item)
            names.Add(Enum.GetName(type, item));
        }
        string[] serial = names.ToArray();
        s.XmlSerialize(node, serial);
        return;
      }

      // Non-flags enums are written as their name, or as digits when the value has no declared
      // name.
      node.InnerXml = val.ToString();
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Enum val = (Enum)obj;
      if (type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
      {
        List<string> names = new List<string>();
        foreach (int item in Enum.GetValues(type))
        {
          if (((int)obj & item) == item)
            names.Add(Enum.GetName(type, item));
        }
        string[] serial = names.ToArray();
        // A single matching name is written as a plain value rather than a one-entry list, and the
        // tree Deserialize reads it back through its non-List path.
        if (serial.Length == 1)
        {
          s.TreeSerialize(node, serial[0]);
          return;
        }

        s.TreeSerialize(node, serial);
        return;
      }

      Field.Replace(node, val.ToString());
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type.IsSubclassOf(typeof(Enum));
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      // Reads the underlying integral type and converts it back with Enum.ToObject, matching the
      // binary Serialize above.
      return Enum.ToObject(type, s.BinaryDeserialize(stream, Enum.GetUnderlyingType(type)));
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      if (type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
      {
        string[] serial = (string[])s.XmlDeserialize(node, typeof(string[]));
        int value = 0;
        foreach (string item in serial)
        {
          // Names are ORed together: ["A","B"] gives 1 | 2 = 3, and re-parsing the string "3"
          // yields the enum value 3.
          value |= (int)Enum.Parse(type, item);
        }
        return Enum.Parse(type, value.ToString());
      }

      // Enum.Parse is case-sensitive here, does not trim, and also accepts digits or a
      // comma-separated list of names.
      return Enum.Parse(type, node.InnerXml);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      // The list form is only used for [Flags] types; a Field holding one name, or a
      // comma-separated list, falls through to the single-string parse.
      if (node is List && type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
      {
        string[] serial = (string[])s.TreeDeserialize(node, typeof(string[]));
        int value = 0;
        foreach (string item in serial)
        {
          value |= (int)Enum.Parse(type, item);
        }
        return Enum.Parse(type, value.ToString());
      }

      return Enum.Parse(type, (string)s.TreeDeserialize(node, typeof(string)));
    }
  }
}
