/*
 * Describes a layered tile map: tiles addressed by layer and grid cell, conversion between cells
 * and pixel space, per-cell and per-shape terrain tests, tile queries by shape, path finding,
 * overall sizes, and the doodads and roofs placed on the map.
 */
using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using Halfling.Game.Maps.Terrain;
using Halfling.Geometry;
using Halfling.Game.Maps;
using System.Collections.ObjectModel;

namespace TankyTank.Game.Maps
{
    public interface IMap : IEnumerable<Tile<TypeKey, UnambiguousType<GeneralType>>>
    {
        /// <summary>
        /// Returns one two-dimensional tile grid per layer, so the outer index selects the layer
        /// and the inner pair selects the cell.
        /// </summary>
        Tile<TypeKey, UnambiguousType<GeneralType>>[][,] GetTiles();
        Tile<TypeKey, UnambiguousType<GeneralType>> GetTile(int layer, int x, int y);
        Rect GetTileRect(int x, int y);
        /// <summary>
        /// Works in the opposite direction to GetTileRect: it takes a pixel location and returns
        /// the grid cell under it.
        /// </summary>
        System.Drawing.Point GetXYUnder(Vector loc);

        bool IsTrackable(int x, int y);
        bool IsMoveable(int x, int y);
        bool IsTall(int x, int y);
        bool IsPassable(int x, int y);

        bool Contains(int layer, int x, int y);
        bool Contains(int layer, int x, int y, UnambiguousType<GeneralType> type);

        /// <summary>
        /// The layer argument is nullable, so callers may leave it unset. The overloads that take
        /// ShapeRelationTester arguments let the caller supply the containment and intersection
        /// tests.
        /// </summary>
        Tile<TypeKey, UnambiguousType<GeneralType>>[] FindAt(int? layer, Rect pos);
        Tile<TypeKey, UnambiguousType<GeneralType>>[] FindWithin(int? layer, IShape area);
        Tile<TypeKey, UnambiguousType<GeneralType>>[] FindWithin(int? layer, IShape area, ShapeRelationTester contains, ShapeRelationTester intersects);
        Tile<TypeKey, UnambiguousType<GeneralType>>[] FindContains(int? layer, IShape area);
        Tile<TypeKey, UnambiguousType<GeneralType>>[] FindContains(int? layer, IShape area, ShapeRelationTester containedBy);
        Tile<TypeKey, UnambiguousType<GeneralType>>[] FindIntersectsWith(int? layer, IShape area);
        Tile<TypeKey, UnambiguousType<GeneralType>>[] FindIntersectsWith(int? layer, IShape area, ShapeRelationTester intersects);

        /// <summary>
        /// Each terrain test on a shape has a boolean form and two forms that enumerate grid
        /// points: one for cells that match the test and one for cells that do not.
        /// </summary>
        bool IsMoveable(IShape shape);
        IEnumerable<System.Drawing.Point> FindMoveable(IShape shape);
        IEnumerable<System.Drawing.Point> FindNotMoveable(IShape shape);

        bool IsTall(IShape shape);
        IEnumerable<System.Drawing.Point> FindTall(IShape shape);
        IEnumerable<System.Drawing.Point> FindNotTall(IShape shape);

        bool IsPassable(IShape shape);
        IEnumerable<System.Drawing.Point> FindPassable(IShape shape);
        IEnumerable<System.Drawing.Point> FindNotPassable(IShape shape);

        /// <summary>
        /// Takes start and end points as vectors. CheckPathExists answers only whether a route
        /// exists; FindShortPath returns the route itself.
        /// </summary>
        Path FindShortPath(Vector start, Vector end);
        bool CheckPathExists(Vector start, Vector end);

        Tile<TypeKey, UnambiguousType<GeneralType>> this[int layer, int x, int y] { get; }
        Vector PixelSize { get; }
        int LayerCount { get; }
        int Width { get; }
        int Height { get; }
        Vector TileSize { get; }
        Rect BoundingRect { get; }

        ReadOnlyCollection<MapDoodad> Doodads { get; }
        ReadOnlyCollection<MapRoof> Roofs { get; }
    }
}
