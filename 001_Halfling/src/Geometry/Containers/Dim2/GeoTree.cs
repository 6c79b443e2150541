using System;
using System.Collections.Generic;
using System.Linq;

using Halfling.Collections;
using Halfling.Geometry.Dim2;

namespace Halfling.Geometry.Containers.Dim2
{
	/// <summary>
	/// A container that stores <see cref="Geo{TObj,TPos}"/>s, and supports efficient retrieval by position spatially.
	/// </summary>
	/// <typeparam name="TObj">The type of object to associate with positions/shapes.</typeparam>
	/// <typeparam name="TPos">The type of position/shape stored in the <see cref="GeoTree{TObj,TPos}"/>.</typeparam>
	public class GeoTree<TObj, TPos> : CollectionBase<Geo<TObj, TPos>>, IContainer<TObj, TPos> where TPos : IBounded2DShape
	{
		/// <summary>
		/// Once a node's count reaches this, the node is split on its own axis; children alternate
		/// axis, so the tree forms a k-d style cut.
		/// </summary>
		private const int NODE_SPLIT_THRESHOLD = 6;
		/// <summary>
		/// Integer division gives 3 for a threshold of 6; the gap between 3 and 6 keeps a node from
		/// toggling between split and unsplit on each add or remove near one count.
		/// </summary>
		private const int NODE_UNSPLIT_THRESHOLD = NODE_SPLIT_THRESHOLD / 2;

		#region GeoTreeNode Class

		/// <summary>
		/// A node in a <see cref="GeoTree{TObj, TPos}"/>.
		/// </summary>
		private class GeoTreeNode : IEnumerable<Geo<TObj, TPos>> 
		{
			/// <summary>
			/// Fixed for the life of the node; true means the split is a Y value (top/bottom),
			/// false means an X value (left/right). Children always take the opposite axis.
			/// </summary>
			private readonly bool _isVertical;
			private bool _isSplit;
			/// <summary>
			/// Only meaningful while _isSplit is true; it is the midpoint of _bounds along this
			/// node's axis when last split or resplit.
			/// </summary>
			private double _split;
			/// <summary>
			/// Counts geos in this node and in all descendants, not just _localGeos; the public
			/// Count reads it, so every add, remove and re-route must keep it exact.
			/// </summary>
			private int _totalCount;
			/// <summary>
			/// While split, this holds only the geos that straddle or touch _split; while unsplit
			/// it holds every geo of the node.
			/// </summary>
			private GeoList<TObj, TPos> _localGeos;
			/// <summary>
			/// Child nodes are created once and kept after Unsplit (only Reset), so a later Split
			/// reuses the same objects.
			/// </summary>
			private GeoTreeNode _leftOrTopNode;
			private GeoTreeNode _rightOrBottomNode;
			/// <summary>
			/// Only valid while _totalCount is above zero; parents check the child's count before
			/// trusting its bounds.
			/// </summary>
			private Rect _bounds;
			private readonly IShapeTester<IShape, TPos> _tester;

			/// <summary>
			/// Gets the total number of elements stored in this <see cref="GeoTreeNode"/> plus its children nodes.
			/// </summary>
			/// <value>The total number of elements stored in this <see cref="GeoTreeNode"/> plus its children nodes.</value>
			public int TotalCount
			{ get { return _totalCount; } }

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="GeoTreeNode"/> class.
			/// </summary>
			/// <param name="isVertical">If set to <c>true</c> the node will be dividing cells along a horizontal split (above/below); else along a vertical split.</param>
			/// <param name="tester">An implementation of <see cref="IShapeTester{Search,Container}"/> that knows how to test positions for containment within various shapes.</param>
			public GeoTreeNode(bool isVertical, IShapeTester<IShape, TPos> tester)
			{
				// The tree root passes false, so the root splits by X first.
				_isVertical = isVertical;
				_tester = tester;
				_localGeos = new GeoList<TObj, TPos>(tester);
			}

			#endregion

			/// <summary>
			/// Resets this <see cref="GeoTreeNode"/>, removing its children, and all geos it stores.
			/// </summary>
			public void Reset()
			{
				// Children are reset but kept, not nulled, so Split can reuse them.
				if (_isSplit)
				{
					_leftOrTopNode.Reset();
					_rightOrBottomNode.Reset();
					_isSplit = false;
				}
				_totalCount = 0;
				_localGeos.Clear();
			}

			#region Add & Remove

			/// <summary>
			/// Adds <paramref name="geo"/> to this <see cref="GeoTreeNode"/>.
			/// </summary>
			/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to add.</param>
			public void Add(Geo<TObj, TPos> geo)
			{
				// Count is bumped before anything else, so the first geo sees _totalCount == 1 and
				// seeds _bounds from its own rect instead of unioning with a stale or default
				// Rect.
				_totalCount++;
				// Bounds grow on every add, even when the geo goes to a child, so this node's
				// _bounds always cover everything beneath it; Split and Resplit take their
				// midpoint from it.
				Rect posRect = _tester.GetPosBoundingRect(geo.Position);
				if (_totalCount == 1)
					_bounds = posRect;
				else
					_bounds = _bounds.Union(posRect);
				// An already split node may have a new midpoint once bounds have grown, so
				// children are realigned by Resplit before the geo is routed, or it could land on
				// the wrong side of a stale split.
				if (_isSplit)
				{ // add the object to a child node
					Resplit();
					AddObjToThisOrChild(geo);
				}
				else if (_totalCount < NODE_SPLIT_THRESHOLD)
				{ // add the object to this node
					_localGeos.Add(geo);
				}
				else
				{ // add the object to a child node
					// Split re-routes the existing local geos first, then the new geo is routed
					// against the same fresh split value.
					Split();
					AddObjToThisOrChild(geo);
				}
			}

			/// <summary>
			/// Removes <paramref name="geo"/> from this <see cref="GeoTreeNode"/>.
			/// </summary>
			/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to remove.</param>
			/// <returns>True if the <see cref="Geo{TObj,TPos}"/> was successfully removed, otherwise; false.</returns>
			public bool Remove(Geo<TObj, TPos> geo)
			{
				bool ret;
				// Removal walks the same routing as AddObjToThisOrChild, using the Pos* tests, so
				// a geo is looked for exactly where an add would have put it under the current
				// split.
				if (_isSplit)
				{
					TPos pos = geo.Position;
					if (_isVertical)
					{
						if (_tester.PosIsAbove(pos, _split))
							ret = _leftOrTopNode.Remove(geo);
						else if (_tester.PosIsBelow(pos, _split))
							ret = _rightOrBottomNode.Remove(geo);
						else
							ret = _localGeos.Remove(geo);
					}
					else
					{
						if (_tester.PosIsLeftOf(pos, _split))
							ret = _leftOrTopNode.Remove(geo);
						else if (_tester.PosIsRightOf(pos, _split))
							ret = _rightOrBottomNode.Remove(geo);
						else
							ret = _localGeos.Remove(geo);
					}
				}
				else
					ret = _localGeos.Remove(geo);

				// Counts and rebalancing only change on a real removal; a miss leaves this node
				// and its bounds untouched.
				if (ret)
				{
					_totalCount--;
					// Runs at each level on the way back up, so every ancestor recomputes bounds
					// and may unsplit or resplit after a child shrinks.
					DoPostRemoval();
				}
				return ret;
			}

			/// <summary>
			/// Removes any <see cref="Geo{TObj,TPos}"/>s associated with <paramref name="obj"/> from this <see cref="GeoTreeNode"/>.
			/// </summary>
			/// <param name="obj">The object to remove.</param>
			/// <returns>True if the object was successfully removed, otherwise; false.</returns>
			public bool RemoveObject(TObj obj)
			{
				// Local geos are checked first, then both children, since geos tied to the object
				// may sit in several nodes.
				int localBefore = _localGeos.Count;
				bool ret = false;
				while (_localGeos.RemoveObject(obj))
					ret = true;
				int removedCount = localBefore - _localGeos.Count;
				if (_isSplit)
				{
					int childBefore = _leftOrTopNode._totalCount + _rightOrBottomNode._totalCount;
					if (_leftOrTopNode.RemoveObject(obj))
						ret = true;
					if (_rightOrBottomNode.RemoveObject(obj))
						ret = true;
					removedCount += childBefore - (_leftOrTopNode._totalCount + _rightOrBottomNode._totalCount);
				}
				if (ret)
				{
					// Lowered by the number of geos actually dropped here and in the children.
					_totalCount -= removedCount;
					DoPostRemoval();
				}
				return ret;
			}

