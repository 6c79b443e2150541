/*
 * Converts arrays of any rank to and from three forms: a binary stream, an XML element tree and a
 * Halfling INode tree. Every form walks the array recursively, one rank per level. Each level
 * appends one index to a list, and once the list holds one index per rank, that single element
 * goes to the Serializer for the element type. The binary form writes each rank's length first.
 * The XML and tree forms carry lengths only as child counts, which getArrayRankSizes measures and
 * checks for a consistent shape before the array is created and filled. A ProgressTracker, when
 * given, gets one PushRatio/PopRatio pair per level and one Increment per child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Halfling.TreeData;

namespace Halfling.Serialization.Custom
{
  /// <summary>
  /// Holds no state of its own; the private constructor leaves Instance as the only object callers
  /// can use.
  /// </summary>
  public class CSD_Array : ISerializer, IDeserializer
  {
    public static readonly CSD_Array Instance = new CSD_Array();

    private CSD_Array() { }

    public bool CanSerialize(Serializer s, Type type)
    {
      // True for every concrete array type such as int[] or string[,], but false for System.Array
      // itself.
      return type.IsSubclassOf(typeof(Array));
    }

    public void Serialize(Serializer s, BinaryWriter stream, object obj, Type type, ProgressTracker progressTracker)
    {
      if (!type.IsSubclassOf(typeof(Array)))
        throw new ArgumentException("Object must derive from System.Array.");

      Array array = (Array)obj;
      // Shape header: one Int32 per rank in rank order. For example, a 2x3 array writes 2 then 3
      // before its six elements, and the BinaryReader Deserialize reads them back in the same
      // order.
      for (int i = 0; i < array.Rank; i++)
        stream.Write(array.GetLength(i));
      // Elements follow in row-major order, with the last index changing fastest:
      // (0,0),(0,1),(0,2),(1,0),(1,1),(1,2) for a 2x3 array.
      dumpArray(stream, array, type.GetElementType(), s, new List<int>(), array.Rank, progressTracker);
    }

    public void Serialize(Serializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
      if (!type.IsSubclassOf(typeof(Array)))
        throw new ArgumentException("Object must derive from System.Array.");

      Array array = (Array)obj;
      // No header here: the nested List nodes built by dumpArray carry each rank's length.
      dumpArray(node, array, type.GetElementType(), s, new List<int>(), array.Rank, progressTracker);
    }

    public void Serialize(Serializer s, XmlNode node, object obj, Type type, ProgressTracker progressTracker)
    {
      if (!type.IsSubclassOf(typeof(Array)))
        throw new ArgumentException("Object must derive from System.Array.");

      Array array = (Array)obj;
      dumpArray(node, array, type.GetElementType(), s, new List<int>(), array.Rank, progressTracker);
    }

    public bool CanDeserialize(Serializer s, Type type)
    {
      return type.IsSubclassOf(typeof(Array));
    }

    public object Deserialize(Serializer s, BinaryReader stream, Type type, ProgressTracker progressTracker)
    {
      if (!type.IsSubclassOf(typeof(Array)))
        throw new ArgumentException("Type must derive from System.Array.");

      // The rank comes from the requested type, not the stream, so the data must have been written
      // for an array type of the same rank.
      int rank = type.GetArrayRank();
      int[] rankSizes = new int[rank];
      for (int i = 0; i < rank; i++)
      {
        rankSizes[i] = stream.ReadInt32();
      }

      int[] rankBuffer = new int[rank];
      for (int i = 0; i < rank; i++) { rankBuffer[i] = 0; }

      // The lengths read from the header size the array, and every rank starts at index zero.
      Array result = Array.CreateInstance(type.GetElementType(), rankSizes, rankBuffer);
      fillArrayRanks(result, type.GetElementType(), s, stream, new List<int>(), rankSizes, progressTracker);

      return result;
    }

    public object Deserialize(Serializer s, XmlNode node, Type type, ProgressTracker progressTracker)
    {
      if (!type.IsSubclassOf(typeof(Array)))
        throw new ArgumentException("Type must derive from System.Array.");

      int rank = type.GetArrayRank();
      int[] rankSizes = new int[rank];
      // -1 marks a rank that has not been measured yet, so getArrayRankSizes takes the first child
      // count it sees for each rank and checks every later one against it.
      for (int i = 0; i < rank; i++) { rankSizes[i] = -1; }

      getArrayRankSizes(node, 0, rank, rankSizes);
      // Ranks never reached, because an outer level had no children, get length 0. For example, a
      // 2-rank array whose root node is empty becomes a 0x0 array.
      for (int i = 0; i < rank; i++) { if (rankSizes[i] == -1) rankSizes[i] = 0; }
      int[] rankBuffer = new int[rank];
      for (int i = 0; i < rank; i++) { rankBuffer[i] = 0; }

      Array result = Array.CreateInstance(type.GetElementType(), rankSizes, rankBuffer);
      // Only the rank count is passed because the XML walk sizes each level by child count, which
      // getArrayRankSizes has already checked against rankSizes.
      fillArrayRanks(result, type.GetElementType(), s, node, new List<int>(), rank, progressTracker);

      return result;
    }

    public object Deserialize(Serializer s, INode node, Type type, ProgressTracker progressTracker)
    {
      if (!type.IsSubclassOf(typeof(Array)))
        throw new ArgumentException("Type must derive from System.Array.");

      // The root of a tree-form array must be a List, even for a single rank.
      List list = node as List;
      if (list == null)
        throw new DeserializeException("Cannot read array from non-List node at path \"" + node.FullPath + "\".");

      int rank = type.GetArrayRank();
      int[] rankSizes = new int[rank];
      for (int i = 0; i < rank; i++) { rankSizes[i] = -1; }

      getArrayRankSizes(list, 0, rank, rankSizes);
      for (int i = 0; i < rank; i++) { if (rankSizes[i] == -1) rankSizes[i] = 0; }
      int[] rankBuffer = new int[rank];
      for (int i = 0; i < rank; i++) { rankBuffer[i] = 0; }

      Array result = Array.CreateInstance(type.GetElementType(), rankSizes, rankBuffer);
      fillArrayRanks(result, type.GetElementType(), s, (INode)list, new List<int>(), rank, progressTracker);

      return result;
    }

    /// <summary>
    /// Gives each index at this level its own child element named "i0", "i1" and so on, and writes
    /// an element's value into the innermost element. Reading goes by child position, not by these
    /// names.
    /// </summary>
    private static void dumpArray(XmlNode curNode, Array a, Type elementType, Serializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
      if (curIndices.Count == numRanks)
      {
        int[] intIndices = new int[curIndices.Count];
        for (int i = 0; i < curIndices.Count; i++) { intIndices[i] = curIndices[i]; }
        serializer.XmlSerialize(curNode, a.GetValue(intIndices), elementType, false, false, pt);
        return;
      }

      // Clears old children and attributes first, so serializing into a node that is already used
      // leaves no stale entries.
      curNode.RemoveAll();
      if (pt != null)
        pt.PushRatio(a.GetLength(curIndices.Count));
      for (int i = 0; i < a.GetLength(curIndices.Count); i++)
      {
        XmlNode newNode = curNode.OwnerDocument.CreateElement("i" + i);
        curNode.AppendChild(newNode);

        // Each child gets its own copy of the index path, so sibling branches do not share or
        // change one list.
        List<int> newIndices = new List<int>(curIndices);
        newIndices.Add(i);

        dumpArray(newNode, a, elementType, serializer, newIndices, numRanks, pt);
        if (pt != null)
          pt.Increment();
      }
      if (pt != null)
        pt.PopRatio();
    }

    private static void dumpArray(INode curNode, Array a, Type elementType, Serializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
      if (curIndices.Count == numRanks)
      {
        int[] intIndices = new int[curIndices.Count];
        for (int i = 0; i < curIndices.Count; i++)
          intIndices[i] = curIndices[i];
        serializer.TreeSerialize(curNode, a.GetValue(intIndices), elementType, false, false, pt);
        return;
      }

      // The List returned here has one slot per index at this rank, and each slot then receives
      // either a nested List or an element.
      List list = List.Replace(curNode, a.GetLength(curIndices.Count));
      if (pt != null)
        pt.PushRatio(a.GetLength(curIndices.Count));
      for (int i = 0; i < a.GetLength(curIndices.Count); i++)
      {
        IListedNode field = list[i];
        List<int> newIndices = new List<int>(curIndices);
        newIndices.Add(i);

        dumpArray(field, a, elementType, serializer, newIndices, numRanks, pt);
        if (pt != null)
          pt.Increment();
      }
      if (pt != null)
        pt.PopRatio();
    }

    /// <summary>
    /// No markers between levels: the stream holds only element values in row-major order, and the
    /// shape header written by Serialize is what lets the reader split them.
    /// </summary>
    private static void dumpArray(BinaryWriter stream, Array a, Type elementType, Serializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
      if (curIndices.Count == numRanks)
      {
        int[] intIndices = new int[curIndices.Count];
        for (int i = 0; i < curIndices.Count; i++)
          intIndices[i] = curIndices[i];
        serializer.BinarySerialize(stream, a.GetValue(intIndices), elementType, false, false, pt);
        return;
      }

      if (pt != null)
        pt.PushRatio(a.GetLength(curIndices.Count));
      for (int i = 0; i < a.GetLength(curIndices.Count); i++)
      {
        List<int> newIndices = new List<int>(curIndices);
        newIndices.Add(i);
        dumpArray(stream, a, elementType, serializer, newIndices, numRanks, pt);
        if (pt != null)
          pt.Increment();
      }
      if (pt != null)
        pt.PopRatio();
    }

    /// <summary>
    /// Example for a 2-rank node: 2 children, of which the first has 3 children and the second has
    /// 2. That records sizes {2,3}, then throws at the second child because 2 does not equal the 3
    /// already recorded for rank 1.
    /// </summary>
    private static void getArrayRankSizes(XmlNode curNode, int curRank, int numRanks, int[] curSizes)
    {
      // XmlNode.ChildNodes counts every child node, including text and comment nodes, so these
      // count toward a rank's length too.
      if (curSizes[curRank] != -1 && curNode.ChildNodes.Count != curSizes[curRank])
        throw new DeserializeException("Array size mismatch at node \"" + curNode.Name + "\" for rank " + curRank + ".");
      
      curSizes[curRank] = curNode.ChildNodes.Count;
      // Descends only while inner ranks remain; children at the last rank are elements and are not
      // measured.
      if (curRank < numRanks - 1)
      {
        foreach (XmlNode child in curNode.ChildNodes)
        {
          getArrayRankSizes(child, curRank + 1, numRanks, curSizes);
        }
      }
    }

    private static void getArrayRankSizes(List curNode, int curRank, int numRanks, int[] curSizes)
    {
      if (curSizes[curRank] != -1 && curNode.Count != curSizes[curRank])
        throw new DeserializeException("Array size mismatch at node at path \"" + curNode.FullPath + "\" for rank " + curRank + ".");

      curSizes[curRank] = curNode.Count;
      if (curRank < numRanks - 1)
      {
        foreach (IListedNode child in curNode)
        {
          // Every entry above the last rank must itself be a List to carry the next rank.
          List listChild = child as List;
          if (listChild == null)
            throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode.FullPath + "\".");

          getArrayRankSizes(listChild, curRank + 1, numRanks, curSizes);
        }
      }
    }

    /// <summary>
    /// Fills by child position, curNode.ChildNodes[i]; the lengths already match the created array
    /// because getArrayRankSizes checked them.
    /// </summary>
    private static void fillArrayRanks(Array a, Type elementType, Serializer serializer, XmlNode curNode, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
      if (curIndices.Count == numRanks)
      {
        int[] indices = curIndices.ToArray();
        a.SetValue(serializer.XmlDeserialize(curNode, elementType, false, false, false, pt), indices);
        return;
      }

      if (pt != null)
        pt.PushRatio(curNode.ChildNodes.Count);
      for (int i = 0; i < curNode.ChildNodes.Count; i++)
      {
        List<int> newIndices = new List<int>(curIndices);
        newIndices.Add(i);

        fillArrayRanks(a, elementType, serializer, curNode.ChildNodes[i], newIndices, numRanks, pt);
        if (pt != null)
          pt.Increment();
      }
      if (pt != null)
        pt.PopRatio();
    }

    private static void fillArrayRanks(Array a, Type elementType, Serializer serializer, INode curNode, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
      if (curIndices.Count == numRanks)
      {
        int[] indices = curIndices.ToArray();
        a.SetValue(serializer.TreeDeserialize(curNode, elementType, false, false, false, pt), indices);
        return;
      }
      // Above the last rank, each node must be a List; the element nodes at the last rank can be
      // any node kind.
      List list = curNode as List;
      if (list == null)
        throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode.FullPath + "\".");

      if (pt != null)
        pt.PushRatio(list.Count);
      for (int i = 0; i < list.Count; i++)
      {
        List<int> newIndices = new List<int>(curIndices);
        newIndices.Add(i);

        fillArrayRanks(a, elementType, serializer, list[i], newIndices, numRanks, pt);
        if (pt != null)
          pt.Increment();
      }
      if (pt != null)
        pt.PopRatio();
    }

    /// <summary>
    /// The stream has no structure, so the dimensions from the header drive the loops. The reads
    /// must come in the same row-major order that dumpArray wrote.
    /// </summary>
    private static void fillArrayRanks(Array a, Type elementType, Serializer serializer, BinaryReader stream, List<int> curIndices, int[] dimensions, ProgressTracker pt)
    {
      if (curIndices.Count == dimensions.Length)
      {
        int[] indices = curIndices.ToArray();
        a.SetValue(serializer.BinaryDeserialize(stream, elementType, false, false, pt), indices);
        return;
      }
      if (pt != null)
        pt.PushRatio(dimensions[curIndices.Count]);
      for (int i = 0; i < dimensions[curIndices.Count]; i++)
      {
        List<int> newIndices = new List<int>(curIndices);
        newIndices.Add(i);

        fillArrayRanks(a, elementType, serializer, stream, newIndices, dimensions, pt);
        if (pt != null)
          pt.Increment();
      }
      if (pt != null)
        pt.PopRatio();
    }
    
  }
}
