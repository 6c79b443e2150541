/*
 * Stores XmlNode values by putting the given node in place of the target node, and reads them back
 * by returning the target node itself.
 */
using System;
using System.Xml;
namespace Halfling.Serialization.Custom
{
  public class CSD_XmlNode : IXmlSerializer, IXmlDeserializer
  {
    public static readonly CSD_XmlNode Instance = new CSD_XmlNode();

    private CSD_XmlNode()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      // Only the exact declared type XmlNode matches; a type such as XmlElement does not.
      return type == typeof(XmlNode);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      node.ParentNode.ReplaceChild(obj as XmlNode, node);
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type == typeof(XmlNode);
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      return node;
    }
  }
}