			/// <summary>
			/// Removes any <see cref="Geo{TObj,TPos}"/>s associated with <paramref name="pos"/> from this <see cref="GeoTreeNode"/>.
			/// </summary>
			/// <param name="pos">The position/shape to remove.</param>
			/// <returns>True if the position/shape was successfully removed, otherwise; false.</returns>
			public bool RemovePosition(TPos pos)
			{
				bool ret;
				// Same routing as Remove, so only the one branch that would hold this position is
				// searched.
				if (_isSplit)
				{
					if (_isVertical)
					{
						if (_tester.PosIsAbove(pos, _split))
							ret = _leftOrTopNode.RemovePosition(pos);
						else if (_tester.PosIsBelow(pos, _split))
							ret = _rightOrBottomNode.RemovePosition(pos);
						else
							ret = _localGeos.RemovePosition(pos);
					}
					else
					{
						if (_tester.PosIsLeftOf(pos, _split))
							ret = _leftOrTopNode.RemovePosition(pos);
						else if (_tester.PosIsRightOf(pos, _split))
							ret = _rightOrBottomNode.RemovePosition(pos);
						else
							ret = _localGeos.RemovePosition(pos);
					}
				}
				else
					ret = _localGeos.RemovePosition(pos);

				if (ret)
				{
					_totalCount--;
					DoPostRemoval();
				}
				return ret;
			}

			#endregion

			#region Contains

			/// <summary>
			/// Determines whether this <see cref="GeoTreeNode"/> contains the specified <paramref name="geo"/>.
			/// </summary>
			/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to check.</param>
			/// <returns><c>true</c> of the <see cref="Geo{TObj,TPos}"/> exists in this <see cref="GeoTreeNode"/>; else, <c>false</c>.</returns>
			public bool Contains(Geo<TObj, TPos> geo)
			{
				// Contains routes with the Search* tests while Remove and Add route with the Pos*
				// tests; for a stored position both are expected to pick the same side of _split.
				TPos pos = geo.Position;
				if (_isSplit)
				{
					if (_isVertical)
					{
						if (_tester.SearchIsAbove(pos, _split))
							return _leftOrTopNode.Contains(geo);
						if (_tester.SearchIsBelow(pos, _split))
							return _rightOrBottomNode.Contains(geo);
						return _localGeos.Contains(geo);
					}
					else
					{
						if (_tester.SearchIsLeftOf(pos, _split))
							return _leftOrTopNode.Contains(geo);
						if (_tester.SearchIsRightOf(pos, _split))
							return _rightOrBottomNode.Contains(geo);
						return _localGeos.Contains(geo);
					}
				}
				else
					return _localGeos.Contains(geo);
			}

			/// <summary>
			/// Determines whether this <see cref="GeoTreeNode"/> contains the specified <paramref name="pos"/>.
			/// </summary>
			/// <param name="pos">The position/shape to check.</param>
			/// <returns><c>true</c> of the position/shape exists in this <see cref="GeoTreeNode"/>; else, <c>false</c>.</returns>
			public bool ContainsPosition(TPos pos)
			{
				if (_isSplit)
				{
					if (_isVertical)
					{
						if (_tester.SearchIsAbove(pos, _split))
							return _leftOrTopNode.ContainsPosition(pos);
						if (_tester.SearchIsBelow(pos, _split))
							return _rightOrBottomNode.ContainsPosition(pos);
						return _localGeos.ContainsPosition(pos);
					}
					else
					{
						if (_tester.SearchIsLeftOf(pos, _split))
							return _leftOrTopNode.ContainsPosition(pos);
						if (_tester.SearchIsRightOf(pos, _split))
							return _rightOrBottomNode.ContainsPosition(pos);
						return _localGeos.ContainsPosition(pos);
					}
				}
				else
					return _localGeos.ContainsPosition(pos);
			}

			#endregion

			#region Enumeration

			/// <summary>
			/// Returns an enumerator that iterates through the collection.
			/// </summary>
			/// <returns>A <see cref="System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
			public IEnumerator<Geo<TObj, TPos>> GetEnumerator()
			{
				// Order is this node's local geos, then the whole left/top subtree, then the whole
				// right/bottom subtree; it is depth first, not spatial.
				foreach (var geo in _localGeos)
					yield return geo;
				if (_isSplit)
				{
					foreach (var geo in _leftOrTopNode)
						yield return geo;
					foreach (var geo in _rightOrBottomNode)
						yield return geo;
				}
			}

			/// <summary>
			/// Returns an enumerator that iterates through a collection.
			/// </summary>
			/// <returns>An <see cref="System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{ return GetEnumerator(); }

			#endregion Enumeration

			#region Finding

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that 'at' contain the <paramref name="search"/> position/shape.
			/// If the <paramref name="search"/> position/shape is a point it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> point.
			/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which totally contain the <paramref name="search"/> shape.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that 'at' contain the <paramref name="search"/> position.</returns>
			public IEnumerable<Geo<TObj, TPos>> FindAt(IShape search)
			{
				// An 'at' match must contain the search shape, so a search fully on one side can
				// only be matched by geos on that side; a search across the split can only be
				// matched by straddling local geos.
				if (_isSplit)
				{
					if (_isVertical)
					{
						if (_tester.SearchIsAbove(search, _split))
							return _leftOrTopNode.FindAt(search);
						if (_tester.SearchIsBelow(search, _split))
							return _rightOrBottomNode.FindAt(search);
						return _localGeos.FindAt(search);
					}
					else
					{
						if (_tester.SearchIsLeftOf(search, _split))
							return _leftOrTopNode.FindAt(search);
						if (_tester.SearchIsRightOf(search, _split))
							return _rightOrBottomNode.FindAt(search);
						return _localGeos.FindAt(search);
					}
				}
				else
					return _localGeos.FindAt(search);
			}

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that 'within' contain the <paramref name="search"/> position/shape.
			/// If the <paramref name="search"/> position/shape is a point it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> point.
			/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which contain OR intersects with the <paramref name="search"/> shape.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that 'within' contain the <paramref name="search"/> position.</returns>
			public IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search)
			{
				// Unlike FindAt, a search crossing the split must descend into both children as
				// well as check local geos, since within matches may lie on either side.
				if (_isSplit)
				{
					if (_isVertical)
					{
						bool above = _tester.SearchIsAbove(search, _split),
							below = _tester.SearchIsBelow(search, _split);
						// Starts from an empty sequence so each branch can be appended with Union;
						// Union also drops duplicates, at the cost of hashing every result.
						IEnumerable<Geo<TObj, TPos>> ret = Halfling.Collections.EmptyEnumerable<Geo<TObj, TPos>>.Instance;
						if (!below)
							ret = ret.Union(_leftOrTopNode.FindWithin(search));
						if (!above)
							ret = ret.Union(_rightOrBottomNode.FindWithin(search));
						// Local geos straddle the split, so they can only meet a search that also
						// touches both sides.
						if (!below && !above)
							ret = ret.Union(_localGeos.FindWithin(search));
						return ret;
					}
					else
					{
						bool left = _tester.SearchIsLeftOf(search, _split),
							right = _tester.SearchIsRightOf(search, _split);
						IEnumerable<Geo<TObj, TPos>> ret = Halfling.Collections.EmptyEnumerable<Geo<TObj, TPos>>.Instance;
						if (!right)
							ret = ret.Union(_leftOrTopNode.FindWithin(search));
						if (!left)
							ret = ret.Union(_rightOrBottomNode.FindWithin(search));
						if (!right && !left)
							ret = ret.Union(_localGeos.FindWithin(search));
						return ret;
					}
				}
				else
					return _localGeos.FindWithin(search);
			}

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that are totally contained within the <paramref name="search"/> position/shape.
			/// If the <paramref name="search"/> position/shape is a point it will throw an <see cref="InvalidOperationException"/> since it's impossible to totally contain a point.
			/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> shape.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that contain the <paramref name="search"/> position.</returns>
			public IEnumerable<Geo<TObj, TPos>> FindContains(IShape search)
			{
				// Local geos are always tested because a straddling geo may still sit inside a
				// search that lies wholly on one side of the split.
				var ret = _localGeos.FindContains(search);
				if (_isSplit)
				{
					if (_isVertical)
					{
						// A search that crosses the split only checks local geos; geos in a child
						// lie fully on one side, so unlike FindIntersectsWith neither child is
						// visited.
						if (_tester.SearchIsAbove(search, _split))     // go above
							ret = ret.Union(_leftOrTopNode.FindContains(search));
						else if (_tester.SearchIsBelow(search, _split)) // go below
							ret = ret.Union(_rightOrBottomNode.FindContains(search));
					}
					else
					{
						if (_tester.SearchIsLeftOf(search, _split))     // go left
							ret = ret.Union(_leftOrTopNode.FindContains(search));
						else if (_tester.SearchIsRightOf(search, _split)) // go right
							ret = ret.Union(_rightOrBottomNode.FindContains(search));
					}
				}
				return ret;
			}

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that intersect with the <paramref name="search"/> position/shape.
			/// If the <paramref name="search"/> position/shape is a point it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> point.
			/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which are contained by OR intersect with the <paramref name="search"/> shape.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that intersect with the <paramref name="search"/> position.</returns>
			public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search)
			{
				// Local geos are always tested since any of them may intersect a search on either
				// side.
				var ret = _localGeos.FindIntersectsWith(search);
				if (_isSplit)
				{
					if (_isVertical)
					{
						// Each child is skipped only when the search lies wholly on the other
						// side; a search on the split line visits both.
						if (!_tester.SearchIsBelow(search, _split))     // go above
							ret = ret.Union(_leftOrTopNode.FindIntersectsWith(search));
						if (!_tester.SearchIsAbove(search, _split))     // go below
							ret = ret.Union(_rightOrBottomNode.FindIntersectsWith(search));
					}
					else
					{
						if (!_tester.SearchIsRightOf(search, _split))     // go left
							ret = ret.Union(_leftOrTopNode.FindIntersectsWith(search));
						if (!_tester.SearchIsLeftOf(search, _split))     // go right
							ret = ret.Union(_rightOrBottomNode.FindIntersectsWith(search));
					}
				}
				return ret;
			}

