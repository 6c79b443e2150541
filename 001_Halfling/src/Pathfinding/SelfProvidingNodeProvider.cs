/*
 * Adapts node types that know their own neighbours and distances to the INodeProvider interface by
 * forwarding every call to the first node argument. A single shared Instance exists per node type,
 * since the constructor is private and the class keeps no state.
 */
using System.Collections.Generic;

namespace Halfling.Pathfinding
{
    public class SelfProvidingNodeProvider<TNode>: INodeProvider<TNode> where TNode : ISelfProvidingNode<TNode>
    {
        public static readonly SelfProvidingNodeProvider<TNode> Instance = new SelfProvidingNodeProvider<TNode>();

        private SelfProvidingNodeProvider()
        {
            
        }

        public IEnumerable<TNode> GetAdjacentNodes(TNode node)
        {
            return node.GetAdjacentNodes();
        }

        public double GetDistanceBetween(TNode node1, TNode node2)
        {
            return node1.GetDistanceTo(node2);
        }

        public double EstimateDistanceBetween(TNode node1, TNode node2)
        {
            return node1.EstimateDistanceTo(node2);
        }
    }
}
