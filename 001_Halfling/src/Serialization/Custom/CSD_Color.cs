/*
 * Converts System.Drawing.Color values. The binary form holds the packed 32-bit ARGB value. The
 * text forms hold either a known color name or separate A, R, G, B integers. Reading accepts a
 * name, a single packed integer, or three or four components, in which case a missing alpha means
 * fully opaque (255).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Drawing;
using Halfling.TreeData;

namespace Halfling.Serialization.Custom
{
  public class CSD_Color : ISerializer, IDeserializer
  {
    public static readonly CSD_Color Instance = new CSD_Color();

    private CSD_Color() { }

    public bool CanSerialize(Serializer s, Type type)
    {
      return type == typeof(Color);
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      // Only the ARGB value is kept, so a named color such as Red comes back as an unnamed Color
      // with the same components.
      stream.Write(((Color)obj).ToArgb());
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Color color = (Color)obj;
      node.RemoveAll();
      // Named colors are written as their name, for example "Red", instead of their components.
      if (color.IsNamedColor)
      {
        node.InnerXml = color.Name;
        return;
      }

      // Unnamed colors become four integer children; the A child is always written even though the
      // reader can do without it.
      s.XmlSerialize(node, "A", (int)color.A);
      s.XmlSerialize(node, "R", (int)color.R);
      s.XmlSerialize(node, "G", (int)color.G);
      s.XmlSerialize(node, "B", (int)color.B);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      Color color = (Color)obj;
      if (color.IsNamedColor)
      {
        Field.Replace(node, color.Name);
        return;
      }

      Group group = Group.Replace(node, new string[] { "A", "R", "G", "B" });
      s.TreeSerialize(group, "A", (int)color.A);
      s.TreeSerialize(group, "R", (int)color.R);
      s.TreeSerialize(group, "G", (int)color.G);
      s.TreeSerialize(group, "B", (int)color.B);
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(Color);
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      return Color.FromArgb(stream.ReadInt32());
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      // FromName returns an ARGB of 0 for a name it does not know, so a non-zero result is the
      // test for a recognized name.
      Color temp = Color.FromName(node.InnerXml.Trim());
      if (temp.ToArgb() != 0)
        return temp;

      // A single child, usually the text node, is read as one packed ARGB integer.
      if (node.ChildNodes.Count == 1)
        return Color.FromArgb((int)s.XmlDeserialize(node, typeof(int)));

      // Three children mean R, G and B only, and alpha defaults to 255.
      if (node.ChildNodes.Count == 3 || node.ChildNodes.Count == 4)
      {
        int a;
        if (node.ChildNodes.Count == 4)
          a = (int)s.XmlDeserialize(node, "A", typeof(int));
        else
          a = 255;
        int r = (int)s.XmlDeserialize(node, "R", typeof(int));
        int g = (int)s.XmlDeserialize(node, "G", typeof(int));
        int b = (int)s.XmlDeserialize(node, "B", typeof(int));
        return Color.FromArgb(a, r, g, b);
      }

      throw new DeserializeException("Unable to read color from node \"" + node.Name + "\".");
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (node is Field)
      {
        Color color = Color.FromName((node as Field).Value);
        if (color.ToArgb() != 0)
          return color;

        // A Field that is not a known name is read as a packed ARGB integer.
        return Color.FromArgb((int)s.TreeDeserialize(node, typeof(int)));
      }
      if (node is List)
      {
        List temp = node as List;
        // List entries go by position: four entries are A, R, G, B, while three are R, G, B, which
        // FromArgb makes fully opaque.
        if (temp.Count == 4)
        {
          int a = (int)s.TreeDeserialize(temp[0], typeof(int));
          int r = (int)s.TreeDeserialize(temp[1], typeof(int));
          int g = (int)s.TreeDeserialize(temp[2], typeof(int));
          int b = (int)s.TreeDeserialize(temp[3], typeof(int));
          return Color.FromArgb(a, r, g, b);
        }
        if (temp.Count == 3)
        {
          int r = (int)s.TreeDeserialize(temp[0], typeof(int));
          int g = (int)s.TreeDeserialize(temp[1], typeof(int));
          int b = (int)s.TreeDeserialize(temp[2], typeof(int));
          return Color.FromArgb(r, g, b);
        }
        throw new DeserializeException("Unable to read color from node at path \"" + node.FullPath + "\".");
      }
      if (node is Group)
      {
        Group group = node as Group;
        int a;
        // Group entries go by key; A is optional and defaults to 255, but R, G and B must be
        // present.
        if (group.Contains("A"))
          a = (int)s.TreeDeserialize(group["A"], typeof(int));
        else
          a = 255;
        int r = (int)s.TreeDeserialize(group["R"], typeof(int));
        int g = (int)s.TreeDeserialize(group["G"], typeof(int));
        int b = (int)s.TreeDeserialize(group["B"], typeof(int));
        return Color.FromArgb(a, r, g, b);
      }
      throw new DeserializeException("Unable to read color from node at path \"" + node.FullPath + "\".");
    }
  }
}