			#region Finding Approximate Results

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they 'at' contain the <paramref name="search"/> position/shape.
			/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
			/// To get a very fast initial approximation this is by far the most efficient method.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they 'at' contain the <paramref name="search"/> position.</returns>
			/// <example>
			/// The <paramref name="search"/> is a pos at p (x, y) as shown by  the pink-blue cross below; The set will likely contain:
			/// <br/><br/>{o(a), o(b), o(d), o(e), o(f, o(g), o(h), o(i)},
			/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby  containers (cyan squares).
			/// +--------+--------+--------+
			/// | .      |        |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
			/// |  .(a)  |    .(b)|        | each one has an associated object 'o'.<br/><br/>
			/// +--------+--------+--------+<br/>
			/// |        | O      |     (c)|
			/// |        |    O   |     O  |
			/// |        |      O |     O  |
			/// +--------+--------+--------+<br/>
			/// |        |  O     |O       |
			/// |   (d)O |  X     |    O   |           X<br/>
			/// |      O |+ p     |        |
			/// +--------+--------+--------+<br/>
			/// |      O |        | O    ..|
			/// |     O ..(f)   O..(g)  .O | The set of shapes is divided recursively
			/// |   O.   | O (e) O|      O | into sub rectangles - called containers, <br/>
			/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
			/// |        |        |        |
			/// |    O   |     O  |       O| The center cross cuts the container (magenta)<br/>
			/// | O    (h)|      O |(i)    O|| into four quadrants. Shapes that are
			/// +--------+--------+--------+ totally in a quadrant belong to it<br/>
			/// |        |        |        | - container, shapes that 'touch' the split<br/>
			/// |        |        |        | belong to the container itself.
			/// +--------+--------+--------+
			/// | </example>
			public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(IShape search)
			{
				// The routing matches FindAt, but the whole local list of the node reached is
				// returned without any shape test, so every geo of that leaf or straddling set is
				// a candidate.
				if (_isSplit)
				{
					if (_isVertical)
					{
						if (_tester.SearchIsAbove(search, _split))
							return _leftOrTopNode.FindAtApproximate(search);
						if (_tester.SearchIsBelow(search, _split))
							return _rightOrBottomNode.FindAtApproximate(search);
						// Read-only view of the live list; enumerating it after a later Add or
						// Remove can observe the change or fail.
						return _localGeos.AsReadOnly();
					}
					else
					{
						if (_tester.SearchIsLeftOf(search, _split))
							return _leftOrTopNode.FindAtApproximate(search);
						if (_tester.SearchIsRightOf(search, _split))
							return _rightOrBottomNode.FindAtApproximate(search);
						return _localGeos.AsReadOnly();
					}
				}
				else
					return _localGeos.AsReadOnly();
			}

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they 'within' contain the <paramref name="search"/> position/shape.
			/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
			/// To get a very fast initial approximation this is by far the most efficient method.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they 'within' contain the <paramref name="search"/> position.</returns>
			/// <example>
			/// The <paramref name="search"/> is a position p (x, y) or shape s as shown by  the pink-blue cross below; The set will likely contain:
			/// <br/><br/>{o(c), o(d), o(e), o(f), o(g), o(h), o(i)},
			/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby containers (cyan squares).
			/// +--------+--------+--------+
			/// | .      | s      |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
			/// |  .(a)  |s  .(b) |        | each one has an associated object 'o'.<br/><br/>
			/// +--------+--------+--------+<br/>
			/// | s      | O      |     (c)|
			/// |s       |    O   |     O  |
			/// |       s|      O |     O  |
			/// +--------+--------+--------+<br/>
			/// |s       |  O     |O       |
			/// |   (d)Os|  X    s|    O   |           X<br/>
			/// |       s|+ p    s|        |
			/// +--------+--------+--------+<br/>
			/// |      O |s       | O    ..|
			/// |     O ..(f)   O..(g)  .O| The set of shapes is divided recursively
			/// |   O.   | O (e) O|      O| into sub rectangles - called containers,<br/>
			/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
			/// |        | s      |        |
			/// |    O   | s   O  |       O| The center cross cuts the container (magenta)<br/>
			/// | O    (h)|  s  O s|(i)    O|| into four quadrants. Shapes that are totally<br/>
			/// +--------+--------+--------+ in a quadrant belong to it - container, shapes that 'touch' the line<br/>
			/// |        | s s s s|        | belong to the container itself.
			/// +--------+--------+--------+
			/// | </example>
			public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(IShape search)
			{
				if (_isSplit)
				{
					if (_isVertical)
					{
						bool above = _tester.SearchIsAbove(search, _split),
							below = _tester.SearchIsBelow(search, _split);
						IEnumerable<Geo<TObj, TPos>> ret = Halfling.Collections.EmptyEnumerable<Geo<TObj, TPos>>.Instance;
						if (!below)
							ret = ret.Union(_leftOrTopNode.FindWithinApproximate(search));
						if (!above)
							ret = ret.Union(_rightOrBottomNode.FindWithinApproximate(search));
						// Local geos are added unfiltered, only when the search crosses the split,
						// mirroring FindWithin without the shape tests.
						if (!below && !above)
							ret = ret.Union(_localGeos);
						return ret;
					}
					else
					{
						bool left = _tester.SearchIsLeftOf(search, _split),
							right = _tester.SearchIsRightOf(search, _split);
						IEnumerable<Geo<TObj, TPos>> ret = Halfling.Collections.EmptyEnumerable<Geo<TObj, TPos>>.Instance;
						if (!right)
							ret = ret.Union(_leftOrTopNode.FindWithinApproximate(search));
						if (!left)
							ret = ret.Union(_rightOrBottomNode.FindWithinApproximate(search));
						if (!right && !left)
							ret = ret.Union(_localGeos);
						return ret;
					}
				}
				else
					return _localGeos.AsReadOnly();
			}

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they are totally contained within the <paramref name="search"/> position/shape.
			/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
			/// To get a very fast initial approximation this is by far the most efficient method.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they are contained by the <paramref name="search"/> position.</returns>
			/// <example>
			/// The <paramref name="search"/> is a position p (x, y) or shape s as shown by  the pink-blue cross below; The set will likely contain:
			/// <br/><br/>{o(a), o(d), o(e), o(f), o(h), o(g), o(i)},
			/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby containers (cyan squares).
			/// +--------+--------+--------+
			/// | .      | s      |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
			/// |  .(a)  |s  .(b) |        | each one has an associated object 'o'.<br/><br/>
			/// +--------+--------+--------+<br/>
			/// | s      | O      |     (c)|
			/// |s       |    O   |     O  |
			/// |       s|      O |     O  |
			/// +--------+--------+--------+<br/>
			/// |s       |  O     |O       |
			/// |   (d)Os|  X    s|    O   |           X<br/>
			/// |       s|+ p    s|        |
			/// +--------+--------+--------+<br/>
			/// |      O |s       | O    ..|
			/// |     O ..(f)   O..(g)  .O| The set of shapes is divided recursively
			/// |   O.   | O (e) O|      O| into sub rectangles - called containers,<br/>
			/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
			/// |        | s      |        |
			/// |    O   | s   O  |       O| The center cross cuts the container (magenta)<br/>
			/// | O    (h)|  s  O s|(i)    O|| into four quadrants. Shapes that are totally<br/>
			/// +--------+--------+--------+ in a quadrant belong to it - container, shapes that a 'touch' the line<br/>
			/// |        | s s s s|        | belong to the container itself.
			/// +--------+--------+--------+
			/// | </example>
			public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(IShape search)
			{
				// Every local geo on the path is included untested, then the one child on the
				// search's side is followed, as in FindContains.
				IEnumerable<Geo<TObj, TPos>> ret = _localGeos.AsReadOnly();
				if (_isSplit)
				{
					if (_isVertical)
					{
						if (_tester.SearchIsAbove(search, _split))     // go above
							ret = ret.Union(_leftOrTopNode.FindContainsApproximate(search));
						else if (_tester.SearchIsBelow(search, _split)) // go below
							ret = ret.Union(_rightOrBottomNode.FindContainsApproximate(search));
					}
					else
					{
						if (_tester.SearchIsLeftOf(search, _split))     // go left
							ret = ret.Union(_leftOrTopNode.FindContainsApproximate(search));
						else if (_tester.SearchIsRightOf(search, _split)) // go right
							ret = ret.Union(_rightOrBottomNode.FindContainsApproximate(search));
					}
				}
				return ret;
			}

