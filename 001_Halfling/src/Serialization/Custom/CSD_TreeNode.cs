/*
 * Stores INode values, or values of any type assignable to INode, in a tree by splicing them in,
 * and reads them back by returning the tree node itself.
 */
using Halfling.TreeData;

using System;

namespace Halfling.Serialization.Custom
{
  public class CSD_TreeNode : ITreeSerializer, ITreeDeserializer
  {
    public static readonly CSD_TreeNode Instance = new CSD_TreeNode();

    private CSD_TreeNode()
    {
    }

    public bool CanSerialize(Serializer s, Type type)
    {
      return typeof(INode).IsAssignableFrom(type);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      // This needs node.Parent: the target node is swapped in its parent's child list for the text
      // from GetDefiningText.
      node.Parent.LocalChildren.Replace(node, ((INode)obj).GetDefiningText());
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return typeof(INode).IsAssignableFrom(type);
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      return node;
    }
  }
}
