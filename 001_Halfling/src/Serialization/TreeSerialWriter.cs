/*
 * Adapts SerialWriter to tree storage: each write or dump resolves the base node from the stored
 * root and path, then forwards to the serializer's tree methods.
 */
using Halfling.TreeData;

using System;

namespace Halfling.Serialization
{
  public class TreeSerialWriter : SerialWriter
  {
    private INode node;
    private string path;

    public TreeSerialWriter(INode node, string path)
    {
      this.node = node;
      this.path = path;
    }

    public override void Write(Serializer s, string path, object obj, System.Type type, bool skipCustomSerializer, bool skipSelfSerializer, ProgressTracker progressTracker)
    {
      // FindAtPath runs on every call rather than once in the constructor, so later changes to the
      // tree under node are seen.
      s.TreeSerialize(node.FindAtPath(this.path), path, obj, skipCustomSerializer, skipSelfSerializer, progressTracker);
    }

    public override void Dump(Serializer s, object obj, string path, ProgressTracker progressTracker)
    {
      s.TreeDump(obj, node.FindAtPath(this.path), path, progressTracker);
    }
  }
}
