/*
 * Adapts SerialReader to tree storage by forwarding every read and fill to the serializer's tree
 * methods, always starting from the node given at construction.
 */
using Halfling.TreeData;

using System;

namespace Halfling.Serialization
{
  public class TreeSerialReader : SerialReader
  {
    private INode node;

    public TreeSerialReader(INode node)
    {
      this.node = node;
    }

    public override object Read(Serializer s, string id, Type type, bool skipCustomDeserializer, bool skipSelfDeserializer, bool forceNoOption, ProgressTracker progressTracker)
    {
      // The id is passed on unchanged; the base class overloads supply an empty one.
      return s.TreeDeserialize(node, id, type, skipCustomDeserializer, skipSelfDeserializer, forceNoOption, progressTracker);
    }

    public override T Fill<T>(Serializer s, T target, string id, bool forceNoOption, ProgressTracker progressTracker)
    {
      return s.TreeFill<T>(target, node, id, forceNoOption, progressTracker);
    }
  }
}
