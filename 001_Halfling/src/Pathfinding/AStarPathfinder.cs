/*
 * Finds shortest paths with A* over nodes supplied by an INodeProvider, and keeps the search state
 * between calls that share a start node. FindShortestPath takes the cheapest open entry from a
 * min-queue and closes it. It then relaxes that node's neighbours and, once the end is expanded,
 * rebuilds the route through the predecessor map. FindAllShortestPaths runs the same expansion
 * ordered by distance alone and yields a path for each node as it closes. Both methods share the
 * closed set, open set, queue, distances and predecessors, so a later call from the same start
 * resumes earlier work until ClearCache resets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pathfinding
{

    public class AStarPathfinder<TNode> : IPathfinder<TNode>
    {
        /// <summary>
        /// Supplies neighbours, edge lengths and the heuristic estimate for every search.
        /// </summary>
        protected readonly INodeProvider<TNode> _nodeProvider;

        /// <summary>
        /// Nodes already expanded; they are skipped as neighbours, and a cached search answers a
        /// closed end without searching again.
        /// </summary>
        private readonly HashSet<TNode> _closed = new HashSet<TNode>();

        /// <summary>
        /// Ordered by TotalEstimatedCost; _comparer is static, so it is set before this instance
        /// initializer runs.
        /// </summary>
        private readonly MinQueue<OpenNode> _openQueue
            = new MinQueue<OpenNode>(_comparer);
        /// <summary>
        /// Mirrors the nodes held in _openQueue so membership can be tested without scanning the
        /// queue.
        /// </summary>
        private readonly HashSet<TNode> _open = new HashSet<TNode>();
        /// <summary>
        /// Best known distance from the start to each node reached so far.
        /// </summary>
        private readonly Dictionary<TNode, double> _distancesFromStart
            = new Dictionary<TNode, double>();

        /// <summary>
        /// Predecessor on the best known route; the start has no entry, which is what ends the walk
        /// in ReconstructPath.
        /// </summary>
        private readonly Dictionary<TNode, TNode> _cameFrom =
            new Dictionary<TNode, TNode>();

        /// <summary>
        /// The start the cached state belongs to, and the end its queue priorities were computed
        /// for; _hasPrevEnd false means priorities are plain distances.
        /// </summary>
        private TNode _prevStart;
        private TNode _prevEnd;
        private bool _hasPrevEnd;

        public double HeuristicFactor { get; set; }

        public bool EnableCaching { get; set; }

        public bool DidReachMaxIterations { get; private set; }

        public AStarPathfinder(INodeProvider<TNode> nodeProvider)
        {
            if (nodeProvider == null)
            {
                throw new ArgumentNullException("nodeProvider");
            }
            // Scales each estimate slightly, so of two entries with equal distance plus estimate,
            // the one with the smaller estimate gets the lower priority and is dequeued first.
            HeuristicFactor = 1.00001;
            EnableCaching = true;

            _nodeProvider = nodeProvider;
        }

        IPath<TNode> IPathfinder<TNode>.FindShortestPath(TNode start, TNode end, int maxIterations)
        {
            return FindShortestPath(start, end, maxIterations);
        }

        /// <summary>
        /// Returns null when the queue empties or maxIterations is used up; DidReachMaxIterations
        /// tells the two apart.
        /// </summary>
        public virtual CompletedPath<TNode> FindShortestPath(TNode start, TNode end, int maxIterations = int.MaxValue)
        {
            DidReachMaxIterations = false;

            // Reuse needs caching on, the same start, and state that still holds that start, which
            // fails after ClearCache or on a first call.
            if (!EnableCaching || !start.Equals(_prevStart) || !_distancesFromStart.ContainsKey(start))
            {
                _closed.Clear();
                _openQueue.Clear();
                _open.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _prevEnd = end;
                _hasPrevEnd = true;

                _openQueue.Enqueue(new OpenNode(start, EstimateDistanceBetween(start, end)));
                _open.Add(start);
                _distancesFromStart[start] = 0;
            }
            else
            {
                // A closed end already has its final recorded distance and predecessors, so the
                // path is rebuilt with no further search.
                if (_closed.Contains(end))
                {
                    return ReconstructPath(_cameFrom, end, _distancesFromStart[end], _nodeProvider);
                }

                // Queued priorities include estimates toward the old end, or none after
                // FindAllShortestPaths, so every open node is requeued with estimates toward the
                // new end.
                if (!_hasPrevEnd || !_prevEnd.Equals(end))
                {
                    _openQueue.Clear();
                    foreach (var node in _open)
                    {
                        var totalCost = EstimateDistanceBetween(node, end) + _distancesFromStart[node];
                        var item = new OpenNode(node, totalCost);
                        _openQueue.Enqueue(item);
                    }
                    _prevEnd = end;
                    _hasPrevEnd = true;
                }
            }

            // Each iteration expands one node, so maxIterations bounds expansions, not neighbour
            // visits.
            for (int i = 0; i < maxIterations && _openQueue.Count > 0; i++)
            {
                OpenNode ocurrent = _openQueue.Dequeue();
                TNode current = ocurrent.Node;

                _open.Remove(current);
                _closed.Add(current);

                foreach (var neighbor in _nodeProvider.GetAdjacentNodes(current))
                {
                    if (!_closed.Contains(neighbor))
                    {
                        // Distance via current; e.g. current at 3 with an edge of 2 gives 5 for
                        // the neighbour.
                        var tentativeG = _distancesFromStart[current] + _nodeProvider.GetDistanceBetween(current, neighbor);

                        if (!_open.Contains(neighbor))
                        {
                            var nTotalCost = EstimateDistanceBetween(neighbor, end) + tentativeG;
                            var nItem = new OpenNode(neighbor, nTotalCost);
                            _openQueue.Enqueue(nItem);
                            _open.Add(neighbor);

                            _distancesFromStart[neighbor] = tentativeG;
                            _cameFrom[neighbor] = current;
                        }
                        else if (tentativeG < _distancesFromStart[neighbor])
                        {
                            var nTotalCost = EstimateDistanceBetween(neighbor, end) + tentativeG;

                            var match = neighbor;
                            // The queue's priority is fixed per entry, so the stale entry is
                            // removed before the cheaper one is added, keeping one entry per node.
                            _openQueue.RemoveWhere(onode => onode.Node.Equals(match));

                            var nItem = new OpenNode(neighbor, nTotalCost);
                            _openQueue.Enqueue(nItem);

                            _distancesFromStart[neighbor] = tentativeG;
                            _cameFrom[neighbor] = current;
                        }
                    }
                }

                // The end is tested after its neighbours are queued, so a later cached call can
                // continue from them; the returned length is the end's distance plus its scaled
                // estimate to itself.
                if (current.Equals(end))
                {
                    return ReconstructPath(_cameFrom, end, ocurrent.TotalEstimatedCost, _nodeProvider);
                }
            }

            // True only when the limit stopped the loop with nodes still open; an empty queue
            // means the end was not reached.
            DidReachMaxIterations = _openQueue.Count > 0;
            return null;
        }

        private double EstimateDistanceBetween(TNode n1, TNode n2)
        {
            return _nodeProvider.EstimateDistanceBetween(n1, n2) * HeuristicFactor;
        }

        /// <summary>
        /// An iterator, so no state changes until it is enumerated; priorities are plain distances,
        /// so nodes close in order of nondecreasing distance.
        /// </summary>
        public virtual IEnumerable<CompletedPath<TNode>> FindAllShortestPaths(TNode start, Predicate<TNode> returnOnly = null, int maxIterations = int.MaxValue)
        {
            DidReachMaxIterations = false;

            if (!EnableCaching || !start.Equals(_prevStart) || !_distancesFromStart.ContainsKey(start))
            {
                _closed.Clear();
                _openQueue.Clear();
                _open.Clear();
                _distancesFromStart.Clear();
                _cameFrom.Clear();

                _prevStart = start;
                _hasPrevEnd = false;

                _openQueue.Enqueue(new OpenNode(start, 0));
                _open.Add(start);
                _distancesFromStart[start] = 0;
            }
            else
            {
                // Nodes closed by earlier calls are yielded first from the cached distances and
                // predecessors.
                foreach (var node in _closed)
                {
                    if (returnOnly != null && !returnOnly(node))
                    {
                        continue;
                    }
                    yield return ReconstructPath(_cameFrom, node, _distancesFromStart[node], _nodeProvider);
                }

                // A queue ordered for some end still holds heuristic priorities, so it is rebuilt
                // from plain distances.
                if (_hasPrevEnd)
                {
                    _openQueue.Clear();
                    foreach (var item in _open)
                    {
                        var ocItem = new OpenNode(item, _distancesFromStart[item]);
                        _openQueue.Enqueue(ocItem);
                    }
                    _hasPrevEnd = false;
                }
            }

            for (int i = 0; i < maxIterations && _openQueue.Count > 0; i++)
            {
                OpenNode ocurrent = _openQueue.Dequeue();
                TNode current = ocurrent.Node;

                _open.Remove(current);
                _closed.Add(current);

                foreach (var neighbor in _nodeProvider.GetAdjacentNodes(current))
                {
                    if (_closed.Contains(neighbor))
                    {
                        continue;
                    }

                    var tentativeG = _distancesFromStart[current] + _nodeProvider.GetDistanceBetween(current, neighbor);

                    if (!_open.Contains(neighbor))
                    {
                        var item = new OpenNode(neighbor, tentativeG);
                        _openQueue.Enqueue(item);

                        _open.Add(neighbor);
                        _distancesFromStart[neighbor] = tentativeG;
                        _cameFrom[neighbor] = current;
                    }
                    else if (tentativeG < _distancesFromStart[neighbor])
                    {
                        var match = neighbor;
                        _openQueue.RemoveWhere(onode => onode.Node.Equals(match));
                        var item = new OpenNode(neighbor, tentativeG);
                        _openQueue.Enqueue(item);

                        _distancesFromStart[neighbor] = tentativeG;
                        _cameFrom[neighbor] = current;
                    }
                }

                // The filter only limits what is yielded; filtered nodes are still expanded.
                if (returnOnly != null && !returnOnly(current))
                {
                    continue;
                }
                yield return ReconstructPath(_cameFrom, current, ocurrent.TotalEstimatedCost, _nodeProvider);
            }

            DidReachMaxIterations = _openQueue.Count > 0;
        }

        /// <summary>
        /// Drops all cached search state, so the next call starts a fresh search.
        /// </summary>
        public void ClearCache()
        {
            _closed.Clear();
            _openQueue.Clear();
            _open.Clear();
            _distancesFromStart.Clear();
            _cameFrom.Clear();

            _prevStart = default(TNode);
            _prevEnd = default(TNode);
            _hasPrevEnd = false;
        }

        private static readonly OpenNodeComparer _comparer = new OpenNodeComparer();

        /// <summary>
        /// Queue entry pairing a node with the priority it had when enqueued.
        /// </summary>
        private struct OpenNode
        {
            public readonly TNode Node;
            public readonly double TotalEstimatedCost;

            public OpenNode(TNode node, double totalEstimatedCost)
            {
                Node = node;
                TotalEstimatedCost = totalEstimatedCost;
            }
        }

        private class OpenNodeComparer : IComparer<OpenNode>
        {
            public int Compare(OpenNode node1, OpenNode node2)
            {
                // Only the sign of the cost difference is used, giving -1, 0 or 1.
                return Math.Sign(node1.TotalEstimatedCost - node2.TotalEstimatedCost);
            }
        }

        /// <summary>
        /// Walks predecessors back from end, prepending each; with C from B and B from A the result
        /// is A, B, C.
        /// </summary>
        private static CompletedPath<TNode> ReconstructPath(IDictionary<TNode, TNode> cameFrom,
            TNode end, double totalLength, INodeProvider<TNode> nodeProvider)
        {
            LinkedList<TNode> path = new LinkedList<TNode>();
            path.AddFirst(end);
            while (cameFrom.ContainsKey(end))
            {
                end = cameFrom[end];
                path.AddFirst(end);
            }

            var ret = new List<TNode>(path.Count);
            ret.AddRange(path);
            return new CompletedPath<TNode>(nodeProvider, totalLength, ret.AsReadOnly());
        }
    }
}
