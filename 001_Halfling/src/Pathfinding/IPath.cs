namespace Halfling.Pathfinding
{
    /// <summary>
    /// A found path, walked one node at a time from its start.
    /// </summary>
    public interface IPath<TNode>
    {
        /// <summary>
        /// The node reached so far; the start before any step.
        /// </summary>
        TNode CurrentNode { get; }

        /// <summary>
        /// Steps to the next node and returns it.
        /// </summary>
        TNode GetNextNode();

        /// <summary>
        /// The length walked so far.
        /// </summary>
        double CurrentLength { get; }

        /// <summary>
        /// True once the current node is the end.
        /// </summary>
        bool IsFinished { get; }
    }
}