			/// <summary>
			/// Searches the <see cref="GeoTreeNode"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they intersect with the <paramref name="search"/> position/shape.
			/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
			/// To get a very fast initial approximation this is by far the most efficient method.
			/// The set of <see cref="Geo{TObj, TPos}"/>s that at 'local' or 'neighboring' containers, and not the set of <see cref="Geo{TObj, TPos}"/>s
			/// that are totally contained in this container; instead the container is just the smallest indivisible containers used with which to divide shapes.
			/// </summary>
			/// <param name="search">The position/shape to search for.</param>
			/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they intersect with the <paramref name="search"/> position.</returns>
			/// <example>
			/// The <paramref name="search"/> is a position p (x, y) as shown by  the pink-blue cross below; The set will likely contain:
			/// <br/><br/>{o(a), o(b), o(c), o(d), o(e), o(f), o(g), o(h), o(i)},
			/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby containers (cyan squares).
			/// <br/>The additional shapes {o(b), o(c)} that intersect with but are not contained within the container are much more likely to be found using <code>FindContains()</code>
			/// +--------+--------+--------+
			/// | .      | s      |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
			/// |  .(a)  |s  .(b) |        | each one has an associated object 'o'.<br/><br/>
			/// +--------+--------+--------+<br/>
			/// | s      | O      |     (c)|
			/// |s       |    O   |     O  |
			/// |       s|      O |     O  |
			/// +--------+--------+--------+<br/>
			/// |s       |  O     |O       |
			/// |   (d)Os|  X    s|    O   |           X<br/>
			/// |       s|+ p    s|        |
			/// +--------+--------+--------+<br/>
			/// |      O |s       | O    ..|
			/// |     O ..(f)   O..(g)  .O| The set of shapes is divided recursively
			/// |   O.   | O (e) O|      O| into sub rectangles - called containers,<br/>
			/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
			/// |        | s      |        |
			/// |    O   | s   O  |       O| The center cross cuts the container (magenta)<br/>
			/// | O    (h)|  s  O s|(i)    O|| into four quadrants. Shapes that are totally<br/>
			/// +--------+--------+--------+ in a quadrant belong to it - container, shapes that a 'touch' the line<br/>
			/// |        | s s s s|        | belong to the container itself.
			/// +--------+--------+--------+
			/// | </example>
			public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(IShape search)
			{
				// As FindIntersectsWith, but with no shape tests: every local geo on every visited
				// node becomes a candidate.
				IEnumerable<Geo<TObj, TPos>> ret = _localGeos.AsReadOnly();
				if (_isSplit)
				{
					if (_isVertical)
					{
						if (!_tester.SearchIsBelow(search, _split))     // go above
							ret = ret.Union(_leftOrTopNode.FindIntersectsWithApproximate(search));
						if (!_tester.SearchIsAbove(search, _split))     // go below
							ret = ret.Union(_rightOrBottomNode.FindIntersectsWithApproximate(search));
					}
					else
					{
						if (!_tester.SearchIsRightOf(search, _split))     // go left
							ret = ret.Union(_leftOrTopNode.FindIntersectsWithApproximate(search));
						if (!_tester.SearchIsLeftOf(search, _split))     // go right
							ret = ret.Union(_rightOrBottomNode.FindIntersectsWithApproximate(search));
					}
				}
				return ret;
			}
			#endregion Finding Approximate Results

			#endregion

			#region Re-split Utils

			#region Remove Local Utils

			/// <summary>
			/// Removes a <see cref="Geo{TObj,TPos}"/> from localGeos and decrements the count.
			/// </summary>
			/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to remove.</param>
			private void RemoveLocal(Geo<TObj, TPos> geo)
			{
				// Count is only lowered when the list really held the geo, so a duplicate entry in
				// the removal list cannot push _totalCount down twice.
				if (_localGeos.Remove(geo))
					_totalCount--;
			}

			#endregion

			#region Add Local Utils

			/// <summary>
			/// Determines which if this node or a child node belongs to and then adds to the <see cref="Geo{TObj,TPos}"/> to that node.
			/// </summary>
			/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to add.</param>
			private void AddObjToThisOrChild(Geo<TObj, TPos> geo)
			{
				// Neither _totalCount nor _bounds change here; callers have already counted the
				// geo, and Add on a child handles the child's own count and bounds.
				TPos pos = geo.Position;
				if (_isVertical)
				{
					if (_tester.PosIsAbove(pos, _split))
						_leftOrTopNode.Add(geo);
					else if (_tester.PosIsBelow(pos, _split))
						_rightOrBottomNode.Add(geo);
					else
						_localGeos.Add(geo);
				}
				else
				{
					if (_tester.PosIsLeftOf(pos, _split))
						_leftOrTopNode.Add(geo);
					else if (_tester.PosIsRightOf(pos, _split))
						_rightOrBottomNode.Add(geo);
					else
						_localGeos.Add(geo);
				}
			}

			/// <summary>
			/// Clears <see cref="_localGeos"/> and adds all the geos to either this node or a child node depending on how the
			/// <see cref="_split"/> has changed to newly fit the objects in this node.
			/// </summary>
			private void ReAddLocalGeos()
			{
				// The old list is swapped out before re-routing so that geos which still straddle
				// the split are added into the fresh list instead of the one being enumerated.
				if (_localGeos.Count > 0)
				{
					var geos = _localGeos;
					_localGeos = new GeoList<TObj, TPos>(_tester);
					foreach (var geo in geos)
						AddObjToThisOrChild(geo);
				}
			}

			#endregion

			/// <summary>
			/// Sets the bounds to an empty <see cref="Rect"/> and recomputes them by traversing everything in this <see cref="GeoTreeNode"/>.
			/// </summary>
			private void RecomputeBounds()
			{
				// Locals are unioned first, then each non-empty child's cached bounds; bi tracks
				// whether anything has been seen yet so the first rect replaces the default
				// instead of unioning with it.
				_bounds = new Rect();
				int bi = 0;
				foreach (var geo in _localGeos)
				{
					var posRect = _tester.GetPosBoundingRect(geo.Position);
					if (bi == 0)
						_bounds = posRect;
					else
						_bounds = _bounds.Union(posRect);
					bi++;
				}
				// Relies on the children's _bounds already being current, which holds because
				// removals recompute bottom-up.
				if (_isSplit)
				{
					if (_leftOrTopNode._totalCount > 0)
					{
						// With no local geos the first non-empty child seeds the bounds; if
						// everything is empty the bounds stay a default Rect.
						if (bi == 0)
							_bounds = _leftOrTopNode._bounds;
						else
							_bounds = _bounds.Union(_leftOrTopNode._bounds);
						bi++;
					}
					if (_rightOrBottomNode._totalCount > 0)
					{
						if (bi == 0)
							_bounds = _rightOrBottomNode._bounds;
						else
							_bounds = _bounds.Union(_rightOrBottomNode._bounds);
					}
				}
			}

