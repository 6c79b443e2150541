/*
 * Adapts SerialReader to XML by forwarding reads and fills to the serializer's XML methods, always
 * against the node supplied at construction.
 */
using System;
using System.Xml;
namespace Halfling.Serialization
{
  public class XmlSerialReader : SerialReader
  {
    private XmlNode node;

    public XmlSerialReader(XmlNode node)
    {
      this.node = node;
    }

    public override object Read(Serializer s, string id, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
    {
      return s.XmlDeserialize(node, id, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
    }

    public override T Fill<T>(Serializer s, T target, string id, bool forceNoOption, ProgressTracker progressTracker)
    {
      // Unlike in Read, the target object comes before the node here, matching XmlFill's parameter
      // order.
      return s.XmlFill<T>(target, node, id, forceNoOption, progressTracker);
    }
  }
}
