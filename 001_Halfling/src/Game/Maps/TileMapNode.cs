/*
 * Splits a rectangular map into a binary tree of regions, keeps tiles only in the leaves, and
 * records for each node the inclusive range of draw indices that each texture/mode batch covers in
 * its subtree. With these ranges a visible area can be drawn with few range calls. Tiles are
 * routed in with AddTile, then PrepareForRendering runs once, visiting child1 before child2 so
 * that every batch's indices come out contiguous per subtree. Draw either tests regions as it goes
 * or replays a MapDrawInfo built by MakeDrawInfo. ReplaceTile changes one tile's type, reports the
 * batch edits through callbacks, and repairs the ranges along its path and in every subtree that
 * follows it.
 */
using System;
using System.Collections.Generic;

using Halfling.Geometry.Dim2;
using Halfling.Graphics;

namespace Halfling.Game.Maps
{
    internal class TileMapNode<TKey, TTileType> where TKey : struct where TTileType : ITileType
    {
        #region Implementation details

        // Hardcoded arbitrary constant. May be tuned later.
        private const double _drawParentThreshold = 0.7f;


        /// <summary>
        /// Area covered by this node; the two children split it exactly, and child1's region alone
        /// decides routing in AddTile and ReplaceTileAndGetInfo.
        /// </summary>
        private readonly Rect _region;
        /// <summary>
        /// Both children are null at leaves and both set otherwise; child1 is the top or left part
        /// and comes first in draw-index order.
        /// </summary>
        private readonly TileMapNode<TKey, TTileType> _child1;
        private readonly TileMapNode<TKey, TTileType> _child2;
        /// <summary>
        /// Remaining depth below this node; 0 marks a leaf, the only kind of node that holds tiles.
        /// </summary>
        private readonly int level;
        /// <summary>
        /// Null at the root; GetHighIndex climbs through it.
        /// </summary>
        private readonly TileMapNode<TKey, TTileType> _parent;
        /// <summary>
        /// Filled only at leaves. Its order matters: GetBatchIndexOffset derives a tile's position
        /// within its batch from the visible tiles that come before it in this list.
        /// </summary>
        private readonly List<NodeTile<TKey>> _tiles = new List<NodeTile<TKey>>();

        /// <summary>
        /// The indices into the tile collection. The indices refer to their placement within the batch, not which batch.
        /// </summary>
        private readonly Dictionary<BatchKey, DrawIndices> _drawIndices = new Dictionary<BatchKey, DrawIndices>();



        /// <summary>
        /// The lowest and highest draw index of one batch.
        /// </summary>
        private struct DrawIndices
        {
            /// <summary>
            /// Both bounds are inclusive; High &lt; Low marks an empty range, which appears when
            /// replacements take every tile of a batch out of a subtree or when a leaf gets a fresh
            /// entry just before an insert.
            /// </summary>
            public int Low;
            public int High;

            public DrawIndices(int low, int high)
            {
                this.Low = low;
                this.High = high;
            }
        }
        #endregion