			#region Splitting

			/// <summary>
			/// Splits this node into to separate nodes depending on whether this <see cref="GeoTreeNode"/> <see cref="_isVertical"/> spliting horizontally or vertically.
			/// </summary>
			private void Split()
			{
				if (!_isSplit)
				{
					if (_isVertical)
					{
						// Midpoint of current bounds; for bounds Y = 10, Height = 40 the split is
						// 30. Children get the other axis, so the tree alternates X and Y cuts.
						_split = _bounds.Y + (_bounds.Height / 2);
						if (_leftOrTopNode == null)
							_leftOrTopNode = new GeoTreeNode(false, _tester);
						if (_rightOrBottomNode == null)
							_rightOrBottomNode = new GeoTreeNode(false, _tester);
					}
					else
					{
						_split = _bounds.X + (_bounds.Width / 2);
						if (_leftOrTopNode == null)
							_leftOrTopNode = new GeoTreeNode(true, _tester);
						if (_rightOrBottomNode == null)
							_rightOrBottomNode = new GeoTreeNode(true, _tester);
					}
					// Must be set before ReAddLocalGeos, otherwise routing would treat the node as
					// a leaf.
					_isSplit = true;
					// Local geos are routed to the children that were just created; the count
					// stays the same since only their place in the tree changes.
					ReAddLocalGeos();
				}
			}

			/// <summary>
			/// Integrates all the <see cref="Geo{TObj,TPos}"/>s in all children nodes and puts them into the local node, then removes the children nodes.
			/// </summary>
			private void Unsplit()
			{
				if (_isSplit)
				{
					// The children's geos are copied up before their Reset clears them;
					// _totalCount is left as is because the total held by this node does not
					// change.
					foreach (var geo in _leftOrTopNode)
						_localGeos.Add(geo);
					foreach (var geo in _rightOrBottomNode)
						_localGeos.Add(geo);

					_leftOrTopNode.Reset();
					_rightOrBottomNode.Reset();
					_isSplit = false;
				}
			}

			/// <summary>
			/// Since a <see cref="GeoTreeNode"/> can only split along one axis the only way to split the node along the other axis is to remove all
			/// its children and all its <see cref="Geo{TObj,TPos}"/>s and them move back from root re-adding the <see cref="Geo{TObj,TPos}"/>s to the
			/// correct node and re-adding children nodes. This algorithm is very similar to the <see cref="GeoTreeNode.Remove(Geo{TObj,TPos})"/> algorithm.
			/// </summary>
			private void Resplit()
			{
				List<Geo<TObj, TPos>> removed = null;
				// Kept so a resplit is skipped when the midpoint comes out the same as before,
				// which is the common case when an added geo lies inside the existing bounds.
				double oldSplit = _split;

				if (_isVertical)
				{
					// A new midpoint from the current bounds; children whose bounds now reach
					// across it hold geos that no longer belong to their side.
					_split = _bounds.Y + (_bounds.Height / 2);
					if (_split != oldSplit)
					{ // only resplit if the split changes
						// The top child is only walked when its bounds are not wholly above the
						// new split; it hands back any geo that is not wholly above it.
						if (_leftOrTopNode._totalCount > 0 && !_leftOrTopNode._bounds.IsAbove(_split))
							_leftOrTopNode.ResplitTop(_split, removed = new List<Geo<TObj, TPos>>());
						if (_rightOrBottomNode._totalCount > 0 && !_rightOrBottomNode._bounds.IsBelow(_split))
							_rightOrBottomNode.ResplitBottom(_split, removed ?? (removed = new List<Geo<TObj, TPos>>()));
						// Geos that used to straddle may now sit wholly on one side, so locals are
						// re-routed against the new split.
						ReAddLocalGeos();
					}
				}
				else
				{
					_split = _bounds.X + (_bounds.Width / 2);
					if (_split != oldSplit)
					{ // only resplit if the split changes
						if (_leftOrTopNode._totalCount > 0 && !_leftOrTopNode._bounds.IsLeftOf(_split))
							_leftOrTopNode.ResplitLeft(_split, removed = new List<Geo<TObj, TPos>>());
						if (_rightOrBottomNode._totalCount > 0 && !_rightOrBottomNode._bounds.IsRightOf(_split))
							_rightOrBottomNode.ResplitRight(_split, removed ?? (removed = new List<Geo<TObj, TPos>>()));
						ReAddLocalGeos();
					}
				}

				// Geos taken out of the children are put back through normal routing so each one
				// lands in the correct child or stays here; child Add grows their counts again.
				if (removed != null)
				{
					foreach (var geo in removed)
						AddObjToThisOrChild(geo);
				}
			}

			/// <summary>
			/// Removes <see cref="Geo{TObj,TPos}"/>s that are on this <see cref="GeoTreeNode"/> indicated by the new
			/// <paramref name="split"/> it, or a child node, is <see cref="GeoTreeNode.IsLeftOf"/> the <paramref name="split"/>,
			/// then for the 'leftOrTopNode,' <see cref="ResplitLeft"/> recursively  otherwise for the 'rightOrBottomNode,' <see cref="ResplitRight"/> recursively.
			/// </summary>
			/// <param name="split">The indication how to ResplitLeft and where to remove the nodes from this <see cref="GeoTreeNode"/>, or its children recursively.</param>
			/// <param name="removed">The indicator to remove <see cref="Geo{TObj,TPos}"/>s during subsequent calls to <see cref="ResplitLeft"/>/<see cref="ResplitRight"/> for child nodes.</param>
			/// <remarks>
			/// This involves treating <see cref="_leftOrTopNode"/> and <see cref="_rightOrBottomNode"/> as either "top/bottom" or "left/right" depending
			/// on if <see cref="_isVertical"/> and calling the correct, but same algorithm recursively on the child nodes.
			/// </remarks>
			private void ResplitLeft(double split, IList<Geo<TObj, TPos>> removed)
			{
				// Children are cleaned first so their counts and bounds are current before this
				// node's DoPostRemoval recomputes from them.
				if (_isSplit)
				{
					if (_leftOrTopNode._totalCount > 0 && !_leftOrTopNode._bounds.IsLeftOf(split))
						_leftOrTopNode.ResplitLeft(split, removed);
					if (_rightOrBottomNode._totalCount > 0 && !_rightOrBottomNode._bounds.IsLeftOf(split))
						_rightOrBottomNode.ResplitLeft(split, removed);
				}

				// Marks where this node's own entries begin, since children appended theirs first;
				// only this node's entries are removed from _localGeos below.
				int iList = removed.Count;
				foreach (var geo in _localGeos)
					if (!_tester.PosIsLeftOf(geo.Position, split))
						removed.Add(geo);

				// remove the left nodes that had to be removed
				for (int il = iList; il < removed.Count; il++)
					RemoveLocal(removed[il]);
				// After geos leave, this node may drop below the unsplit threshold or need a new
				// midpoint of its own.
				DoPostRemoval();
			}

			/// <summary>
			/// Removes <see cref="Geo{TObj,TPos}"/>s that are on this <see cref="GeoTreeNode"/> indicated by the new
			/// <paramref name="split"/> it, or a child node, is <see cref="GeoTreeNode.IsRightOf"/> the <paramref name="split"/>,
			/// then for the 'leftOrTopNode,' <see cref="ResplitRight"/> recursively  otherwise for the 'rightOrBottomNode,' <see cref="ResplitRight"/> recursively.
			/// </summary>
			/// <param name="split">The indication how to ResplitRight and where to remove the nodes from this <see cref="GeoTreeNode"/>, or its children recursively.</param>
			/// <param name="removed">The indicator to remove <see cref="Geo{TObj,TPos}"/>s during subsequent calls to <see cref="ResplitLeft"/>/<see cref="ResplitRight"/> for child nodes.</param>
			/// <remarks>
			/// This involves treating <see cref="_leftOrTopNode"/> and <see cref="_rightOrBottomNode"/> as either "top/bottom" or "left/right" depending
			/// on if <see cref="_isVertical"/> and calling the correct, but same algorithm recursively on the child nodes.
			/// </remarks>
			private void ResplitRight(double split, IList<Geo<TObj, TPos>> removed)
			{
				if (_isSplit)
				{
					if (_leftOrTopNode._totalCount > 0 && !_leftOrTopNode._bounds.IsRightOf(split))
						_leftOrTopNode.ResplitRight(split, removed);
					if (_rightOrBottomNode._totalCount > 0 && !_rightOrBottomNode._bounds.IsRightOf(split))
						_rightOrBottomNode.ResplitRight(split, removed);
				}

				int iList = removed.Count;
				foreach (var geo in _localGeos)
					if (!_tester.PosIsRightOf(geo.Position, split))
						removed.Add(geo);

				// remove the right nodes that had to be removed
				for (int il = iList; il < removed.Count; il++)
					RemoveLocal(removed[il]);
				DoPostRemoval();
			}

