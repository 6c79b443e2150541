using System;
using System.Linq;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Serialization;

namespace Halfling.Game.Maps
{
    /// <summary>
    /// Used to deserialize tile maps.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys used to index tile types.</typeparam>
    /// <typeparam name="TTileType">The type of tile types the map uses.</typeparam>
    /// <seealso cref="TileMap&lt;TKey, TTileType&gt;"/>
    internal class TileMapDeserializer<TKey, TTileType> : IGenericDeserializer
        where TKey : struct
        where TTileType : ITileType
    {
        /// <summary>
        /// The display to deserialize to.
        /// </summary>
        private readonly Display _dis;
        /// <summary>
        /// The tile set to deserialize to.
        /// </summary>
        private readonly ITileSet<TKey, TTileType> _tileSet;
        /// <summary>
        /// The tile sizes to deserialize to.
        /// </summary>
        private readonly Vector _tileSize;
        /// <summary>
        /// The size of the nodes in the draw tree to deserialize to.
        /// </summary>
        private readonly Vector _bspCellSize;

        /// <summary>
        /// Creates a new tile map deserializer.
        /// </summary>
        /// <param name="dis">The display to deserialize to.</param>
        /// <param name="tileSet">The tile set to deserialize to.</param>
        /// <param name="tileSize">The tile size to deserialize to.</param>
        /// <param name="bspCellSize">The size of the nodes in the draw tree to deserialize to.</param>
        public TileMapDeserializer(Display dis, ITileSet<TKey, TTileType> tileSet, Vector tileSize, Vector bspCellSize)
        {
            // The display and tile set are checked here, so a missing one fails when the
            // deserializer is made, not partway through reading a stream.
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            if (tileSet == null)
            {
                throw new ArgumentNullException("tileSet");
            }
            _dis = dis;
            _tileSet = tileSet;
            _tileSize = tileSize;
            _bspCellSize = bspCellSize;
        }

        /// <summary>
        /// Tells if an object can be deserialized from the specified type using this deserializer.
        /// </summary>
        /// <param name="s">The serializer that is managing the process.</param>
        /// <param name="type">The type of object to deserialize.</param>
        /// <returns>True if the object can be deserialized, false otherwise.</returns>
        public bool CanDeserialize(Serializer s, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Only the exact closed generic type matches. Subclasses and maps with other type
            // arguments are refused.
            return type == typeof(TileMap<TKey, TTileType>);
        }

        /// <summary>
        /// Reads a tile map.
        /// </summary>
        /// <param name="s">The serializer that is managing the process.</param>
        /// <param name="stream">The stream to read from.</param>
        /// <param name="type">The type of object that is to be read.</param>
        /// <param name="progressTracker">The progress tracker to find the next object to deserialize in.</param>
        /// <returns>The deserialized tile map.</returns>
        public object Deserialize(Serializer s, SerialReader stream, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Reads the key array in the same form TileMap.Serialize writes it. The keys are
            // looked up in _tileSet, so it must be the set the map was written with.
            var tiles = (TKey[,])stream.Read(s, typeof(TKey[,]));
            // Tile size and cell size come from this deserializer, not the stream. The map
            // constructor clones the array and rebuilds the draw tree and batches.
            return new TileMap<TKey, TTileType>(_dis, _tileSet, tiles, _tileSize, _bspCellSize);
        }
    }
}
