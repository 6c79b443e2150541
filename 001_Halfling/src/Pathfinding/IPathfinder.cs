namespace Halfling.Pathfinding
{
    /// <summary>
    /// Finds shortest paths between nodes.
    /// </summary>
    public interface IPathfinder<TNode>
    {
        /// <summary>
        /// Returns the shortest path, or null if the end cannot be reached or the search ran out
        /// of iterations.
        /// </summary>
        IPath<TNode> FindShortestPath(TNode start, TNode end, int maxIterations = int.MaxValue);

        /// <summary>
        /// True if the last search stopped at its iteration limit with nodes still to search.
        /// </summary>
        bool DidReachMaxIterations { get; }
    }
}