			/// <summary>
			/// Removes <see cref="Geo{TObj,TPos}"/>s that are on this <see cref="GeoTreeNode"/> indicated by the new
			/// <paramref name="split"/> it, or a child node, is <see cref="GeoTreeNode.IsAbove"/> the <paramref name="split"/>,
			/// then for the 'leftOrTopNode,' <see cref="ResplitTop"/> recursively  otherwise for the 'rightOrBottomNode,' <see cref="ResplitBottom"/> recursively.
			/// </summary>
			/// <param name="split">The indication how to ResplitTop and where to remove the nodes from this <see cref="GeoTreeNode"/>, or its children recursively.</param>
			/// <param name="removed">The indicator to remove <see cref="Geo{TObj,TPos}"/>s during subsequent calls to <see cref="ResplitTop"/>/<see cref="ResplitBottom"/> for child nodes.</param>
			/// <remarks>
			/// This involves treating <see cref="_leftOrTopNode"/> and <see cref="_rightOrBottomNode"/> as either "top/bottom" or "left/right" depending
			/// on if <see cref="_isVertical"/> and calling the correct, but same algorithm recursively on the child nodes.
			/// </remarks>
			private void ResplitTop(double split, IList<Geo<TObj, TPos>> removed)
			{
				if (_isSplit)
				{
					if (_leftOrTopNode._totalCount > 0 && !_leftOrTopNode._bounds.IsAbove(split))
						_leftOrTopNode.ResplitTop(split, removed);
					if (_rightOrBottomNode._totalCount > 0 && !_rightOrBottomNode._bounds.IsAbove(split))
						_rightOrBottomNode.ResplitTop(split, removed);
				}

				int iList = removed.Count;
				foreach (var geo in _localGeos)
					if (!_tester.PosIsAbove(geo.Position, split))
						removed.Add(geo);

				// remove the top nodes that had to be removed
				for (int il = iList; il < removed.Count; il++)
					RemoveLocal(removed[il]);
				DoPostRemoval();
			}

			/// <summary>
			/// Removes <see cref="Geo{TObj,TPos}"/>s that are on this <see cref="GeoTreeNode"/> indicated by the new
			/// <paramref name="split"/> it, or a child node, is <see cref="GeoTreeNode.IsBelow"/> the <paramref name="split"/>,
			/// then for the 'leftOrTopNode,' <see cref="ResplitBottom"/> recursively  otherwise for the 'rightOrBottomNode,' <see cref="ResplitTop"/> recursively.
			/// </summary>
			/// <param name="split">The indication how to ResplitBottom and where to remove the nodes from this <see cref="GeoTreeNode"/>, or its children recursively.</param>
			/// <param name="removed">The indicator to remove <see cref="Geo{TObj,TPos}"/>s during subsequent calls to <see cref="ResplitTop"/>/<see cref="ResplitBottom"/> for child nodes.</param>
			/// <remarks>
			/// This involves treating <see cref="_leftOrTopNode"/> and <see cref="_rightOrBottomNode"/> as either "top/bottom" or "left/right" depending
			/// on if <see cref="_isVertical"/> and calling the correct, but same algorithm recursively on the child nodes.
			/// </remarks>
			private void ResplitBottom(double split, IList<Geo<TObj, TPos>> removed)
			{
				if (_isSplit)
				{
					if (_leftOrTopNode._totalCount > 0 && !_leftOrTopNode._bounds.IsBelow(split))
						_leftOrTopNode.ResplitBottom(split, removed);
					if (_rightOrBottomNode._totalCount > 0 && !_rightOrBottomNode._bounds.IsBelow(split))
						_rightOrBottomNode.ResplitBottom(split, removed);
				}

				int iList = removed.Count;
				foreach (var geo in _localGeos)
					if (!_tester.PosIsBelow(geo.Position, split))
						removed.Add(geo);

				// remove the bottom nodes that had to be removed
				for (int il = iList; il < removed.Count; il++)
					RemoveLocal(removed[il]);
				DoPostRemoval();
			}
			#endregion

