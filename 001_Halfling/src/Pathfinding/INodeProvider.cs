using System.Collections.Generic;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// Describes a graph for a pathfinder: the neighbours of a node and the distances between
    /// nodes.
    /// </summary>
    public interface INodeProvider<TNode>
    {
        IEnumerable<TNode> GetAdjacentNodes(TNode node);

        /// <summary>
        /// The cost of the step between two adjacent nodes.
        /// </summary>
        double GetDistanceBetween(TNode node1, TNode node2);

        /// <summary>
        /// An estimate of the cost between any two nodes; for shortest paths it must not be more
        /// than the real cost.
        /// </summary>
        double EstimateDistanceBetween(TNode node1, TNode node2);
    }
}
