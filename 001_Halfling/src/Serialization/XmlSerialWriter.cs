/*
 * Adapts SerialWriter to XML by forwarding writes and dumps, with their path, to the serializer's
 * XML methods against the node given at construction.
 */
using System;
using System.Xml;
namespace Halfling.Serialization
{
  public class XmlSerialWriter : SerialWriter
  {
    private XmlNode node;

    public XmlSerialWriter(XmlNode node)
    {
      this.node = node;
    }

    public override void Write(Serializer s, string path, object obj, System.Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
    {
      // The node is passed as it is held, with no lookup, unlike the FindAtPath step in the tree
      // writer.
      s.XmlSerialize(node, path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
    }

    public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker)
    {
      s.XmlDump(obj, node, path, progressTracker);
    }
  }
}