			/// <summary>
			/// Recomputes bounds, then determines if the node should be re-split or un-split depending on the number <see cref="Geo{TObj,TPos}"/> contained in this node or it's child nodes.
			/// </summary>
			private void DoPostRemoval()
			{
				// Bounds must be current first, since Resplit takes its midpoint from them.
				RecomputeBounds();
				if (_isSplit)
				{
					// At or below 3 the children are folded back into this node; above it the
					// split is re-centred on the shrunken bounds.
					if (_totalCount <= NODE_UNSPLIT_THRESHOLD)
						Unsplit();
					else
						Resplit();
				}
			}
			#endregion
		}

		#endregion

		#region Members

		/// <summary>
		/// Never replaced; Clear resets it in place, so the tree object stays usable after
		/// clearing.
		/// </summary>
		private readonly GeoTreeNode _root;

		#endregion

		#region Properties
		
		/// <summary>
		/// Gets the total number of elements stored in this <see cref="GeoTree{TObj,TPos}"/>, obtained in constant time.
		/// </summary>
		/// <value>The total number of elements stored in this <see cref="GeoTree{TObj,TPos}"/>.</value>
		public override int Count
		{ get { return _root.TotalCount; } }

		/// <summary>
		/// Gets the Objects stored in this <see cref="GeoTree{TObj, TPos}"/>.
		/// </summary>
		/// <value>The Objects stored in this <see cref="GeoTree{TObj, TPos}"/>.</value>
		public IEnumerable<TObj> Objects
		{ get { return _root.Select(geo => geo.Object); } }

		/// <summary>
		/// Gets the Positions/Shapes stored in this <see cref="GeoTree{TObj, TPos}"/>.
		/// </summary>
		/// <value>The Positions/Shapes stored in this <see cref="GeoTree{TObj, TPos}"/>.</value>
		public IEnumerable<TPos> Positions
		{ get { return _root.Select(geo => geo.Position); } }
		
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoTree{TObj,TPos}"/> class.
		/// </summary>
		public GeoTree()
		{ _root = new GeoTreeNode(false, ShapeTester<IShape, TPos>.Default); }

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoTree{TObj,TPos}"/> class that contains elements copied
		/// from the specified <paramref name="collection"/> and has sufficient capacity
		/// to accommodate the number of elements copied using the default implementation
		/// of <see cref="ShapeTester{Search,Container}"/>.
		/// </summary>
		/// <param name="collection">The collection whose elements are copied to the new <see cref="GeoTree{TObj,TPos}"/>.</param>
		/// <exception cref="ArgumentNullException">The collection is a null reference.</exception>
		public GeoTree(IEnumerable<Geo<TObj, TPos>> collection)
			: this()
		{
			// Chained to this(), so the root already exists with the default tester before the
			// null check and AddRange run.
			if (collection == null)
				throw new ArgumentNullException("collection");
			AddRange(collection);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoTree{TObj,TPos}"/> class that is empty and uses the specified
		/// <paramref name="tester"/>. 
		/// </summary>
		/// <param name="tester">The <see cref="ShapeTester{Search,Container}"/> to use when evaluating container of tyoe  <typeparamref name="TPos"/>.</param>
		/// <exception cref="ArgumentNullException">The tester is a null reference.</exception>
		public GeoTree(IShapeTester<IShape, TPos> tester)
		{
			if (tester == null)
				throw new ArgumentNullException("tester");
			_root = new GeoTreeNode(false, tester);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeoTree{TObj,TPos}"/> class that contains elements copied
		/// from the specified <paramref name="collection"/> and has sufficient capacity
		/// to accommodate the number of elements copied using the specified <paramref name="tester"/>.
		/// </summary>
		/// <param name="collection">The collection whose elements are copied to the new <see cref="GeoTree{TObj,TPos}"/>.</param>
		/// <param name="tester">The <see cref="ShapeTester{Search,Container}"/> to use when evaluating container of tyoe  <typeparamref name="TPos"/>.</param>
		/// <exception cref="ArgumentNullException">The collection or the tester is a null reference.</exception>
		public GeoTree(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<IShape, TPos> tester)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");
			if (tester == null)
				throw new ArgumentNullException("tester");
			// The root must be built before AddRange, since each add goes through _root.
			_root = new GeoTreeNode(false, tester);
			AddRange(collection);
		}

		#endregion

		#region Add & Remove

		/// <summary>
		/// Adds a <see cref="Geo{TObj,TPos}"/> to this <see cref="GeoTree{TObj,TPos}"/>.
		/// </summary>
		/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to add.</param>
		public override void Add(Geo<TObj, TPos> geo)
		{ _root.Add(geo); }

		/// <summary>
		/// Adds a <see cref="Geo{TObj,TPos}"/> containing the <paramref name="obj"/> and <paramref name="pos"/> to this <see cref="GeoTree{TObj,TPos}"/>.
		/// </summary>
		/// <param name="obj">The <typeparam name="TObj"/> object to add.</typeparam></param>
		/// <param name="pos">The <typeparam name="TPos"/> position/shape to add.</typeparam></param>
		public void Add(TObj obj, TPos pos)
		{ _root.Add(new Geo<TObj, TPos>(obj, pos)); }

		/// <summary>
		/// Removes the <see cref="Geo{TObj,TPos}"/> specified by <paramref name="geo"/> stored in this <see cref="GeoTree{TObj,TPos}"/>.
		/// </summary>
		/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to remove.</param>
		/// <returns>True if the <see cref="Geo{TObj,TPos}"/> was successfully removed, otherwise; false.</returns>
		public override bool Remove(Geo<TObj, TPos> geo)
		{ return _root.Remove(geo); }

		/// <summary>
		/// Removes the <see cref="Geo{TObj,TPos}"/> containing the <paramref name="obj"/> and <paramref name="pos"/> that is stored in this <see cref="GeoTree{TObj,TPos}"/>.
		/// </summary>
		/// <param name="obj">The <typeparam name="TObj"/> object to remove.</typeparam></param>
		/// <param name="pos">The <typeparam name="TPos"/> position/shape to remove.</typeparam></param>
		/// <returns>True if the <see cref="Geo{TObj,TPos}"/> was successfully removed, otherwise; false.</returns>
		public bool Remove(TObj obj, TPos pos)
		{ return _root.Remove(new Geo<TObj, TPos>(obj, pos)); }

		/// <summary>
		/// Removes all <see cref="Geo{TObj,TPos}"/>s that are associated with <paramref name="obj"/> stored in this <see cref="GeoTree{TObj,TPos}"/>.
		/// </summary>
		/// <param name="obj">The <typeparam name="TObj"/> object to remove.</typeparam></param>
		/// <returns>True if the <see cref="Geo{TObj,TPos}"/> was successfully removed, otherwise; false.</returns>
		public bool RemoveObject(TObj obj)
		{ return _root.RemoveObject(obj); }

		/// <summary>
		/// Removes all <see cref="Geo{TObj,TPos}"/>s that are associated with <paramref name="pos"/> stored in this <see cref="GeoTree{TObj,TPos}"/>.
		/// </summary>
		/// <param name="pos">The <typeparam name="TPos"/> position/shape to remove.</typeparam></param>
		/// <returns>True if the <see cref="Geo{TObj,TPos}"/> was successfully removed, otherwise; false.</returns>
		public bool RemovePosition(TPos pos)
		{ return _root.RemovePosition(pos); }

		#endregion

		#region Contains

		/// <summary>
		/// Removes all objects stored in this <see cref="GeoTree{TObj,TPos}"/>.
		/// </summary>
		public override void Clear()
		{ _root.Reset(); }

		/// <summary>
		/// Determines whether the <see cref="GeoTree{TObj,TPos}"/> contains a specific <see cref="Geo{TObj,TPos}"/>.
		/// The <paramref name="geo"/> is equal when both its object and <see cref="IShape"/> are equal.
		/// </summary>
		/// <param name="geo">The <see cref="Geo{TObj,TPos}"/> to check.</param>
		/// <returns>True if the <see cref="GeoTree{TObj,TPos}"/> contains the <see cref="Geo{TObj,TPos}"/>, otherwise; false.</returns>
		public override bool Contains(Geo<TObj, TPos> geo)
		{ return _root.Contains(geo); }

		/// <summary>
		/// Determines whether the <see cref="GeoTree{TObj,TPos}"/> contains the specified <paramref name="obj"/> and <paramref name="pos"/>.
		/// The <paramref name="obj"/> is equal when <see cref="Object.Equals(object)"/> is true, and the <paramref name="pos"/>
		/// equals an existing position/shape in the same cell.
		/// </summary>
		/// <param name="obj">The <typeparam name="TObj"/> object to check.</typeparam></param>
		/// <param name="pos">The <typeparam name="TPos"/> position/shape to check.</typeparam></param>
		/// <returns>True if the <see cref="GeoTree{TObj,TPos}"/> contains the <typeparamref name="TObj"/> with that <typeparamref name="TPos"/>, otherwise; false.</returns>
		public bool Contains(TObj obj, TPos pos)
		{ return _root.Contains(new Geo<TObj, TPos>(obj, pos)); }

		/// <summary>
		/// Determines whether this <see cref="GeoTree{TObj,TPos}"/> contains the specified <paramref name="obj"/> based on calling <see cref="Object.Equals(object)"/>.
		/// </summary>
		/// <param name="obj">The <typeparam name="TObj"/> object to check.</typeparam></param>
		/// <returns><c>true</c> if this <see cref="GeoTree{TObj,TPos}"/> contains the <typeparamref name="TObj"/>; else, <c>false</c>.</returns>
		public bool ContainsObject(TObj obj)
		{ return _root.Any(geo => geo.Object.Equals(obj)); }

		/// <summary>
		/// Determines whether this <see cref="GeoTree{TObj,TPos}"/> contains the specified <paramref name="pos"/> based on the <see cref="ShapeTester{Search,Container}"/>.
		/// </summary>
		/// <param name="pos">The <typeparam name="TPos"/> position/shape to check.</typeparam></param>
		/// <returns><c>true</c> if this <see cref="GeoTree{TObj,TPos}"/> contains the <typeparamref name="TPos"/>; else, <c>false</c>.</returns>
		public bool ContainsPosition(TPos pos)
		{ return _root.ContainsPosition(pos); }

		#endregion

		#region Enumeration
		
		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
		public override IEnumerator<Geo<TObj, TPos>> GetEnumerator()
		{ return _root.GetEnumerator(); }

		#endregion Enumeration

		#region Finding

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that 'at' contain the <paramref name="search"/> position/shape.
		/// If the <paramref name="search"/> position/shape is a point it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> point.
		/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which totally contain the <paramref name="search"/> shape.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that 'at' contain the <paramref name="search"/> position.</returns>
		public IEnumerable<Geo<TObj, TPos>> FindAt(IShape search)
		{ return _root.FindAt(search); }

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that 'within' contain the <paramref name="search"/> position/shape.
		/// If the <paramref name="search"/> position/shape is a point it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> point.
		/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which contain OR intersects with the <paramref name="search"/> shape.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that 'within' contain the <paramref name="search"/> position.</returns>
		public IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search)
		{ return _root.FindWithin(search); }

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that are totally contained within the <paramref name="search"/> position/shape.
		/// If the <paramref name="search"/> position/shape is a point it will throw an <see cref="InvalidOperationException"/> since it's impossible to totally contain a point.
		/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> shape.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that contain the <paramref name="search"/> position.</returns>
		public IEnumerable<Geo<TObj, TPos>> FindContains(IShape search)
		{ return _root.FindContains(search); }

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that intersect with the <paramref name="search"/> position/shape.
		/// If the <paramref name="search"/> position/shape is a point it will return all <see cref="Geo{TObj, TPos}"/>s which contain the <paramref name="search"/> point.
		/// If the <paramref name="search"/> position/shape is a <see cref="IShape"/> it will return all <see cref="Geo{TObj, TPos}"/>s which are contained by OR intersect with the <paramref name="search"/> shape.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that intersect with the <paramref name="search"/> position.</returns>
		public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search)
		{ return _root.FindIntersectsWith(search); }

		#region Finding Approximate Results

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they 'at' contain the <paramref name="search"/> position/shape.
		/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
		/// To get a very fast initial approximation this is by far the most efficient method.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they 'at' contain the <paramref name="search"/> position.</returns>
		/// <example>
		/// The <paramref name="search"/> is a pos at p (x, y) as shown by  the pink-blue cross below; The set will likely contain:
		/// <br/><br/>{o(a), o(b), o(d), o(e), o(f, o(g), o(h), o(i)},
		/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby  containers (cyan squares).
		/// +--------+--------+--------+
		/// | .      |        |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
		/// |  .(a)  |    .(b)|        | each one has an associated object 'o'.<br/><br/>
		/// +--------+--------+--------+<br/>
		/// |        | O      |     (c)|
		/// |        |    O   |     O  |
		/// |        |      O |     O  |
		/// +--------+--------+--------+<br/>
		/// |        |  O     |O       |
		/// |   (d)O |  X     |    O   |           X<br/>
		/// |      O |+ p     |        |
		/// +--------+--------+--------+<br/>
		/// |      O |        | O    ..|
		/// |     O ..(f)   O..(g)  .O | The set of shapes is divided recursively
		/// |   O.   | O (e) O|      O | into sub rectangles - called containers, <br/>
		/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
		/// |        |        |        |
		/// |    O   |     O  |       O| The center cross cuts the container (magenta)<br/>
		/// | O    (h)|      O |(i)    O|| into four quadrants. Shapes that are
		/// +--------+--------+--------+ totally in a quadrant belong to it<br/>
		/// |        |        |        | - container, shapes that 'touch' the split<br/>
		/// |        |        |        | belong to the container itself.
		/// +--------+--------+--------+
		/// | </example>
		public IEnumerable<Geo<TObj, TPos>> FindAtApproximate(IShape search)
		{ return _root.FindAtApproximate(search); }

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they 'within' contain the <paramref name="search"/> position/shape.
		/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
		/// To get a very fast initial approximation this is by far the most efficient method.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they 'within' contain the <paramref name="search"/> position.</returns>
		/// <example>
		/// The <paramref name="search"/>.is a pos at p (x, y) or shape s as shown by  the pink-blue cross below; The set will likely contain:
		/// <br/><br/>{o(c), o(d), o(e), o(f), o(g), o(h), o(i)},
		/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby containers (cyan squares).
		/// +--------+--------+--------+
		/// | .      | s      |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
		/// |  .(a)  |s  .(b) |        | each one has an associated object 'o'.<br/><br/>
		/// +--------+--------+--------+<br/>
		/// | s      | O      |     (c)|
		/// |s       |    O   |     O  |
		/// |       s|      O |     O  |
		/// +--------+--------+--------+<br/>
		/// |s       |  O     |O       |
		/// |   (d)Os|  X    s|    O   |           X<br/>
		/// |       s|+ p    s|        |
		/// +--------+--------+--------+<br/>
		/// |      O |s       | O    ..|
		/// |     O ..(f)   O..(g)  .O| The set of shapes is divided recursively
		/// |   O.   | O (e) O|      O| into sub rectangles - called containers,<br/>
		/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
		/// |        | s      |        |
		/// |    O   | s   O  |       O| The center cross cuts the container (magenta)<br/>
		/// | O    (h)|  s  O s|(i)    O|| into four quadrants. Shapes that are totally<br/>
		/// +--------+--------+--------+ in a quadrant belong to it - container, shapes that 'touch' the line<br/>
		/// |        | s s s s|        | belong to the container itself.
		/// +--------+--------+--------+
		/// | </example>
		public IEnumerable<Geo<TObj, TPos>> FindWithinApproximate(IShape search)
		{ return _root.FindWithinApproximate(search); }

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they are totally contained within the <paramref name="search"/> position/shape.
		/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
		/// To get a very fast initial approximation this is by far the most efficient method.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they are contained by the <paramref name="search"/> position.</returns>
		/// <example>
		/// The <paramref name="search"/>.is a pos at p (x, y) or shape s as shown by  the pink-blue cross below; The set will likely contain:
		/// <br/><br/>{o(a), o(d), o(e), o(f), o(h), o(g), o(i)},
		/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby containers (cyan squares).
		/// +--------+--------+--------+
		/// | .      | s      |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
		/// |  .(a)  |s  .(b) |        | each one has an associated object 'o'.<br/><br/>
		/// +--------+--------+--------+<br/>
		/// | s      | O      |     (c)|
		/// |s       |    O   |     O  |
		/// |       s|      O |     O  |
		/// +--------+--------+--------+<br/>
		/// |s       |  O     |O       |
		/// |   (d)Os|  X    s|    O   |           X<br/>
		/// |       s|+ p    s|        |
		/// +--------+--------+--------+<br/>
		/// |      O |s       | O    ..|
		/// |     O ..(f)   O..(g)  .O| The set of shapes is divided recursively
		/// |   O.   | O (e) O|      O| into sub rectangles - called containers,<br/>
		/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
		/// |        | s      |        |
		/// |    O   | s   O  |       O| The center cross cuts the container (magenta)<br/>
		/// | O    (h)|  s  O s|(i)    O|| into four quadrants. Shapes that are totally<br/>
		/// +--------+--------+--------+ in a quadrant belong to it - container, shapes that a 'touch' the line<br/>
		/// |        | s s s s|        | belong to the container itself.
		/// +--------+--------+--------+
		/// | </example>
		public IEnumerable<Geo<TObj, TPos>> FindContainsApproximate(IShape search)
		{ return _root.FindContainsApproximate(search); }

		/// <summary>
		/// Searches the <see cref="GeoTree{TObj,TPos}"/> for all <see cref="Geo{TObj, TPos}"/>s that "smell" like they intersect with the <paramref name="search"/> position/shape.
		/// The result is generated very quickly since all <see cref="Geo{TObj, TPos}"/>s no further away than the nearest neighbors are returned; as such, false positives are expected.
		/// To get a very fast initial approximation this is by far the most efficient method.
		/// The set of <see cref="Geo{TObj, TPos}"/>s that at 'local' or 'neighboring' containers, and not the set of <see cref="Geo{TObj, TPos}"/>s
		/// that are totally contained in this container; instead the container is just the smallest indivisible containers used with which to divide shapes.
		/// </summary>
		/// <param name="search">The position/shape to search for.</param>
		/// <returns>An <see cref="IEnumerable{Geo}"/> with all <see cref="Geo{TObj,TPos}"/>s that "smell" like they intersect with the <paramref name="search"/> position.</returns>
		/// <example>
		/// The <paramref name="search"/> is a position p (x, y) as shown by  the pink-blue cross below; The set will likely contain:
		/// <br/><br/>{o(a), o(b), o(c), o(d), o(e), o(f), o(g), o(h), o(i)},
		/// <br/><br/>which are all the objects in the same 'container' (magenta square), plus those in nearby containers (cyan squares).
		/// <br/>The additional shapes {o(b), o(c)} that intersect with but are not contained within the container are much more likely to be found using <code>FindContains()</code>
		/// +--------+--------+--------+
		/// | .      | s      |      O | The dots '.' represent positions, while the circles 'O' represent shapes;<br/>
		/// |  .(a)  |s  .(b) |        | each one has an associated object 'o'.<br/><br/>
		/// +--------+--------+--------+<br/>
		/// | s      | O      |     (c)|
		/// |s       |    O   |     O  |
		/// |       s|      O |     O  |
		/// +--------+--------+--------+<br/>
		/// |s       |  O     |O       |
		/// |   (d)Os|  X    s|    O   |           X<br/>
		/// |       s|+ p    s|        |
		/// +--------+--------+--------+<br/>
		/// |      O |s       | O    ..|
		/// |     O ..(f)   O..(g)  .O| The set of shapes is divided recursively
		/// |   O.   | O (e) O|      O| into sub rectangles - called containers,<br/>
		/// +--------+--------+--------+ each container has a maximum number of shapes.<br/>
		/// |        | s      |        |
		/// |    O   | s   O  |       O| The center cross cuts the container (magenta)<br/>
		/// | O    (h)|  s  O s|(i)    O|| into four quadrants. Shapes that are totally<br/>
		/// +--------+--------+--------+ in a quadrant belong to it - container, shapes that a 'touch' the line<br/>
		/// |        | s s s s|        | belong to the container itself.
		/// +--------+--------+--------+
		/// | </example>
		public IEnumerable<Geo<TObj, TPos>> FindIntersectsWithApproximate(IShape search)
		{ return _root.FindIntersectsWithApproximate(search); }
		#endregion Finding Approximate Results

		#endregion
	}
}
