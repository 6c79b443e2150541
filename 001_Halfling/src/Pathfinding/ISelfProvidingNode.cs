using System.Collections.Generic;

namespace Halfling.Pathfinding
{
    /// <summary>
    /// A node that knows its own neighbours and distances (see SelfProvidingNodeProvider).
    /// </summary>
    public interface ISelfProvidingNode<TNode>
    {
        IEnumerable<TNode> GetAdjacentNodes();

        double GetDistanceTo(TNode node);

        double EstimateDistanceTo(TNode node);
    }
}
