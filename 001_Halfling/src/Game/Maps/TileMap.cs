using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// A simple map of tiles. This class is intended for use in small to medium-sized games that are only 2D or which prefer using 2D representations of the environment. Bigger games may want a more robust management system, as this one does not mix well with 3D.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys used to index tile types.</typeparam>
    /// <typeparam name="TTileType">The type of tile types the map uses.</typeparam>
    [AutoPortableHashable]
    public class TileMap<TKey, TTileType> : IRenderable, IEnumerable<Tile<TKey, TTileType>>, IGenericSerializable, IDisposable
        where TKey : struct
        where TTileType : ITileType
    {
        #region Fields
        /// <summary>
        /// Holds the tiles.
        /// </summary>
        [PortableHash]
        private readonly TKey[,] _tiles;
        /// <summary>
        /// The list of batches used to render.
        /// </summary>
        private readonly Dictionary<BatchKey, QuadList> _batches = new Dictionary<BatchKey, QuadList>();
        /// <summary>
        /// The root of the draw tree.
        /// </summary>
        private readonly TileMapNode<TKey, TTileType> _drawRoot;
        /// <summary>
        /// Indicates if the tile map is disposed or not.
        /// </summary>
        private bool _disposed;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the tile at the specified location.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns>A copy of the tile information at the specified location.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when x or y are outside the bounds of the map.</exception>
        public Tile<TKey, TTileType> this[int x, int y]
        {
            get
            {
                // Bounds are checked here so an out-of-range coordinate raises
                // ArgumentOutOfRangeException naming the axis, instead of the array's
                // IndexOutOfRangeException.
                if (x < 0 || x >= Width)
                {
                    throw new ArgumentOutOfRangeException("x");
                }
                if (y < 0 || y >= Height)
                {
                    throw new ArgumentOutOfRangeException("y");
                }
                // A new Tile is built on every access, and TKey is a struct, so changing the
                // returned value never changes the map. Use SetTile to edit.
                return new Tile<TKey, TTileType>(x, y, TileSize, _tiles[x, y], TileSet);
            }
        }

        /// <summary>
        /// The tile set that describes the kinds of tiles in the map.
        /// </summary>
        public ITileSet<TKey, TTileType> TileSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the number of units in the x and y directions.
        /// </summary>
        public Vector PixelSize
        {
            get
            {
                // Size in map units. For example, 10 by 8 tiles of 32 by 32 give 320 by 256.
                return new Vector(Width * TileSize.X, Height * TileSize.Y);
            }
        }

        /// <summary>
        /// Gets the width of the tile map in tiles.
        /// </summary>
        public int Width
        {
            get
            {
                // The backing array is indexed [x, y] throughout, so dimension 0 is the width and
                // dimension 1 is the height.
                return _tiles.GetLength(0);
            }
        }

        /// <summary>
        /// Gets the height of the tile map in tiles.
        /// </summary>
        public int Height
        {
            get
            {
                return _tiles.GetLength(1);
            }
        }

        /// <summary>
        /// Gets the height and width of each tile.
        /// </summary>
        public Vector TileSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a rectangle that bounds the tile map with edges following the tile map's edges.
        /// </summary>
        public Rect BoundingRect
        {
            // The map always starts at the origin. The draw tree bounds and the search helpers,
            // which compute pixel rects as tile index times tile size, depend on this.
            get { return new Rect(Vector.Zero, PixelSize); }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Creates a new tile map filled with a single tile type.
        /// </summary>
        /// <param name="dis">The display the tile map will be rendered to.</param>
        /// <param name="tileSet">The tile set that describes the kinds of tiles in the map.</param>
        /// <param name="width">The number of tiles wide the map will be.</param>
        /// <param name="height">The number of tiles high the map will be.</param>
        /// <param name="tileSize">The height and width of each tile.</param>
        /// <param name="bspCellSize">
        /// The size of the cells the binary draw tree uses to do look-ups.
        /// Determines the quality of the look-ups and the size of the draw tree.
        /// Must be of the form k * 2^n with k, n in the set of integers, and not zero.
        /// </param>
        /// <param name="blankType">The key of the tile type every tile starts with.</param>
        public TileMap(Display dis, ITileSet<TKey, TTileType> tileSet, int width, int height, Vector tileSize, Vector bspCellSize, TKey blankType)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (tileSet == null)
            {
                throw new ArgumentNullException("tileSet");
            }
            TileSet = tileSet;
            TileSize = tileSize;
            // A negative width or height makes the array allocation throw OverflowException before
            // any tiles are set.
            _tiles = new TKey[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    _tiles[x, y] = blankType;
                }
            }
            Rect bounds = BoundingRect;
            // Draw-tree depth is the sum of the rounded base-2 logarithms of how many cells fit
            // along each axis. For example, a 512 by 256 map with 64 by 64 cells gives 3 + 2 = 5.
            // The + .5 rounds to the nearest integer because the cast truncates: a ratio of 6
            // gives 2.585 + .5, which becomes 3.
            int tileCount = (int)(Math.Log(bounds.Width / bspCellSize.X, 2.0) + .5) + (int)(Math.Log(bounds.Height / bspCellSize.Y, 2.0) + .5);
            _drawRoot = new TileMapNode<TKey, TTileType>(bounds, tileCount, tileSize, null);
            // Order matters here. The tree must hold every tile before PrepareForStaticRendering
            // walks it, and that method builds the batches before asking the tree for draw info.
            FillDrawTree();
            PrepareForStaticRendering(dis);
        }

        /// <summary>
        /// Creates a tile map of tiles from a tile set in a random arrangement.
        /// </summary>
        /// <param name="dis">The display the tile map will be rendered to.</param>
        /// <param name="tileSet">The tile set that describes the kinds of tiles in the map.</param>
        /// <param name="width">The number of tiles wide the map will be.</param>
        /// <param name="height">The number of tiles high the map will be.</param>
        /// <param name="tileSize">The height and width of each tile.</param>
        /// <param name="bspCellSize">
        /// The size of the cells the binary draw tree uses to do look-ups.
        /// Determines the quality of the look-ups and the size of the draw tree.
        /// Must be of the form k * 2^n with k, n in the set of integers, and not zero.
        /// </param>
        /// <param name="rand">The random number generator to use in filling out the map.</param>
        /// <param name="randomSet">The set of types to choose from. If null, all available types are used.</param>
        public TileMap(Display dis, ITileSet<TKey, TTileType> tileSet, int width, int height, Vector tileSize, Vector bspCellSize, IRand rand, IList<TKey> randomSet = null)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (tileSet == null)
            {
                throw new ArgumentNullException("tileSet");
            }
            if (rand == null)
            {
                throw new ArgumentNullException("rand");
            }
            TileSet = tileSet;
            TileSize = tileSize;
            _tiles = new TKey[width, height];
            if (randomSet != null)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Keys from randomSet are used as given. Unlike SetTile, no ContainsKey
                        // check is made on them.
                        _tiles[x, y] = randomSet[rand.Int32(0, randomSet.Count - 1)];
                    }
                }
            }
            else
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // With no randomSet, every tile's key comes from the tile set itself.
                        _tiles[x, y] = tileSet.PickRandomKey(rand);
                    }
                }
            }
            Rect bounds = BoundingRect;
            int tileCount = (int)(Math.Log(bounds.Width / bspCellSize.X, 2.0) + .5) + (int)(Math.Log(bounds.Height / bspCellSize.Y, 2.0) + .5);
            _drawRoot = new TileMapNode<TKey, TTileType>(bounds, tileCount, tileSize, null);
            FillDrawTree();
            PrepareForStaticRendering(dis);
        }

        /// <summary>
        /// Creates a new tile map from a simple two dimensional array of tile keys.
        /// </summary>
        /// <param name="dis">The display the tile map will be rendered to.</param>
        /// <param name="tileSet">The tile set that describes the kinds of tiles in the map.</param>
        /// <param name="map">The map backing array. The first dimension will be the width of the map; the second dimension will be the height of the map.</param>
        /// <param name="tileSize">The height and width of each tile.</param>
        /// <param name="bspCellSize">
        /// The size of the cells the binary draw tree uses to do look-ups.
        /// Determines the quality of the look-ups and the size of the draw tree.
        /// Must be of the form k * 2^n with k, n in the set of integers, and not zero.
        /// </param>
        public TileMap(Display dis, ITileSet<TKey, TTileType> tileSet, TKey[,] map, Vector tileSize, Vector bspCellSize)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (tileSet == null)
            {
                throw new ArgumentNullException("tileSet");
            }
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }
            TileSet = tileSet;
            TileSize = tileSize;
            // The caller's array is cloned, so later edits on either side stay separate. Elements
            // are copied by value because TKey is a struct.
            _tiles = (TKey[,])map.Clone();
            Rect bounds = BoundingRect;
            // Width and Height are read from the cloned array, so its first dimension is taken as
            // x and its second as y.
            int tileCount = (int)(Math.Log(bounds.Width / bspCellSize.X, 2.0) + .5) + (int)(Math.Log(bounds.Height / bspCellSize.Y, 2.0) + .5);
            _drawRoot = new TileMapNode<TKey, TTileType>(bounds, tileCount, tileSize, null);
            FillDrawTree();
            PrepareForStaticRendering(dis);
        }

        /// <summary>
        /// Frees all resources the object owns.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees all the resources the object owns.
        /// </summary>
        /// <param name="disposing">Indicates if this class should free references to disposable objects in addition to freeing its own resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated Dispose calls do nothing. Only the QuadList
            // batches are released. The tile array and the draw tree are left to the garbage
            // collector.
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var batch in _batches.Values)
                    {
                        batch.Dispose();
                    }
                    // After disposal the batch dictionary is empty, and every guarded public
                    // method throws ObjectDisposedException.
                    _batches.Clear();
                }
                _disposed = true;
            }
        }
        #endregion

        #region Editing
        /// <summary>
        /// Updates a tile in the tile map.
        /// </summary>
        /// <param name="x">The tile's x coordinate in terms of tiles.</param>
        /// <param name="y">The tile's y coordinate in terms of tiles.</param>
        /// <param name="key">The new tile's key.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when x or y are outside the bounds of the tile map.</exception>
        /// <exception cref="ArithmeticException">Thrown when key is not found in the tile set.</exception>
        public virtual void SetTile(int x, int y, TKey key)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (x < 0 || x >= Width)
            {
                throw new ArgumentOutOfRangeException("x");
            }
            if (y < 0 || y >= Height)
            {
                throw new ArgumentOutOfRangeException("y");
            }
            // An unknown key raises ArithmeticException, not an ArgumentException subtype, so
            // callers catching ArgumentException will not see it.
            if (!TileSet.ContainsKey(key))
            {
                throw new ArithmeticException("key");
            }

            // Setting a tile to its current key is a no-op, so the draw tree and batches are left
            // alone.
            if (!_tiles[x, y].Equals(key))
            {
                // Pixel area of the tile. For example, tile (3, 2) with 32 by 32 tiles gives
                // Rect(96, 64, 32, 32).
                Rect posn = new Rect(x * TileSize.X, y * TileSize.Y, TileSize.X, TileSize.Y);
                // The tree edits batches by index through these three callbacks. _tiles is written
                // only after ReplaceTile returns, so if it throws, the array keeps the old key.
                _drawRoot.ReplaceTile(posn, key, TileSet, RemoveDrawInfo, InsertDrawInfo, ReplaceDrawInfo);
                _tiles[x, y] = key;
            }
        }

        /// <summary>
        /// Updates a tile in the tile map.
        /// </summary>
        /// <param name="x">The tile's x coordinate in terms of tiles.</param>
        /// <param name="y">The tile's y coordinate in terms of tiles.</param>
        /// <param name="type">The new tile's type.</param>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when x or y are outside the bounds of the tile map.</exception>
        /// <exception cref="ArithmeticException">Thrown when key is not found in the tile set.</exception>
        public void SetTile(int x, int y, TTileType type)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The type is turned into a key here, and the key overload then repeats the bounds and
            // membership checks.
            TKey key = TileSet.KeyOf(type);
            SetTile(x, y, key);
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Draws the map to a display. The tiles displayed are all within the current view rectangle of the specified display.
        /// </summary>
        /// <param name="dis">The display to draw onto.</param>
        /// <exception cref="ArgumentNullException">Thrown when dis is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        /// <remarks>
        /// This method uses the current view rectangle. If you are using a BoundCamera, it will be updated in-frame when the camera moves and so the screen won't be updated properly.
        /// Use MakeDrawInfo to move this part of the calculation to your in-frame code.
        /// </remarks>
        public void Draw(Display dis)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The view rect is read at the moment of the call. MakeDrawInfo lets that read happen
            // elsewhere in the frame.
            Draw(dis, dis.GetCurrentViewRect());
        }

        /// <summary>
        /// Draws the map to a display. The tiles displayed are all within the display rectangle.
        /// </summary>
        /// <param name="dis">The display to draw onto.</param>
        /// <param name="displayRect">The area of the map to draw.</param>
        /// <exception cref="ArgumentNullException">Thrown when dis is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public virtual void Draw(Display dis, Rect displayRect)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // With zero or one batch the tree is walked straight for that batch, and zero batches
            // draws nothing. With more batches, the visible region is resolved once by
            // MakeDrawInfo and shared by every batch.
            if (_batches.Count <= 1)
            {
                foreach (var key in _batches.Keys)
                {
                    _drawRoot.Draw(dis, displayRect, key.Texture, key.TextureMode, DrawBatchRange);
                }
            }
            else
            {
                var drawInfo = _drawRoot.MakeDrawInfo(displayRect);
                Draw(dis, drawInfo);
            }
        }

        /// <summary>
        /// Draws the map to a display using the specified map draw info.
        /// </summary>
        /// <param name="dis">The display to draw onto.</param>
        /// <param name="drawInfo">The draw information to use.</param>
        /// <exception cref="ArgumentNullException">Thrown when either argument is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public virtual void Draw(Display dis, MapDrawInfo drawInfo)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (drawInfo == null)
            {
                throw new ArgumentNullException("drawInfo");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Batches are drawn in the dictionary's enumeration order, so the code sets no draw
            // order between different textures.
            foreach (var key in _batches.Keys)
            {
                _drawRoot.Draw(dis, drawInfo, key.Texture, key.TextureMode, DrawBatchRange);
            }
        }

        /// <summary>
        /// Makes map draw information for use in drawing the map.
        /// </summary>
        /// <param name="dis">The display to draw to.</param>
        /// <returns>Map draw information for drawing the tile map.</returns>
        /// <exception cref="ArgumentNullException">Thrown when dis is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public MapDrawInfo MakeDrawInfo(Display dis)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return MakeDrawInfo(dis.GetCurrentViewRect());
        }

        /// <summary>
        /// Makes map draw information for use in drawing the map.
        /// </summary>
        /// <param name="displayRect">The area of the map to draw.</param>
        /// <returns>Map draw information for drawing the tile map.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public MapDrawInfo MakeDrawInfo(Rect displayRect)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return _drawRoot.MakeDrawInfo(displayRect);
        }
        #endregion

        #region Iteration
        /// <summary>
        /// Returns an iterator that iterates through the map tile by tile in row by row order.
        /// </summary>
        /// <returns>A tile map iterator.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public IEnumerator<Tile<TKey, TTileType>> GetEnumerator()
        {
            // Because this is an iterator, the disposed check and the loop run only on the first
            // MoveNext, not when GetEnumerator is called.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // y is the outer loop, so tiles come out row by row: (0,0), (1,0) … (Width-1,0), then
            // (0,1).
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    yield return this[x, y];
                }
            }
        }

        /// <summary>
        /// Returns a non-generic iterator over the map's tiles.
        /// </summary>
        /// <returns>A tile map iterator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets a copy of all the tiles in a two-dimensional array.
        /// </summary>
        /// <returns>A two dimensional array of tiles.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public Tile<TKey, TTileType>[,] GetTiles()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The result is indexed [x, y], the same as the backing array.
            var ret = new Tile<TKey, TTileType>[Width, Height];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    ret[x, y] = this[x, y];
                }
            }
            return ret;
        }

        /// <summary>
        /// Converts the map to a two-dimensional array of keys.
        /// </summary>
        /// <returns>A two-dimensional array of the keys that represent the map's tiles.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        /// <remarks>
        /// In the array, the first dimension is the width of the map, and the second dimention is the height of the map.
        /// </remarks>
        public TKey[,] ToArray()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // A clone is returned so callers cannot change the map without going through SetTile.
            return (TKey[,])_tiles.Clone();
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes an object to a stream.
        /// </summary>
        /// <param name="s">The serializer that is managing the process.</param>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="progressTracker">The progress tracker to store serialization progress with.</param>
        /// <exception cref="ArgumentNullException">Thrown when any argument is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public virtual void Serialize(Serializer s, SerialWriter stream, ProgressTracker progressTracker)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Only the key array is written. The tile set, tile size and draw-tree cell size are
            // not stored and must be passed again to CreateDeserializer to rebuild the map.
            stream.Write(s, _tiles, false, false, progressTracker);
        }
        #endregion

        #region Querying
        /// <summary>
        /// Tells if a cell is within the map.
        /// </summary>
        /// <param name="x">The x coordinate of the tile, measured from the left edge in tiles.</param>
        /// <param name="y">The y coordinate of the tile, measured from the top edge in tiles.</param>
        /// <returns>True if the specified coordinate is within the tile map, false otherwise.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public bool Contains(int x, int y)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return x >= 0 && x < Width && y >= 0 && y < Height;
        }

        /// <summary>
        /// Tells if a tile is of the specified type. If the cell is outside the bounds of the tile map, this method will return false.
        /// </summary>
        /// <param name="x">The x coordinate of the tile, measured from the left edge in tiles.</param>
        /// <param name="y">The y coordinate of the tile, measured from the top edge in tiles.</param>
        /// <param name="key">The tile type.</param>
        /// <returns>True if the cell is in the map and is of the specified type, false otherwise.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public bool Contains(int x, int y, TKey key)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The bounds test runs first, so an out-of-range coordinate returns false instead of
            // indexing past the array.
            return Contains(x, y) && _tiles[x, y].Equals(key);
        }

        /// <summary>
        /// Tells if a tile is of the specified type. If the cell is outside the bounds of the tile map, this method will return false.
        /// </summary>
        /// <param name="x">The x coordinate of the tile, measured from the left edge in tiles.</param>
        /// <param name="y">The y coordinate of the tile, measured from the top edge in tiles.</param>
        /// <param name="type">The type of tile to check for.</param>
        /// <returns>True if the cell is in the map and is of the specified type, false otherwise.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public bool Contains(int x, int y, TTileType type)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (Contains(x, y))
            {
                // This compares the stored type through TTileType.Equals, so two different keys
                // mapped to equal types both match.
                return TileSet[_tiles[x, y]].Equals(type);
            }
            return false;
        }

        /// <summary>
        /// Gets a tile that exactly matches the area specified. In the event that no tile matches the area specified, this method returns an array of length 0.
        /// </summary>
        /// <param name="pos">The area to search for a matching tile.</param>
        /// <returns>A tile that exactly matches the specified area, or an empty array if no tile is found.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public Tile<TKey, TTileType>[] FindAt(Rect pos)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // Only an area exactly one tile in size and aligned to the tile grid can match. With
            // 32 by 32 tiles, Rect(64, 96, 32, 32) finds tile (2, 3), while an X of 65 or a width
            // of 31 returns an empty array.
            if (pos.X % TileSize.X == 0 && pos.Y % TileSize.Y == 0 && pos.Width == TileSize.X && pos.Height == TileSize.Y)
            {
                int tileX = (int)(pos.X / TileSize.X);
                int tileY = (int)(pos.Y / TileSize.Y);
                // An aligned area off the map, such as X = -32, still passes the alignment test,
                // so the range is checked here.
                if (!Contains(tileX, tileY))
                {
                    return new Tile<TKey, TTileType>[0];
                }
                else
                {
                    return new Tile<TKey, TTileType>[] { this[tileX, tileY] };
                }
            }
            else
            {
                return new Tile<TKey, TTileType>[0];
            }
        }

        /// <summary>
        /// An IShape containment test.
        /// </summary>
        /// <param name="pos">The shape that must pass the test.</param>
        /// <param name="rect">The shape to test against.</param>
        /// <returns>True if pos passes the test against rect, false otherwise.</returns>
        private static readonly ShapeRelationTester CONTAINS_TEST = (pos, rect) => pos.Contains(rect);

        /// <summary>
        /// An IShape intersection test.
        /// </summary>
        /// <param name="pos">The shape that must pass the test.</param>
        /// <param name="rect">The shape to test against.</param>
        /// <returns>True if pos passes the test against rect, false otherwise.</returns>
        private static readonly ShapeRelationTester INTERSECTS_TEST = (pos, rect) => pos.IntersectsWith(rect);

        /// <summary>
        /// A generic IShape relation test.
        /// </summary>
        /// <param name="pos">The source shape.</param>
        /// <param name="rect">The target shape.</param>
        /// <returns>True if pos passes the test against rect, false otherwise.</returns>
        private static readonly ShapeRelationTester CONTAINED_BY_TEST = (pos, rect) => rect.Contains(pos);

        /// <summary>
        /// Gets every tile that the specified shape contains or intersects with.
        /// </summary>
        /// <param name="area">The area to search in.</param>
        /// <returns>Every tile that is contained by or intersects with area.</returns>
        /// <exception cref="ArgumentNullException">Thrown when area is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public Tile<TKey, TTileType>[] FindWithin(IShape area)
        {
            if (area == null)
            {
                throw new ArgumentNullException("area");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // These defaults make a block fully covered by the area be taken whole, and a partly
            // covered block be split further.
            return FindWithin(area, CONTAINS_TEST, INTERSECTS_TEST);
        }

        /// <summary>
        /// Gets every tile that passes the specified IShape relation test.
        /// </summary>
        /// <param name="area">The area to search in.</param>
        /// <param name="contains">The test to use to determine if a tile passes when it is contained by area.</param>
        /// <param name="intersects">The test to use to determine if a tile passes when the area intersects a tile.</param>
        /// <returns>Every tile that passes the tests.</returns>
        /// <exception cref="ArgumentNullException">Thrown when any argument except area is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        /// <seealso cref="CONTAINS_TEST"/>
        /// <seealso cref="INTERSECTS_TEST"/>
        public Tile<TKey, TTileType>[] FindWithin(IShape area, ShapeRelationTester contains, ShapeRelationTester intersects)
        {
            if (contains == null)
            {
                throw new ArgumentNullException("contains");
            }
            if (intersects == null)
            {
                throw new ArgumentNullException("intersects");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var found = new List<Tile<TKey, TTileType>>();
            // The tile-index bounds and the pixel bounds describe the same block and are halved
            // together during recursion.
            var boundsPos = new IntRect(0, 0, Width, Height);
            var boundsPixel = new Rect(0, 0, PixelSize.X, PixelSize.Y);
            // Results come out in recursion order, left halves before right and top before bottom,
            // not row by row.
            FindWithin(area, boundsPos, boundsPixel, found, contains, intersects);
            return found.ToArray();
        }

        /// <summary>
        /// Finds all of the tiles contained within the specified area, but not the tiles intersected with the area.
        /// </summary>
        /// <param name="area">The area to search in.</param>
        /// <returns>Every tile that is contained by area.</returns>
        /// <exception cref="ArgumentNullException">Thrown when area is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public Tile<TKey, TTileType>[] FindContains(IShape area)
        {
            if (area == null)
            {
                throw new ArgumentNullException("area");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindContains(area, CONTAINED_BY_TEST);
        }

        /// <summary>
        /// Finds all of the tiles contained within the specified area, but not the tiles intersected with the area.
        /// </summary>
        /// <param name="area">The area to search in.</param>
        /// <param name="containedBy">The test to use to determine if area contains the tile.</param>
        /// <returns>Every tile that passes the containedBy with passing the area to check against.</returns>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        /// <seealso cref="CONTAINED_BY_TEST"/>
        public Tile<TKey, TTileType>[] FindContains(IShape area, ShapeRelationTester containedBy)
        {
            if (containedBy == null)
            {
                throw new ArgumentNullException("containedBy");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var found = new List<Tile<TKey, TTileType>>();
            var boundsPos = new IntRect(0, 0, Width, Height);
            var boundsPixel = new Rect(0, 0, PixelSize.X, PixelSize.Y);
            FindContains(area, boundsPos, boundsPixel, found, containedBy);
            return found.ToArray();
        }

        /// <summary>
        /// Finds every tile the specified area intersects with.
        /// </summary>
        /// <param name="area">The area to search in.</param>
        /// <returns>Every tile the specified area intersects with.</returns>
        /// <exception cref="ArgumentNullException">Thrown when area is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        public Tile<TKey, TTileType>[] FindIntersectsWith(IShape area)
        {
            if (area == null)
            {
                throw new ArgumentNullException("area");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return FindIntersectsWith(area, INTERSECTS_TEST);
        }

        /// <summary>
        /// Finds every tile that the specified area intersects with.
        /// </summary>
        /// <param name="area">The area to search in.</param>
        /// <param name="intersects">The test to use to determine if area intersects a shape.</param>
        /// <returns>Every (intersects(area, tile)) for all tiles in the map.</returns>
        /// <exception cref="ArgumentNullException">Thrown when intersects is null.</exception>
        /// <exception cref="ObjectDisposedException">Thrown when the tile map has been disposed.</exception>
        /// <seealso cref="INTERSECTS_TEST"/>
        public Tile<TKey, TTileType>[] FindIntersectsWith(IShape area, ShapeRelationTester intersects)
        {
            if (intersects == null)
            {
                throw new ArgumentNullException("intersects");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var found = new List<Tile<TKey, TTileType>>();
            var boundsPos = new IntRect(0, 0, Width, Height);
            var boundsPixel = new Rect(0, 0, PixelSize.X, PixelSize.Y);
            FindIntersectsWith(area, boundsPos, boundsPixel, found, intersects);
            return found.ToArray();
        }
        #endregion

        #region Deserialization
        /// <summary>
        /// Creates a serializer for a tile map.
        /// </summary>
        /// <param name="dis">The display to render to.</param>
        /// <param name="tileSet">The tile set to pull tile information from.</param>
        /// <param name="tileSize">The height and width of each tile.</param>
        /// <param name="bspCellSize">
        /// The size of the cells the binary draw tree uses to do look-ups.
        /// Determines the quality of the look-ups and the size of the draw tree.
        /// Must be of the form k * 2^n with k, n in the set of integers, and not zero.
        /// </param>
        /// <returns>A new generic deserializer for deserializing a tile map with the specified parameters.</returns>
        public static IGenericDeserializer CreateDeserializer(Display dis, ITileSet<TKey, TTileType> tileSet, Vector tileSize, Vector bspCellSize)
        {
            return new TileMapDeserializer<TKey, TTileType>(dis, tileSet, tileSize, bspCellSize);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A recursive method for finding all of the tiles contained within an area.
        /// </summary>
        /// <param name="pos">The area to search in.</param>
        /// <param name="cur">The bounds of the tiles searched by this call.</param>
        /// <param name="curF">The actual floating point bounds of the tiles searched in this call.</param>
        /// <param name="found">The collection to hold the found tiles.</param>
        /// <param name="contains">The test to use to determine if area contains a group of tiles.</param>
        /// <param name="intersects">The test to use to determine if area intersects a group of tiles.</param>
        /// <seealso cref="TileMap&lt;TKey, TTileType&gt;.CONTAINS_TEST"/>
        /// <seealso cref="TileMap&lt;TKey, TTileType&gt;.INTERSECTS_TEST"/>
        private void FindWithin(IShape pos, IntRect cur, Rect curF, ICollection<Tile<TKey, TTileType>> found, ShapeRelationTester contains, ShapeRelationTester intersects)
        {
            // A fully covered block adds all its tiles without testing them one by one. A block
            // the area misses entirely is pruned with everything inside it.
            if (contains(pos, curF))
            {
                for (int y = cur.Top; y < cur.Bottom; y++)
                {
                    for (int x = cur.Left; x < cur.Right; x++)
                    {
                        found.Add(this[x, y]);
                    }
                }
            }
            else if (intersects(pos, curF))
            {
                // Blocks are halved across x until one column wide, then across y. For example, a
                // width of 5 splits into 2 on the left and 3 on the right.
                if (cur.Width > 1)
                {
                    IntRect left = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
                    Rect leftF = new Rect(curF.X, curF.Y, left.Width * TileSize.X, curF.Height);
                    FindWithin(pos, left, leftF, found, contains, intersects);
                    IntRect right = new IntRect(left.Right, cur.Y, cur.Width - left.Width, cur.Height);
                    // The right half's pixel X comes from its tile index times the tile size, so
                    // the pixel rect stays in step with the tile rect.
                    Rect rightF = new Rect(right.X * TileSize.X, curF.Y, right.Width * TileSize.X, curF.Height);
                    FindWithin(pos, right, rightF, found, contains, intersects);
                }
                else if (cur.Height > 1)
                {
                    IntRect top = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
                    Rect topF = new Rect(curF.X, curF.Y, curF.Width, top.Height * TileSize.Y);
                    FindWithin(pos, top, topF, found, contains, intersects);
                    IntRect bottom = new IntRect(cur.X, top.Bottom, cur.Width, cur.Height - top.Height);
                    // The bottom half's pixel Y likewise comes from its tile index, not from curF.
                    Rect bottomF = new Rect(curF.X, bottom.Y * TileSize.Y, curF.Width, bottom.Height * TileSize.Y);
                    FindWithin(pos, bottom, bottomF, found, contains, intersects);
                }
                else
                {
                    // A single tile that the area only touches is still included.
                    found.Add(this[cur.X, cur.Y]);
                }
            }
        }

        /// <summary>
        /// A recursive method for finding all of the tiles contained within an area.
        /// </summary>
        /// <param name="pos">The area to search in.</param>
        /// <param name="cur">The bounds of the tiles searched by this call.</param>
        /// <param name="curF">The actual floating point bounds of the tiles searched in this call.</param>
        /// <param name="found">The collection to hold the found tiles.</param>
        /// <param name="containedBy">The test to use to determine if area contains a group of tiles.</param>
        /// <seealso cref="TileMap&lt;TKey, TTileType&gt;.CONTAINED_BY_TEST"/>
        private void FindContains(IShape pos, IntRect cur, Rect curF, ICollection<Tile<TKey, TTileType>> found, ShapeRelationTester containedBy)
        {
            // A block that fails the test is skipped along with all its tiles. Only single tiles
            // that pass are ever added.
            if (containedBy(pos, curF))
            {
                if (cur.Width > 1)
                {
                    // The split follows FindWithin: halve across x down to one column, then across
                    // y.
                    IntRect left = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
                    Rect leftF = new Rect(curF.X, curF.Y, left.Width * TileSize.X, curF.Height);
                    FindContains(pos, left, leftF, found, containedBy);
                    IntRect right = new IntRect(left.Right, cur.Y, cur.Width - left.Width, cur.Height);
                    Rect rightF = new Rect(right.X * TileSize.X, curF.Y, right.Width * TileSize.X, curF.Height);
                    FindContains(pos, right, rightF, found, containedBy);
                }
                else if (cur.Height > 1)
                {
                    IntRect top = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
                    Rect topF = new Rect(curF.X, curF.Y, curF.Width, top.Height * TileSize.Y);
                    FindContains(pos, top, topF, found, containedBy);
                    IntRect bottom = new IntRect(cur.X, top.Bottom, cur.Width, cur.Height - top.Height);
                    Rect bottomF = new Rect(curF.X, bottom.Y * TileSize.Y, curF.Width, bottom.Height * TileSize.Y);
                    FindContains(pos, bottom, bottomF, found, containedBy);
                }
                else {
                    // A block that has shrunk to one tile and still passes the test is added.
                    found.Add(this[cur.X, cur.Y]);
                }
            }
        }

        /// <summary>
        /// A recursive method for finding all the tiles that an area intersects with.
        /// </summary>
        /// <param name="pos">The area to search in.</param>
        /// <param name="cur">The bounds of the tiles searched by this call.</param>
        /// <param name="curF">The actual floating point bounds of the tiles searched in this call.</param>
        /// <param name="found">The collection to hold the found tiles.</param>
        /// <param name="intersects">The test to use to determine if area intersects a shape.</param>
        /// <seealso cref="TileMap&lt;TKey, TTileType&gt;.INTERSECTS_TEST"/>
        private void FindIntersectsWith(IShape pos, IntRect cur, Rect curF, ICollection<Tile<TKey, TTileType>> found, ShapeRelationTester intersects)
        {
            // Recursion stops at any block the area does not intersect, so the search cost follows
            // the area's size, not the map's.
            if (intersects(pos, curF))
            {
                if (cur.Width > 1)
                {
                    // The split follows FindWithin, with pixel rects rebuilt from tile indices.
                    IntRect left = new IntRect(cur.X, cur.Y, cur.Width / 2, cur.Height);
                    Rect leftF = new Rect(curF.X, curF.Y, left.Width * TileSize.X, curF.Height);
                    FindIntersectsWith(pos, left, leftF, found, intersects);
                    IntRect right = new IntRect(left.Right, cur.Y, cur.Width - left.Width, cur.Height);
                    Rect rightF = new Rect(right.X * TileSize.X, curF.Y, right.Width * TileSize.X, curF.Height);
                    FindIntersectsWith(pos, right, rightF, found, intersects);
                }
                else if (cur.Height > 1)
                {
                    IntRect top = new IntRect(cur.X, cur.Y, cur.Width, cur.Height / 2);
                    Rect topF = new Rect(curF.X, curF.Y, curF.Width, top.Height * TileSize.Y);
                    FindIntersectsWith(pos, top, topF, found, intersects);
                    IntRect bottom = new IntRect(cur.X, top.Bottom, cur.Width, cur.Height - top.Height);
                    Rect bottomF = new Rect(curF.X, bottom.Y * TileSize.Y, curF.Width, bottom.Height * TileSize.Y);
                    FindIntersectsWith(pos, bottom, bottomF, found, intersects);
                }
                else {
                    // Every single tile that still intersects is added, including tiles that are
                    // only partly covered.
                    found.Add(this[cur.X, cur.Y]);
                }
            }
        }

        /// <summary>
        /// Fills all the cells of the draw tree.
        /// </summary>
        private void FillDrawTree()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    // Each tile goes into the tree with its pixel rect. For example, tile (1, 0)
                    // with 16 by 16 tiles gets Rect(16, 0, 16, 16).
                    var loc = new Rect(x * TileSize.X, y * TileSize.Y, TileSize.X, TileSize.Y);
                    var tile = new NodeTile<TKey>(loc, _tiles[x, y], false);
                    _drawRoot.AddTile(tile);
                }
            }
        }

        /// <summary>
        /// Prepares the tile map for being drawn using a static draw info, for caching the draw calls.
        /// </summary>
        private void PrepareForStaticRendering(Display dis)
        {
            // The batches must exist first, because AddDrawInfo reads _batches through the
            // dictionary indexer, which throws KeyNotFoundException for a missing key.
            MakeBatches(dis);
            _drawRoot.PrepareForRendering(AddDrawInfo, TileSet);
        }

        /// <summary>
        /// Creates the draw batches.
        /// </summary>
        private void MakeBatches(Display dis)
        {
            // There is one QuadList per distinct Texture and TextureMode pair. Tile types that
            // share both also share a batch, and the ContainsKey check skips repeats.
            foreach (var type in TileSet)
            {
                var key = new BatchKey(type.Texture, type.TextureMode);
                if (!_batches.ContainsKey(key))
                {
                    _batches.Add(key, new QuadList(dis));
                }
            }
        }

        /// <summary>
        /// Adds some tile draw info to the appropriate draw batch.
        /// </summary>
        /// <param name="drawInfo">The draw information for a single tile.</param>
        /// <returns>The index of the draw info in the group once it is added.</returns>
        private int AddDrawInfo(TileDrawInfo drawInfo)
        {
            var group = _batches[new BatchKey(drawInfo.Texture, drawInfo.TextureMode)];
            group.Add(drawInfo.Quad);
            // Count - 1 is the position of the quad just added. The caller uses it later to
            // address this quad in RemoveDrawInfo, InsertDrawInfo and ReplaceDrawInfo.
            return group.Count - 1;
        }

        /// <summary>
        /// A function for removing a tile from a draw batch.
        /// </summary>
        /// <param name="tex">The texture used by the tile being removed.</param>
        /// <param name="tMode">The texture mode used to draw the tile being removed.</param>
        /// <param name="index">The index of the tile to remove.</param>
        private void RemoveDrawInfo(Texture tex, TextureMode tMode, int index)
        {
            var key = new BatchKey(tex, tMode);
            // Indices are per batch, so the texture and mode must be those of the batch the quad
            // was added to.
            _batches[key].RemoveAt(index);
        }

        /// <summary>
        /// A function for inserting a tile into a draw batch.
        /// </summary>
        /// <param name="index">Where to insert the tile.</param>
        /// <param name="drawInfo">Information about the tile to insert.</param>
        private void InsertDrawInfo(int index, TileDrawInfo drawInfo)
        {
            var key = new BatchKey(drawInfo.Texture, drawInfo.TextureMode);
            // The batch is chosen from the new draw info, so a tile whose texture changes is
            // inserted into its new batch.
            _batches[key].Insert(index, drawInfo.Quad);
        }

        /// <summary>
        /// A function for replacing a tile in a draw batch.
        /// </summary>
        /// <param name="index">The index of the tile in the batch to replace.</param>
        /// <param name="drawInfo">The new tile's draw information.</param>
        private void ReplaceDrawInfo(int index, TileDrawInfo drawInfo)
        {
            var key = new BatchKey(drawInfo.Texture, drawInfo.TextureMode);
            _batches[key][index] = drawInfo.Quad;
        }

        /// <summary>
        /// A function for drawing a group of tile quads.
        /// </summary>
        /// <param name="dis">The display to draw onto.</param>
        /// <param name="tex">The texture to use in drawing the tiles.</param>
        /// <param name="tMode">The texture mode to use in drawing the tiles.</param>
        /// <param name="low">The first quad to draw.</param>
        /// <param name="high">The last quad to draw.</param>
        /// <seealso cref="TileMapNode&lt;TKey, TTileType&gt;.Draw"/>
        private void DrawBatchRange(Display dis, Texture tex, TextureMode tMode, int low, int high)
        {
            var key = new BatchKey(tex, tMode);
            var batch = _batches[key];

            // Texture and mode are set before every range, since each batch can use a different
            // texture.
            dis.State.SetTo(tex);
            dis.State.TextureMode = tMode;
            // high is inclusive, so the count is high - low + 1. For example, low 4 and high 9
            // draw 6 quads.
            batch.Draw(dis, low, high - low + 1);
        }
        #endregion
    }
}