        /// <summary>
        /// Builds the whole subtree at once, numLevels levels below this node, so the tree ends
        /// with 2^numLevels leaves (numLevels 0 gives a single leaf).
        /// </summary>
        public TileMapNode(Rect region, int numLevels, Vector tileSize, TileMapNode<TKey, TTileType> parent)
        {
            _region = region;
            level = numLevels;
            _parent = parent;

            if (numLevels > 0)
            {
                // split region, create child nodes
                if (region.Height >= region.Width)
                {
                    // The cut is snapped to the tile grid so that no tile straddles both children,
                    // and odd counts round down: Top 0, Height 90 and tiles 10 high give 9 rows, 4
                    // of them (midY 40) to child1 and 5 to child2.
                    double midY = region.Top + ((int)((region.Height / tileSize.Y) / 2)) * tileSize.Y;
                    _child1 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(region.Left, region.Top, region.Right, midY), numLevels - 1, tileSize, this);
                    _child2 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(region.Left, midY, region.Right, region.Bottom), numLevels - 1, tileSize, this);
                }
                else
                {
                    double midX = region.Left + ((int)((region.Width / tileSize.X) / 2)) * tileSize.X;
                    _child1 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(region.Left, region.Top, midX, region.Bottom), numLevels - 1, tileSize, this);
                    _child2 = new TileMapNode<TKey, TTileType>(Rect.FromEdges(midX, region.Top, region.Right, region.Bottom), numLevels - 1, tileSize, this);
                }
            }
        }

        /// <summary>
        /// Only child1's region is tested, against the tile's whole Rect; any tile it does not
        /// contain goes to child2 with no further check. Tiles must be added before
        /// PrepareForRendering, the only place that gives leaf tiles draw indices.
        /// </summary>
        public void AddTile(NodeTile<TKey> t)
        {
            if (level > 0)
            {
                Rect r = _child1._region;
                if (r.Contains(t.Position))
                    _child1.AddTile(t);
                else
                    _child2.AddTile(t);
            }
            else
                _tiles.Add(t);
        }

        /// <summary>
        /// Public entry to ReplaceTileAndGetInfo; the change record it returns only matters to
        /// ancestors, and the root has none.
        /// </summary>
        public void ReplaceTile(Rect pos, TKey type, ITileSet<TKey, TTileType> tileSet, RemoveTileCallback remove, InsertTileCallback insert, ReplaceTileCallback replace)
        {
            // We don't actually need this reference - we're just using this to supress a warning about not using the return value of a method.
            TileReplacedInfo unused = ReplaceTileAndGetInfo(pos, type, tileSet, remove, insert, replace);
        }

        /// <summary>
        /// Assigns draw ranges bottom-up. prepare must return consecutive indices within each batch
        /// in the order tiles are visited here (leaves from child1 to child2, tiles in list order),
        /// otherwise an exception is thrown. Call it once: on a second pass an internal node's
        /// Dictionary.Add meets keys it already holds and throws.
        /// </summary>
        public void PrepareForRendering(PrepareTileCallback prepare, ITileSet<TKey, TTileType> tileSet)
        {
            if (level == 0)
            {
                for (int i = 0; i < _tiles.Count; i++)
                {
                    NodeTile<TKey> t = _tiles[i];

                    // Get tile at position
                    TileDrawInfo? tInfo = tileSet[t.Type].MakeDrawInfo(t.Position);
                    // Tiles with no draw info get no index, and GetBatchIndexOffset skips them by
                    // this flag, so the flag must be stored back into the list.
                    t.Visible = tInfo.HasValue;
                    _tiles[i] = t;

                    if (tInfo != null)
                    {
                        int index = prepare(tInfo.Value);

                        BatchKey key = new BatchKey(tInfo.Value.Texture, tInfo.Value.TextureMode);

                        if (_drawIndices.ContainsKey(key))
                        {
                            DrawIndices info = _drawIndices[key];
                            // A new index may only extend the range by one: if this leaf's range
                            // for the key is 4..6, the next tile in that batch must get 7.
                            if (info.High + 1 != index)
                            {
                                // We want to supress this, because it's both "impossible" and "not a problem" - it just means our draw indice calculations in one section of the code are flawed.
                                // I'll leave it exposed though, in case someone reading the code finds some crazy flaw that I don't.
                                throw new Exception("Internal error: unexpected tile draw indices.");
                            }
                            info.High = index;
                            _drawIndices[key] = info;
                        }
                        else
                        {
                            DrawIndices info = new DrawIndices(index, index); // Start and end at the same point.
                            _drawIndices.Add(key, info);
                        }
                    }
                }
            }
            else
            {
                _child1.PrepareForRendering(prepare, tileSet);
                _child2.PrepareForRendering(prepare, tileSet);

                // Child1's ranges are copied unchanged, then child2's are appended to them.
                foreach (KeyValuePair<BatchKey, DrawIndices> oneIndice in _child1._drawIndices)
                {
                    BatchKey key = oneIndice.Key;
                    DrawIndices info = oneIndice.Value;
                    _drawIndices.Add(key, info);
                }

                foreach (KeyValuePair<BatchKey, DrawIndices> oneIndice in _child2._drawIndices)
                {
                    BatchKey key = oneIndice.Key;
                    DrawIndices second = oneIndice.Value;

                    if (_drawIndices.ContainsKey(key))
                    {
                        DrawIndices first = _drawIndices[key];
                        // The two halves must touch: child1 3..5 and child2 6..8 merge into 3..8,
                        // while child2 starting at 7 throws.
                        if (first.High + 1 != second.Low)
                            throw new Exception("Internal error: unexpected tile draw indices.");
                        first.High = second.High;
                        _drawIndices[key] = first;
                    }
                    else
                        _drawIndices.Add(key, second);
                }
            }
        }

        /// <summary>
        /// Draws this subtree's tiles of one texture and mode that lie in region, through callback,
        /// as a few contiguous ranges. A node without the key is skipped whole, since no tile below
        /// it uses that batch.
        /// </summary>
        public void Draw(Display dis, Rect region, Texture tex, TextureMode tMode, DrawRangeCallback callback)
        {
            BatchKey key = new BatchKey(tex, tMode);
            if (_drawIndices.ContainsKey(key))
            {
                DrawIndices info = _drawIndices[key];
                // Range emptied by replacements; nothing to draw.
                if (info.High < info.Low)
                    return;

                // Leaves draw their whole range without testing region; a parent only descends
                // into children that intersect it.
                if (level == 0)
                {
                    callback(dis, tex, tMode, info.Low, info.High);
                    return;
                }

                var quadOverlap = region.FindIntersection(_region);
                if (quadOverlap != null)
                {
                    // For example, a 100×100 node with an 80×100 part in view gives 0.8, which
                    // passes the 0.7 threshold, so the node's range is drawn in one call instead
                    // of descending.
                    double percentOverlap = quadOverlap.Value.Area / _region.Area;
                    if (percentOverlap >= _drawParentThreshold)
                    {
                        callback(dis, tex, tMode, info.Low, info.High);
                        return;
                    }
                }

                    // Below the threshold, or with no overlap at all, each child is visited only
                    // if it intersects region.
                    Rect r = _child1._region;
                    if (r.IntersectsWith(region)) _child1.Draw(dis, region, tex, tMode, callback);

                    r = _child2._region;
                    if (r.IntersectsWith(region)) _child2.Draw(dis, region, tex, tMode, callback);
            }
        }

        /// <summary>
        /// Replays the choices MakeDrawInfo already made, so the area tests run once per view
        /// rather than once per texture and mode. drawInfo's child links are followed in step with
        /// _child1 and _child2, so it must come from this tree.
        /// </summary>
        public void Draw(Display dis, MapDrawInfo drawInfo, Texture tex, TextureMode tMode, DrawRangeCallback callback)
        {
            BatchKey key = new BatchKey(tex, tMode);
            if (_drawIndices.ContainsKey(key))
            {
                DrawIndices info = _drawIndices[key];
                if (info.High < info.Low)
                    return;

                if (drawInfo.drawAll)
                {
                    callback(dis, tex, tMode, info.Low, info.High);
                    return;
                }

                if (drawInfo.child1 != null)
                    _child1.Draw(dis, drawInfo.child1, tex, tMode, callback);

                if (drawInfo.child2 != null)
                    _child2.Draw(dis, drawInfo.child2, tex, tMode, callback);
            }
        }

        /// <summary>
        /// Makes the same choices as Draw(Rect, ...) but without a batch key, so one result serves
        /// every batch. A null child entry means that child misses region; an internal node whose
        /// children both miss gets drawAll false and no entries, so nothing is drawn under it.
        /// </summary>
        public MapDrawInfo MakeDrawInfo(Rect region)
        {
            MapDrawInfo info = new MapDrawInfo();

            if (level == 0)
            {
                info.drawAll = true;
            }
            else
            {
                var quadOverlap = region.FindIntersection(_region);
                if (quadOverlap != null)
                {
                    double percentOverlap = quadOverlap.Value.Area / _region.Area;
                    if (percentOverlap >= _drawParentThreshold)
                    {
                        info.drawAll = true;
                        return info;
                    }
                }

                    Rect r = _child1._region;
                    if (r.IntersectsWith(region)) info.child1 = _child1.MakeDrawInfo(region);

                    r = _child2._region;
                    if (r.IntersectsWith(region)) info.child2 = _child2.MakeDrawInfo(region);
            }

            return info;
        }

        #region Tile Replace Helpers

        /// <summary>
        /// Used by the tile replace methods to provide information about how the tile draw indices must be adjusted.
        /// </summary>
        private class TileReplacedInfo
        {
            // Both of these will be null if there is no adjustment needed.
            public BatchKey? OldKey;
            public BatchKey? NewKey;

            public TileReplacedInfo(BatchKey? oldKey, BatchKey? newKey)
            {
                OldKey = oldKey;
                NewKey = newKey;
            }
        }

        /// <summary>
        /// Walks down to the leaf holding pos, changes the tile's type there, and repairs this
        /// node's ranges on the way back up. Returns null when the tile already had that type or
        /// when its slot is overwritten in place; otherwise returns which batch lost an index and
        /// which gained one.
        /// </summary>
        private TileReplacedInfo ReplaceTileAndGetInfo(Rect pos, TKey type, ITileSet<TKey, TTileType> tileSet, RemoveTileCallback remove, InsertTileCallback insert, ReplaceTileCallback replace)
        {
            if (level > 0)
            {
                Rect r = _child1._region;
                if (r.Contains(pos))
                {
                    TileReplacedInfo info = _child1.ReplaceTileAndGetInfo(pos, type, tileSet, remove, insert, replace);
                    if (info != null)
                    {
                        // Child1's indices will already have been adjusted
                        // so we need to adjust our indices

                        // Old key
                        if (info.OldKey.HasValue && _drawIndices.ContainsKey(info.OldKey.Value))
                        {
                            DrawIndices info2 = _drawIndices[info.OldKey.Value];
                            // This subtree now has one index fewer in the old batch, so its range
                            // ends one earlier.
                            info2.High--;
                            _drawIndices[info.OldKey.Value] = info2;
                        }
                        // New key
                        if (info.NewKey.HasValue)
                        {
                            if (_drawIndices.ContainsKey(info.NewKey.Value))
                            {
                                DrawIndices info2 = _drawIndices[info.NewKey.Value];
                                // One more index in the new batch inside this subtree moves the
                                // range's end up by one.
                                info2.High++;
                                _drawIndices[info.NewKey.Value] = info2;
                            }
                            else
                                _drawIndices[info.NewKey.Value] = _child1._drawIndices[info.NewKey.Value];
                        }

                        // Everything in child2 comes after child1 in batch order, so its ranges
                        // slide down by one in the old batch and up by one in the new. When the
                        // change lies in child2, nothing inside this node follows it; an ancestor
                        // reached through its child1 side shifts the rest.
                        _child2.AdjustIndices(info.OldKey, info.NewKey);
                    }
                    return info;
                }
                else
                {
                    TileReplacedInfo info = _child2.ReplaceTileAndGetInfo(pos, type, tileSet, remove, insert, replace);
                    if (info != null)
                    {
                        // Child2's indices will already have been adjusted
                        // so we need to adjust our indices

                        // Old key
                        if (info.OldKey.HasValue && _drawIndices.ContainsKey(info.OldKey.Value))
                        {
                            DrawIndices info2 = _drawIndices[info.OldKey.Value];
                            info2.High--;
                            _drawIndices[info.OldKey.Value] = info2;
                        }
                        // New key
                        if (info.NewKey.HasValue)
                        {
                            if (_drawIndices.ContainsKey(info.NewKey.Value))
                            {
                                DrawIndices info2 = _drawIndices[info.NewKey.Value];
                                info2.High++;
                                _drawIndices[info.NewKey.Value] = info2;
                            }
                            else
                                _drawIndices[info.NewKey.Value] = _child2._drawIndices[info.NewKey.Value];
                        }
                    }
                    return info;
                }
            }
            else
            {
                // Throws KeyNotFoundException if no tile in this leaf has exactly this Rect.
                int tIndex = GetTileIndex(pos);
                NodeTile<TKey> tile = _tiles[tIndex];

                if (!(tile.Type.Equals(type))) // Will this be a change?
                {
                    // We know the key changes and thus draw indices change.

                    // Get old tile info
                    ITileType oldType = (ITileType)tileSet[tile.Type];
                    ITileType newType = (ITileType)tileSet[type];

                    TileDrawInfo? oldDrawInfo = oldType.MakeDrawInfo(pos);
                    TileDrawInfo? newDrawInfo = newType.MakeDrawInfo(pos);

                    // The indices stay in place only when the texture and mode are the same and both
                    // tiles are visible. Any other case moves the tile between batches or in or out of
                    // visibility.
                    if (oldType.Texture != newType.Texture || oldType.TextureMode != newType.TextureMode || !oldDrawInfo.HasValue || !newDrawInfo.HasValue)
                    {
                        // The textures are not the same, so we need to replace the old tile with the new one
                        BatchKey oldKey = new BatchKey(oldType.Texture, oldType.TextureMode);

                        // remove gets the tile's position in the batch; for example, Low 10 plus
                        // two earlier visible tiles of the same batch gives 12. The offset must be
                        // read before RemoveAt below shifts the list.
                        if (oldDrawInfo.HasValue)
                        {
                            // Remove old tile
                            DrawIndices info = _drawIndices[oldKey];
                            int realIndex = info.Low + GetBatchIndexOffset(tIndex, tileSet); // Index has to account for the tiles that use the same batch.
                            remove(oldType.Texture, oldType.TextureMode, realIndex);
                            info.High--;
                            _drawIndices[oldKey] = info;
                        }

                        // Update our tile
                        _tiles.RemoveAt(tIndex);

                        // Insert new tile
                        BatchKey newKey = new BatchKey(newType.Texture, newType.TextureMode);

                        if (newDrawInfo.HasValue)
                        {
                            // A leaf with no tiles in this batch yet starts an empty range right
                            // after the batch's last index in earlier leaves: if that ends at 5
                            // the range becomes 6..5 and the insert lands at 6; -1 from
                            // GetHighIndex gives 0..-1.
                            if (!_drawIndices.ContainsKey(newKey))
                            {
                                int low = GetHighIndex(newKey, this) + 1;
                                int high = low - 1;
                                DrawIndices i = new DrawIndices(low, high);
                                _drawIndices.Add(newKey, i);
                            }

                            DrawIndices info = _drawIndices[newKey];
                            // The new tile goes at the end of this leaf's range here and at the
                            // end of _tiles below, which keeps list order and batch order in step
                            // for GetBatchIndexOffset.
                            insert(info.High + 1, newDrawInfo.Value);
                            info.High++;
                            _drawIndices[newKey] = info;
                        }

                        _tiles.Add(new NodeTile<TKey>(pos, type, newDrawInfo.HasValue));

                        // Only a batch that really lost or gained an index is reported, so
                        // ancestors change nothing for an invisible side.
                        return new TileReplacedInfo((oldDrawInfo.HasValue) ? new BatchKey?(oldKey) : null, (newDrawInfo.HasValue) ? new BatchKey?(newKey) : null);
                    }
                    else
                    {
                        // Just replace the old tile with the new one
                        Texture texture = tileSet[tile.Type].Texture;
                        TextureMode tMode = tileSet[tile.Type].TextureMode;
                        BatchKey key = new BatchKey(texture, tMode);
                        // Uses the old type's key; texture and mode both match, so the slot comes
                        // from the shared key's range.
                        int index = _drawIndices[key].Low + GetBatchIndexOffset(tIndex, tileSet);
                        // Same batch and both visible: the slot is overwritten in place, no range
                        // changes, and null is returned.
                        replace(index, newDrawInfo.Value);
                        _tiles[tIndex] = new NodeTile<TKey>(pos, type, true);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adjust the draw indices of this node as well as all child nodes.
        /// </summary>
        /// <param name="oldKey"></param>
        /// <param name="newKey"></param>
        private void AdjustIndices(BatchKey? oldKey, BatchKey? newKey)
        {
            // A key absent here is absent from every descendant too, because a node's ranges are
            // built from its children's, so subtrees holding neither key are skipped.
            bool oldKeyExists = oldKey != null && _drawIndices.ContainsKey(oldKey.Value);
            bool newKeyExists = newKey != null && _drawIndices.ContainsKey(newKey.Value);

            if (level > 0 && (oldKeyExists || newKeyExists))
            {
                _child1.AdjustIndices(oldKey, newKey);
                _child2.AdjustIndices(oldKey, newKey);
            }

            if (oldKeyExists)
            {
                DrawIndices info = _drawIndices[oldKey.Value];
                // Both ends shift because all of this subtree's indices in the old batch lie after
                // the removed one; for example, 7..9 becomes 6..8.
                info.Low--;
                info.High--;
                _drawIndices[oldKey.Value] = info;
            }
            if (newKeyExists)
            {
                DrawIndices info = _drawIndices[newKey.Value];
                info.Low++;
                info.High++;
                _drawIndices[newKey.Value] = info;
            }
        }

        /// <summary>
        /// Returns the highest index of key among tiles that come before the start leaf in draw
        /// order, or -1 if there are none. Started as GetHighIndex(key, this) on the leaf, it
        /// climbs through the parents: a parent reached from child1 holds nothing earlier and keeps
        /// climbing, while one reached from child2 answers with child1's High if child1 holds the
        /// key.
        /// </summary>
        private int GetHighIndex(BatchKey key, TileMapNode<TKey, TTileType> stopAt)
        {
            if (level == 0)
            {
                if (stopAt != this)
                {
                    if (_drawIndices.ContainsKey(key))
                        return _drawIndices[key].High;
                    else if (_parent != null)
                        return _parent.GetHighIndex(key, this);
                    else
                        return -1;
                }
                else if (_parent != null)
                    return _parent.GetHighIndex(key, this);
                else
                    return -1;
            }
            else
            {
                if (_child1 != stopAt)
                {
                    if (_child2 != stopAt)
                    {
                        if (_drawIndices.ContainsKey(key))
                            return _drawIndices[key].High;
                        else if (_parent != null)
                            return _parent.GetHighIndex(key, this);
                        else
                            return -1;
                    }
                    else
                    {
                        if (_child1._drawIndices.ContainsKey(key))
                            return _child1._drawIndices[key].High;
                        else if (_parent != null)
                            return _parent.GetHighIndex(key, this);
                        else
                            return -1;
                    }
                }
                else
                {
                    if (_parent != null)
                        return _parent.GetHighIndex(key, this);
                    else
                        return -1;
                }
            }
        }

        private int GetTileIndex(Rect pos)
        {
            for (int i = 0; i < _tiles.Count; i++)
            {
                // Exact Rect equality, so pos must match the stored Position, not merely overlap
                // it.
                if (_tiles[i].Position == pos)
                    return i;
            }
            throw new KeyNotFoundException("No tile at the specified position exists.");
        }

        /// <summary>
        /// The tile's position within this leaf's part of its batch, found by counting the visible
        /// tiles before it in _tiles that share its texture and mode. With [A tex1, B tex2, C tex1
        /// hidden, D tex1], D gets 1. The tile's current type is used, so during a replacement this
        /// must run before _tiles changes.
        /// </summary>
        private int GetBatchIndexOffset(int tileIndex, ITileSet<TKey, TTileType> tileSet)
        {
            NodeTile<TKey> tile = _tiles[tileIndex];
            int offset = 0;

            for (int i = 0; i < tileIndex; i++)
            {
                if (_tiles[i].Visible)
                {
                    if ((tileSet[_tiles[i].Type].Texture == tileSet[tile.Type].Texture) && (tileSet[_tiles[i].Type].TextureMode == tileSet[tile.Type].TextureMode))
                        offset++;
                }
            }

            return offset;
        }
        #endregion
    }
}
