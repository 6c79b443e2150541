/*
 * Generic counterpart of CompleteGridPath: it walks a fixed node list from index 0 and adds up the
 * step lengths it walks. Step lengths come from the supplied INodeProvider rather than a fixed
 * formula, so they match whatever edge costs the provider reports. TotalLength is stored as given
 * and not checked against that sum.
 */
using System;
using System.Collections.ObjectModel;

namespace Halfling.Pathfinding
{
    public class CompletedPath<TNode> : IPath<TNode>
    {
        private readonly INodeProvider<TNode> _nodeProvider;

        public double TotalLength { get; private set; }
        public ReadOnlyCollection<TNode> Path { get; private set; }

        private int _cur;
        private double _curLength;

        TNode IPath<TNode>.CurrentNode
        {
            get { return Path[_cur]; }
        }


        public CompletedPath(INodeProvider<TNode> nodeProvider, double totalLength, ReadOnlyCollection<TNode> path)
        {
            _nodeProvider = nodeProvider;
            TotalLength = totalLength;
            Path = path;
        }

        /// <summary>
        /// Throws InvalidOperationException on the last node; otherwise adds the provider's
        /// distance for the step before moving on.
        /// </summary>
        TNode IPath<TNode>.GetNextNode()
        {
            if (((IPath<TNode>)this).IsFinished)
            {
                throw new InvalidOperationException("The path has been finished; there is no next node to retrieve.");
            }

            _curLength += _nodeProvider.GetDistanceBetween(Path[_cur], Path[_cur + 1]);
            _cur++;
            return Path[_cur];
        }

        double IPath<TNode>.CurrentLength
        {
            get { return _curLength; }
        }


        bool IPath<TNode>.IsFinished
        {
            // Finished once _cur is on the last index, so a one-node path is finished at once.
            get { return _cur == Path.Count - 1; }
        }
    }
}
