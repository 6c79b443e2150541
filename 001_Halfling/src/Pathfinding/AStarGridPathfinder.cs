/*
 * Finds grid paths with A*, where each cell's AdjacencyFlags, indexed [x, y], decide which of up
 * to eight neighbours can be entered, at StraightCost or DiagonalCost. FindShortestPath ranks open
 * nodes by distance so far plus EstimateDistanceBetween. FindAllShortestPaths ranks them by
 * distance alone and yields a path to each cell as it closes. Both share the open queue, the open
 * and closed sets, the distances and the predecessor map kept on the instance. With EnableCaching,
 * a later call with the same start therefore resumes the earlier search and re-scores the open
 * nodes when the scoring changes.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Halfling.Collections;

namespace Halfling.Pathfinding
{
	public class AStarGridPathfinder : IPathfinder<Point>
	{
		protected readonly AdjacencyFlags[,] _adjacency;
		protected readonly bool _diagonalsAllowed;

		/// <summary>
		/// Start and end that the cached search state belongs to; null after ClearCache, and null
		/// never equals a Point, so the next call always resets.
		/// </summary>
		private Point? _prevStart;
		private Point? _prevEnd;

		public double StraightCost { get; set; }
		public double DiagonalCost { get; set; }

		public double HeuristicFactor { get; set; }
		public double CrossFactor { get; set; }

		public bool EnableCaching { get; set; }

		public bool DidReachMaxIterations { get; private set; }

		public AStarGridPathfinder (AdjacencyFlags[,] adjacency, bool diagonalsAllowed)
		{
			if (adjacency == null) throw new ArgumentNullException ("adjacency");

			StraightCost = 1.0;
			// Approximately the square root of two, the Euclidean length of one diagonal step when
			// StraightCost is 1.
			DiagonalCost = 1.41421356;
			HeuristicFactor = 1.00001;			//so that highest score is path over corners
			CrossFactor = 0.00001;				//so that 'cross path' alg selects (0,0) to (2,2) over (0,0) to (0,2)
			EnableCaching = true;

			_diagonalsAllowed = diagonalsAllowed;
			_adjacency = adjacency;
		}

		// because of the special case where the start is the same + the end is changed from earlier call,
		// the closed and not closed lists are in this scope
		// also for the cache, the open list is top priority
		private readonly HashSet<Point> _closed = new HashSet<Point> ();
		/// <summary>
		/// Ordered by _comparer, i.e. by TotalEstimatedCost; a point whose route improves has its
		/// old entry removed and is queued again, so each open point has one entry.
		/// </summary>
		private readonly MinQueue<OpenNode> _openQueue = new MinQueue<OpenNode> (_comparer);
		private readonly HashSet<Point> _open = new HashSet<Point> ();			// O(1) contains
		/// <summary>
		/// Best known cost from start for every open or closed point; the start is 0.
		/// </summary>
		private readonly Dictionary<Point, double> _distancesFromStart = new Dictionary<Point, double> ();
		/// <summary>
		/// Predecessor of each reached point on its best known route; the start never gets an
		/// entry, which is what ends the walk in ReconstructPath.
		/// </summary>
		private readonly Dictionary<Point, Point> _cameFrom = new Dictionary<Point, Point> ();

		IPath<Point> IPathfinder<Point>.FindShortestPath (Point start, Point end, int maxIterations)
		{
			return FindShortestPath (start, end, maxIterations);
		}

		/// <summary>
		/// Returns null when the queue empties without closing end, or when maxIterations nodes
		/// were closed first; DidReachMaxIterations tells the two apart. Each iteration closes
		/// exactly one node.
		/// </summary>
		public virtual CompleteGridPath FindShortestPath (Point start, Point end, int maxIterations = int.MaxValue)
		{
			DidReachMaxIterations = false;

			if (EnableCaching)
			{
				// A different start makes every stored distance meaningless, so the search is
				// reset and seeded with the start alone.
				if (start != _prevStart)
				{
					_closed.Clear ();
					_openQueue.Clear ();
					_open.Clear ();
					_distancesFromStart.Clear ();
					_cameFrom.Clear ();

					_prevStart = start;
					_prevEnd = end;

					_openQueue.Enqueue (new OpenNode (start, EstimateDistanceBetween (start, start, end)));
					_open.Add (start);
					_distancesFromStart [start] = 0;
				}
				else
				{
					// Closed points already have settled distances and predecessors, so a cached
					// end is answered without searching.
					if (_closed.Contains (end))
						return ReconstructPath (_cameFrom, end, _distancesFromStart [end]);

					// Also true after FindAllShortestPaths, which leaves _prevEnd null and the
					// queue ranked by plain distance, so the queue is rebuilt with A* estimates
					// here.
					if (_prevEnd != end)
					{
						//this case calculates the scores of all open nodes given a new end
						//to help find the most optimal (newly created) node

						_openQueue.Clear ();

						foreach (Point point in _open)
						{
							double estimatedCost = EstimateDistanceBetween (start, point, end) + _distancesFromStart [point];

							OpenNode on = new OpenNode (point, estimatedCost);

							_openQueue.Enqueue (on);
						}

						_prevEnd = end;
					}
				}
			}
			else
			{
				_closed.Clear ();
				_openQueue.Clear ();
				_open.Clear ();
				_distancesFromStart.Clear ();
				_cameFrom.Clear ();

				_prevStart = start;
				_prevEnd = end;

				_openQueue.Enqueue (new OpenNode (start, EstimateDistanceBetween (start, start, end)));
				_open.Add (start);
				_distancesFromStart [start] = 0;
			}

			// Continues from whatever the queue holds, so with caching on a search stopped by
			// maxIterations resumes on the next call with the same start.
			for (int index = 0; index < maxIterations && _openQueue.Count > 0; index++)
			{
				OpenNode onode = _openQueue.Dequeue ();
				Point cur = onode.Point;

				_open.Remove (cur);
				_closed.Add (cur);

				// Neighbours are reached only through flags set on the current cell; no bounds
				// check is made here, so the grid's flags decide which moves exist.
				AdjacencyFlags adf = _adjacency [cur.X, cur.Y];

				if ((adf & AdjacencyFlags.Top) != 0) HandleAdjacentNode (start, cur,  0, -1, end, StraightCost);
				if ((adf & AdjacencyFlags.Left) != 0) HandleAdjacentNode (start, cur, -1,  0, end, StraightCost);
				if ((adf & AdjacencyFlags.Right) != 0) HandleAdjacentNode (start, cur,  1,  0, end, StraightCost);
				if ((adf & AdjacencyFlags.Bottom) != 0) HandleAdjacentNode (start, cur,  0,  1, end, StraightCost);

				if (_diagonalsAllowed)
				{
					if ((adf & AdjacencyFlags.TopLeft) != 0)	HandleAdjacentNode (start, cur, -1, -1, end, DiagonalCost);
					if ((adf & AdjacencyFlags.TopRight) != 0) HandleAdjacentNode (start, cur,  1, -1, end, DiagonalCost);

					if ((adf & AdjacencyFlags.BottomLeft) != 0) HandleAdjacentNode (start, cur, -1,  1, end, DiagonalCost);
					if ((adf & AdjacencyFlags.BottomRight) != 0) HandleAdjacentNode (start, cur,  1,  1, end, DiagonalCost);
				}

				// end is tested after its neighbours are expanded, so it is closed like any other
				// point and the cached state stays usable for a later call.
				if (cur == end)
					return ReconstructPath (_cameFrom, end, onode.TotalEstimatedCost);
			}

			// True only when the limit, not an empty queue, ended the search.
			DidReachMaxIterations = (_openQueue.Count > 0);
			return null;
		}

		/// <summary>
		/// Forgets the cached search; the next call starts fresh whatever its start.
		/// </summary>
		public void ClearCache ()
		{
			_closed.Clear ();
			_openQueue.Clear ();
			_open.Clear ();
			_distancesFromStart.Clear ();
			_cameFrom.Clear ();

			_prevStart = null;
			_prevEnd = null;
		}

		/// <summary>
		/// Relaxes one neighbour for FindShortestPath: a new point is queued with distance plus
		/// heuristic and recorded as reached from cur; an open point is updated only if this route
		/// is strictly shorter, so ties keep the first predecessor.
		/// </summary>
		private void HandleAdjacentNode (
			Point start,
			Point cur,
			int xChange,
			int yChange,
			Point end,
			double dist)
		{
			Point pcur = new Point (cur.X + xChange, cur.Y + yChange);

			if (_closed.Contains (pcur))
				return; /* already searched this node */

			// cur was dequeued and closed, so it always has a stored distance.
			double distanceFromStart = _distancesFromStart [cur] + dist;

			if (!_open.Contains (pcur))
			{
				//new node
				double estimatedCost = EstimateDistanceBetween (start, pcur, end) + distanceFromStart;

				OpenNode onode = new OpenNode (pcur, estimatedCost);

				_openQueue.Enqueue (onode);
				_open.Add (pcur);

				_distancesFromStart [pcur] = distanceFromStart;
				_cameFrom [pcur] = cur;
			}
			else if (distanceFromStart < _distancesFromStart [pcur])
			{
				/* this path is better, so update the node */
				double estimatedCost = EstimateDistanceBetween (start, pcur, end) + distanceFromStart;

				Point match = pcur;

				// Drops the old entry before re-queueing; _open already holds the point and is
				// left as is.
				_openQueue.RemoveWhere (node => node.Point == match);		// this is slow

				OpenNode onode = new OpenNode (pcur, estimatedCost);

				_openQueue.Enqueue (onode);

				_distancesFromStart [pcur] = distanceFromStart;
				_cameFrom [pcur] = cur;
			}
		}

		/// <summary>
		/// Same relaxation for FindAllShortestPaths, but the priority is the distance from start
		/// alone, giving a uniform-cost search with no target.
		/// </summary>
		private void HandleAdjacentNode (Point cur, int xChange, int yChange, double dist)
		{
			var pcur = new Point (cur.X + xChange, cur.Y + yChange);

			if (_closed.Contains (pcur))
				return; /* already searched this node */

			double distanceFromStart = _distancesFromStart [cur] + dist;

			if (!_open.Contains (pcur))
			{
				//new node
				var onode = new OpenNode (pcur, distanceFromStart);

				_openQueue.Enqueue (onode);
				_open.Add (pcur);

				_distancesFromStart [pcur] = distanceFromStart;
				_cameFrom [pcur] = cur;
			}
			else if (distanceFromStart < _distancesFromStart [pcur])
			{
				/* this path is better, so update the node */
				Point match = pcur;

				_openQueue.RemoveWhere (node => node.Point == match);		// this is slow

				var onode = new OpenNode (pcur, distanceFromStart);

				_openQueue.Enqueue (onode);

				_distancesFromStart [pcur] = distanceFromStart;
				_cameFrom [pcur] = cur;
			}
		}

		/// <summary>
		/// Adds a small penalty to the weighted grid distance toward end, growing with how far cur
		/// lies off the straight start-end line. For start (0,0), end (2,2): cur (1,1) gives cross
		/// |(-1)(-2) - (-2)(-1)| = 0, while cur (0,1) gives |(-2)(-2) - (-2)(-1)| = 2, adding
		/// 0.00002 with the default CrossFactor.
		/// </summary>
		private double EstimateDistanceBetween (Point start, Point cur, Point end)
		{
			double forwardCost = GridTools.CalcGridDistanceBetween (
				cur, end, _diagonalsAllowed, StraightCost, DiagonalCost);

			//cross product calculation to find angle between start and current/end
			int dx1 = cur.X - end.X;
			int dy1 = cur.Y - end.Y;

			int dx2 = start.X - end.X;
			int dy2 = start.Y - end.Y;

			int cross = Math.Abs (dx1*dy2 - dx2*dy1);

			return forwardCost * HeuristicFactor + (cross * CrossFactor);
		}

		private struct OpenNode
		{
			public readonly Point Point;
			public readonly double TotalEstimatedCost;

			public OpenNode (Point point, double totalEstimatedCost)
			{
				Point = point;
				TotalEstimatedCost = totalEstimatedCost;
			}
		}

		private class OpenNodeComparer : IComparer<OpenNode>
		{
			public int Compare (OpenNode node1, OpenNode node2)
			{
				// Equal costs give 0, leaving their order to MinQueue.
				return Math.Sign (node1.TotalEstimatedCost - node2.TotalEstimatedCost);
			}
		}

		/// <summary>
		/// Static, so it exists before the instance field initializer of _openQueue reads it.
		/// </summary>
		private static readonly OpenNodeComparer _comparer = new OpenNodeComparer ();

		/// <summary>
		/// An iterator: nothing runs, not even the reset of DidReachMaxIterations, until
		/// enumeration starts. First it yields the points closed by earlier calls with the same
		/// start. It then keeps searching and yields each newly closed point that passes
		/// returnOnly, in dequeue order.
		/// </summary>
		public virtual IEnumerable<CompleteGridPath> FindAllShortestPaths (Point start, Predicate<Point> returnOnly = null, int maxIterations = int.MaxValue)
		{
			DidReachMaxIterations = false;

			if (EnableCaching)
			{
				if (start != _prevStart)
				{
					_closed.Clear ();
					_openQueue.Clear ();
					_open.Clear ();
					_distancesFromStart.Clear ();
					_cameFrom.Clear ();

					_prevStart = start;
					_prevEnd = null;

					// Priority 0 is the start's distance; no heuristic is used by this search.
					_openQueue.Enqueue (new OpenNode (start, 0));
					_open.Add (start);
					_distancesFromStart [start] = 0;
				}
			}
			else
			{
				_closed.Clear ();
				_openQueue.Clear ();
				_open.Clear ();
				_distancesFromStart.Clear ();
				_cameFrom.Clear ();

				_prevStart = start;
				_prevEnd = null;

				_openQueue.Enqueue (new OpenNode (start, 0));
				_open.Add (start);
				_distancesFromStart [start] = 0;
			}

			// Their stored distances are settled, so these paths are rebuilt without searching.
			foreach (Point point in _closed)
			{
				if (returnOnly == null || returnOnly (point))
					yield return ReconstructPath (_cameFrom, point, _distancesFromStart [point]);
			}

			// A non-null _prevEnd means the queue holds A* estimates from FindShortestPath, so it
			// is re-ranked by plain distance; clearing _prevEnd makes a later FindShortestPath
			// rebuild it again.
			if (_prevEnd != null)
			{
				_openQueue.Clear ();

				foreach (Point point in _open)
				{
					OpenNode on = new OpenNode (point, _distancesFromStart [point]);

					_openQueue.Enqueue (on);
				}

				_prevEnd = null;
			}

			for (int index = 0; index < maxIterations && _openQueue.Count > 0; index++)
			{
				OpenNode onode = _openQueue.Dequeue ();
				Point cur = onode.Point;

				_open.Remove (cur);
				_closed.Add (cur);

				AdjacencyFlags adf = _adjacency [cur.X, cur.Y];

				if ((adf & AdjacencyFlags.Top) != 0) HandleAdjacentNode (cur,  0, -1, StraightCost);
				if ((adf & AdjacencyFlags.Left) != 0) HandleAdjacentNode (cur, -1,  0, StraightCost);
				if ((adf & AdjacencyFlags.Right) != 0) HandleAdjacentNode (cur,  1,  0, StraightCost);
				if ((adf & AdjacencyFlags.Bottom) != 0) HandleAdjacentNode (cur,  0,  1, StraightCost);

				if (_diagonalsAllowed)
				{
					if ((adf & AdjacencyFlags.TopLeft) != 0) HandleAdjacentNode (cur, -1, -1, DiagonalCost);
					if ((adf & AdjacencyFlags.TopRight) != 0) HandleAdjacentNode (cur,  1, -1, DiagonalCost);
					if ((adf & AdjacencyFlags.BottomLeft) != 0) HandleAdjacentNode (cur, -1,  1, DiagonalCost);
					if ((adf & AdjacencyFlags.BottomRight) != 0) HandleAdjacentNode (cur,  1,  1, DiagonalCost);
				}

				// Yielded after expansion, so if the caller stops enumerating here, cur is already
				// closed with its neighbours queued.
				if (returnOnly == null || returnOnly (cur))
					yield return ReconstructPath (_cameFrom, cur, onode.TotalEstimatedCost);
			}

			DidReachMaxIterations = (_openQueue.Count > 0);
		}

		/// <summary>
		/// Walks cameFrom back from end to the point with no predecessor, adding each at the front
		/// so the list runs from start to end; totalLength is stored as given. A point with no
		/// entry yields a one-point path.
		/// </summary>
		private static CompleteGridPath ReconstructPath (
			IDictionary<Point, Point> cameFrom,
			Point end,
			double totalLength)
		{
			LinkedList<Point> path = new LinkedList<Point> ();

			path.AddFirst (end);

			while (cameFrom.ContainsKey (end))
			{
				end = cameFrom [end];
				path.AddFirst (end);
			}

			List<Point> reversedPath = new List<Point> (path.Count);
			reversedPath.AddRange (path);

			return new CompleteGridPath (totalLength, reversedPath.AsReadOnly ());
		}
	}
}
