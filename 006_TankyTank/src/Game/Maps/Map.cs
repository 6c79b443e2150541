/*
 * Holds a layered terrain tile map together with its doodads and roofs, and answers drawing,
 * collision, pathfinding and save/load requests for it. Construction builds one terrain TileMap
 * and one shadow TileMap per rule layer, then derives a minimap texture, per-cell
 * moveable/tall/trackable caches, shape-queryable BoolGrids and passability arrays that fold in
 * solid doodads, and groups layers by depth level for sprite drawing. The static Create and Load
 * methods turn saved general-type indices back into tiles by recomputing each tile's blend shape
 * from its eight neighbours. SetupPathfinding must run before FindShortPath or CheckPathExists,
 * and SetTile keeps the derived caches, grids and minimap in step with a single edited cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Geometry.Containers.Dim2;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Pathfinding;
using Halfling.Game.Maps;
using Halfling.Game.Maps.Terrain;
using TankyTank.Game.Doodads;

namespace TankyTank.Game.Maps
{
    /// <summary>
    /// Implements IMap over layered terrain in which every layer shares one width and height, which
    /// the size properties read from layer 0; both constructors are private, so maps are made only
    /// through the static Create and Load methods.
    /// </summary>
    class Map : IMap, IEnumerable<Tile<TypeKey, UnambiguousType<GeneralType>>>, IDisposable
    {
        // put each depth index in it's own list
        private Dictionary<DepthLevel, List<int>> depthIndices = new Dictionary<DepthLevel, List<int>>();

        // Terrain
        private App app;
        /// <summary>
        /// Terrain tile maps, index i built from rule layer i; index 0 supplies Width, Height,
        /// TileSize and BoundingRect for the whole map.
        /// </summary>
        private TileMap<TypeKey, UnambiguousType<GeneralType>>[] layers;
        /// <summary>
        /// Shadow tile maps built from the same type keys as the terrain layers, one per terrain
        /// layer, drawn through the stencil setup in drawShadowLayer.
        /// </summary>
        private TileMap<TypeKey, UnambiguousType<GeneralShadowType>>[] shadowLayers;

        // Doodads
        private List<MapDoodad> doodads;

        // Roofs
        private List<MapRoof> roofs;

        // minimap
        private Texture minimap;

        // grids
        private BoolGrid moveableGrid;
        /// <summary>
        /// BoolGrids over the same cells as the caches, placed at the origin with one cell per tile
        /// and used by the shape queries; passableGrid also holds false for cells covered by solid
        /// doodads.
        /// </summary>
        private BoolGrid tallGrid;
        private BoolGrid passableGrid;
        /// <summary>
        /// Per-cell results of IsMoveable, IsTall and IsTrackable, filled by createGrids and
        /// refreshed one cell at a time by SetTile.
        /// </summary>
        private bool[,]
            moveableCache,
            tallCache,
            trackableCache;
        /// <summary>
        /// While true, the per-cell IsMoveable, IsTall and IsTrackable read the caches instead of
        /// scanning the layers; it stays false until createGrids has filled the caches, and SetTile
        /// clears it briefly to recompute one cell.
        /// </summary>
        bool enableCaching;

        // drawing
        private MapDrawInfo frameDrawInfo;

        // pathfinding
        private IPathfinder<Point> pathfinder;
        /// <summary>
        /// doodadPassable is false on cells covered by a solid doodad; passable combines that with
        /// moveability and is the input to SetupPathfinding.
        /// </summary>
        private bool[,]
            doodadPassable,
            passable;
        
        #region Constructors

        /// <summary>
        /// Builds the map from ready type-key grids, one per layer, pairing grid i with rule layer
        /// i. The init steps run in a fixed order: roofs are checked against BoundingRect, which
        /// needs the layers, and createGrids needs the doodad list to mark solid doodads.
        /// </summary>
        private Map(App app, TypeKey[][,] layers, MapDoodad[] doodads, MapRoof[] roofs)
        {
            
            this.app = app;
            this.layers = new TileMap<TypeKey, UnambiguousType<GeneralType>>[layers.Length];
            this.shadowLayers = new TileMap<TypeKey, UnambiguousType<GeneralShadowType>>[layers.Length];

            int width = 0, height = 0;
            for (int i = 0; i < layers.Length; ++i)
            {
                // width and height still hold the previous layer's size here, so layer 0 is never
                // checked and sets the size every later layer must match.
                if (i != 0 && (width != layers[i].GetLength(0) || height != layers[i].GetLength(1)))
                {
                    throw new Exception("The size of each layer must be the same.");
                }

                this.layers[i] = new TileMap<TypeKey, UnambiguousType<GeneralType>>(
                    app.Display,
                    app.Rules.Terrain.Layers[i].Tiles,
                    layers[i],
                    app.Rules.Terrain.TileSize,
                    Constants.MapCellSize);

                this.shadowLayers[i] = new TileMap<TypeKey, UnambiguousType<GeneralShadowType>>(
                    app.Display,
                    app.Rules.Terrain.Layers[i].ShadowTiles,
                    layers[i],
                    app.Rules.Terrain.TileSize,
                    Constants.MapCellSize);

                width = layers[i].GetLength(0);
                height = layers[i].GetLength(1);
            }

            initDoodads(doodads);
            initRoofs(roofs);
            createMinimap();
            createGrids();
            createDepthIndices();
        }

        /// <summary>
        /// Builds layers of the given size filled through app.Rand from randomSets[i] for layer i,
        /// so every layer shares one width and height without a check; the init steps then run in
        /// the same order as in the other constructor.
        /// </summary>
        private Map(App app, int width, int height, TypeKey[][] randomSets,
            MapDoodad[] doodads, MapRoof[] roofs)
        {
            this.app = app;
            this.layers = new TileMap<TypeKey, UnambiguousType<GeneralType>>[randomSets.Length];
            this.shadowLayers = new TileMap<TypeKey, UnambiguousType<GeneralShadowType>>[randomSets.Length];

            for (int i = 0; i < randomSets.Length; ++i)
            {
                this.layers[i] = new TileMap<TypeKey, UnambiguousType<GeneralType>>(
                    app.Display,
                    app.Rules.Terrain.Layers[i].Tiles,
                    width, height,
                    app.Rules.Terrain.TileSize,
                    Constants.MapCellSize,
                    app.Rand,
                    randomSets != null ? randomSets[i] : null);

                this.shadowLayers[i] = new TileMap<TypeKey, UnambiguousType<GeneralShadowType>>(
                    app.Display,
                    app.Rules.Terrain.Layers[i].ShadowTiles,
                    width, height,
                    app.Rules.Terrain.TileSize,
                    Constants.MapCellSize,
                    app.Rand,
                    randomSets != null ? randomSets[i] : null);
            }

            initDoodads(doodads);
            initRoofs(roofs);
            createMinimap();
            createGrids();
            createDepthIndices();
        }

        /// <summary>
        /// Copies the array into a list, so later edits through AddDoodad or RemoveDoodadAt leave
        /// the caller's array untouched.
        /// </summary>
        private void initDoodads(MapDoodad[] doodads)
        {
            this.doodads = new List<MapDoodad>(doodads);
        }

        /// <summary>
        /// Copies the roofs, then rejects the whole map with an exception if any roof position lies
        /// outside BoundingRect; an empty array passes.
        /// </summary>
        private void initRoofs(MapRoof[] roofs)
        {
            this.roofs = new List<MapRoof>(roofs);
            foreach (MapRoof roof in roofs)
            {
                if (!BoundingRect.Contains(roof.Position))
                {
                    throw new Exception("Map roof not in map boundaries.");
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Releases every terrain and shadow tile map.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < layers.Length; ++i) layers[i].Dispose();
            for (int i = 0; i < shadowLayers.Length; ++i) shadowLayers[i].Dispose();
        }

        /// <summary>
        /// Draws every layer bottom to top, putting each layer's shadow down just before the layer
        /// itself when terrain shadows are on, so a shadow lies over the layers below it and under
        /// its own layer. All layers share the draw info made from layer 0, since they have the
        /// same size.
        /// </summary>
        public void Draw(Display dis, Rect gameScreenRect)
        {
            MapDrawInfo drawInfo = layers[0].MakeDrawInfo(getDisplayRect(gameScreenRect));

            for (int i = 0; i < layers.Length; ++i)
            {
                if (app.Settings.TerrainShadows)
                {
                    drawShadowLayer(dis, drawInfo, i);
                }

                layers[i].Draw(dis, drawInfo);
            }
        }

        /// <summary>
        /// Same pass as Draw but skips every shadow layer, whatever the TerrainShadows setting.
        /// </summary>
        public void DrawWithoutShadows(Display dis, Rect gameScreenRect)
        {
            MapDrawInfo drawInfo = layers[0].MakeDrawInfo(getDisplayRect(gameScreenRect));

            for (int i = 0; i < layers.Length; ++i)
            {
                layers[i].Draw(dis, drawInfo);
            }
        }

        /// <summary>
        /// Draws only the shadow layers, lowest first, and does nothing at all when TerrainShadows
        /// is off.
        /// </summary>
        public void DrawShadows(Display dis, Rect gameScreenRect)
        {
            if (app.Settings.TerrainShadows)
            {
                MapDrawInfo drawInfo = shadowLayers[0].MakeDrawInfo(getDisplayRect(gameScreenRect));

                for (int i = 0; i < shadowLayers.Length; ++i)
                {
                    drawShadowLayer(dis, drawInfo, i);
                }
            }
        }

        /// <summary>
        /// Instead of drawing now, stores this frame's draw info in frameDrawInfo and registers one
        /// draw callback per layer with the sprite renderer at that layer's depth level. The
        /// callbacks read frameDrawInfo when the renderer runs them, so this must be called every
        /// frame before the renderer draws, or they use the visible area of an earlier frame.
        /// </summary>
        public void AddSprites(SpriteRenderer sr, Rect gameScreenRect)
        {
            frameDrawInfo = layers[0].MakeDrawInfo(getDisplayRect(gameScreenRect));

            foreach (var kvp in depthIndices)
            {
                DepthLevel dl = kvp.Key;
                foreach (int index in kvp.Value)
                {
                    addLayerSprites(sr, index, dl);
                }
            }
        }
        #endregion

        #region IPathfinder Members
        /// <summary>
        /// Builds the chained pathfinder from the passable array: adjacency flags between cells, a
        /// flood grid made from those flags, an A* search over single cells, a coarse wrapper that
        /// plans over blocks of PathfindingCoarseNodeSize cells with its own A*, and outermost a
        /// flood wrapper. Until this runs, FindShortPath and CheckPathExists throw, and
        /// CheckPathExists relies on the flood wrapper being outermost.
        /// </summary>
        public void SetupPathfinding()
        {
            AdjacencyFlags[,] flags = GridTools.CreateAdjacencyGrid(passable, false);
            short[,] flood = GridTools.CreateFloodGrid(passable, flags, false);

            pathfinder = new AStarGridPathfinder(flags, false);
            AStarPathfinder<CoarseGridPathfinderWrapper.CoarseNode> aStarCoarse =
                new AStarPathfinder<CoarseGridPathfinderWrapper.CoarseNode>(
                CoarseGridPathfinderWrapper.CoarseNodeProvider);
            pathfinder = new CoarseGridPathfinderWrapper(passable, flags, false,
                Constants.PathfindingCoarseNodeSize, pathfinder, aStarCoarse);
            pathfinder = new FloodedGridPathfinderWrapper(flood, pathfinder);
        }

        public Path FindShortPath(Vector start, Vector end)
        {
            if (pathfinder == null) throw new InvalidOperationException("Pathfinding not initialized.");

            // World coordinates become cell indices by dividing by the tile size and truncating:
            // with 32-pixel tiles, a start at (70, 15) lands in cell (2, 0).
            Point gridStart = new Point((int)(start.X / TileSize.X), (int)(start.Y / TileSize.Y));
            Point gridEnd = new Point((int)(end.X / TileSize.X), (int)(end.Y / TileSize.Y));

            // if there is clear terrain path between
            if (IsPassable(new Segment(start, end)))
            {
                // note: placing gridStart and gridEnd in the grid path may not be correct

                // make a new grid path with no waypoints
                return new Path(new CompleteGridPath(start.DistanceTo(end), new List<Point>() {
                    gridStart, gridEnd }.AsReadOnly()), this, start, end);
            }

            // No straight line is clear, so search between the two cells through the pathfinder
            // chain; a null result is passed on as null.
            IPath<Point> path = pathfinder.FindShortestPath(gridStart, gridEnd, int.MaxValue);

            if (path != null) return new Path(path, this, start, end);
            return null;
        }

        /// <summary>
        /// Answers only whether the two cells are connected, through the flood wrapper; the cast
        /// holds because SetupPathfinding always makes that wrapper the outermost one.
        /// </summary>
        public bool CheckPathExists(Vector start, Vector end)
        {
            if (pathfinder == null) throw new InvalidOperationException("Pathfinding not initialized.");

            Point gridStart = new Point((int)(start.X / TileSize.X), (int)(start.Y / TileSize.Y));
            Point gridEnd = new Point((int)(end.X / TileSize.X), (int)(end.Y / TileSize.Y));

            return ((FloodedGridPathfinderWrapper)pathfinder).CheckPathExists(gridStart, gridEnd);
        }

        #endregion

        #region IMap Members
        /// <summary>
        /// Changes one cell on one layer and brings every derived structure for that cell up to
        /// date: terrain and shadow maps, the minimap pixel, the three caches, passable and the
        /// three BoolGrids. The pathfinder is not rebuilt here.
        /// </summary>
        public void SetTile(int layer, int x, int y, TypeKey type)
        {
            layers[layer].SetTile(x, y, type);
            shadowLayers[layer].SetTile(x, y, type);

            // loop in case something else was there...
            IntColor zcolor = new IntColor(0, 0, 0, 0);
            // The minimap pixel takes the colour of the highest layer that shows on the minimap;
            // if none does it becomes fully transparent black, whereas createMinimap leaves such
            // pixels as the texture was created.
            for (int i = 0; i < layers.Length; ++i )
            {
                var gtype = layers[i][x, y].Type.GeneralType;
                if (gtype.ShowOnMinimap)
                {
                    zcolor = (IntColor)gtype.MinimapColor;
                }
            }
            minimap[x, y] = zcolor;

            // Caching is switched off so the three queries scan the layers for this cell instead
            // of returning the stale cached values; the caches must be written before
            // enableCaching is restored.
            bool temp = enableCaching;
            enableCaching = false;
            moveableCache[x, y] = IsMoveable(x, y);
            tallCache[x, y] = IsTall(x, y);
            trackableCache[x, y] = IsTrackable(x, y);

            // doodadPassable is not touched, so a solid doodad over this cell keeps it impassable
            // whatever terrain is set.
            passable[x, y] = moveableCache[x, y] && doodadPassable[x, y];

            moveableGrid[x, y] = moveableCache[x, y];
            tallGrid[x, y] = tallCache[x, y];
            passableGrid[x, y] = moveableCache[x, y] && doodadPassable[x, y];

            enableCaching = temp;
        }

        /// <summary>
        /// Converts the map data into a format suitable for serialization.
        /// </summary>
        /// <returns>array of layers x,y grid of type keys</returns>
        public int[][,] ToInts()
        {
            int[][,] ints = new int[layers.Length][,];

            for (int k = 0; k < layers.Length; ++k)
            {
                ints[k] = new int[Width, Height];

                for (int y = 0; y < Height; ++y)
                {
                    for (int x = 0; x < Width; ++x)
                    {
                        // Only the general-type index is kept; the blend shape and variant in the
                        // TypeKey are dropped and rebuilt by Create when the map is loaded, with a
                        // fresh random variant.
                        ints[k][x, y] = this[k, x, y].TypeKey.GeneralType;
                    }
                }
            }

            return ints;
        }

        /// <summary>
        /// Serialize the map into a binary stream.
        /// </summary>
        /// <param name="writer"></param>
        public void Save(System.IO.BinaryWriter writer)
        {
            // The order written here, version, then layers, then doodads, then roofs, is the order
            // Load reads back for v0_10_2.
            app.Serializer.BinarySerialize(writer, MapSaveVersion.v0_10_2);
            app.Serializer.BinarySerialize(writer, ToInts());
            app.Serializer.BinarySerialize(writer, doodads.ToArray());
            app.Serializer.BinarySerialize(writer, roofs.ToArray());
        }

        /// <summary>
        /// Serialize the map into file.
        /// </summary>
        public void Save(AbsolutePath file)
        {
            // FileMode.Create replaces any existing file; the using block closes the stream once
            // Save has written.
            using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Create))
            {
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
                Save(writer);
            }
        }

        /// <summary>
        /// Returns one tile grid per layer, in layer order, taken from each TileMap.
        /// </summary>
        public Tile<TypeKey, UnambiguousType<GeneralType>>[][,] GetTiles()
        {
            Tile<TypeKey, UnambiguousType<GeneralType>>[][,] ret = new Tile<TypeKey, UnambiguousType<GeneralType>>[layers.Length][,];
            for (int i = 0; i < layers.Length; ++i)
            {
                ret[i] = layers[i].GetTiles();
            }
            return ret;
        }

        public Tile<TypeKey, UnambiguousType<GeneralType>> GetTile(int layer, int x, int y)
        {
            return layers[layer][x, y];
        }

        /// <summary>
        /// Scans from the top layer down and returns the first tile whose general type is moveable,
        /// or null when no layer at this cell is moveable; BlocksMovement is not considered here.
        /// </summary>
        public Tile<TypeKey, UnambiguousType<GeneralType>>? GetTopmostMoveableTile(int x, int y)
        {
            for (int i = layers.Length - 1; i >= 0; --i)
            {
                Tile<TypeKey, UnambiguousType<GeneralType>> tile = layers[i][x, y];
                if (tile.Type.GeneralType.Moveable)
                {
                    return tile;
                }
            }
            return null;
        }

        /// <summary>
        /// Divides the world position by the tile size and converts the result to a Point to get
        /// the cell under it.
        /// </summary>
        public Point GetXYUnder(Vector loc)
        {
            loc.X /= TileSize.X;
            loc.Y /= TileSize.Y;
            return (Point)loc;
        }

        /// <summary>
        /// The reverse mapping: cell (3, 2) with 32-pixel tiles gives the rectangle at (96, 64) of
        /// size 32 by 32.
        /// </summary>
        public Rect GetTileRect(int x, int y)
        {
            return new Rect(x * TileSize.X, y * TileSize.Y, TileSize.X, TileSize.Y);
        }

        #region properties about tiles

        /// <summary>
        /// A cell is trackable when its topmost moveable tile is trackable; a cell with no moveable
        /// layer is not trackable.
        /// </summary>
        public bool IsTrackable(int x, int y)
        {
            if (enableCaching) return trackableCache[x, y];

            // topmost tile
            var topmost = GetTopmostMoveableTile(x, y);
            if (topmost == null) return false;
            return topmost.Value.Type.GeneralType.Trackable;
        }

        /// <summary>
        /// Moveable means at least one layer is moveable and no layer blocks movement; any blocking
        /// layer wins regardless of its position. Example: ground on layer 0 is moveable and a wall
        /// on layer 1 blocks, so the cell is not moveable.
        /// </summary>
        public bool IsMoveable(int x, int y)
        {
            if (enableCaching) return moveableCache[x, y];

            bool ret = false;
            for (int i = 0; i < layers.Length; ++i)
            {
                ret = ret || layers[i][x, y].Type.GeneralType.Moveable;
                if (layers[i][x, y].Type.GeneralType.BlocksMovement)
                {
                    return false;
                }
            }
            return ret;
        }

        /// <summary>
        /// True when any layer at the cell is tall.
        /// </summary>
        public bool IsTall(int x, int y)
        {
            if (enableCaching) return tallCache[x, y];

            for (int i = 0; i < layers.Length; ++i)
            {
                if (layers[i][x, y].Type.GeneralType.Tall)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// doodadPassable reflects only the doodads present when the map was built.
        /// </summary>
        public bool IsPassable(int x, int y)
        {
            // map tiles are passable if they are moveable and the doodad isn't "SolidForPathfinding"
            return IsMoveable(x, y) && doodadPassable[x, y];
        }

        #region layer-specific version

        /// <summary>
        /// Returns false for a layer index outside 0 to LayerCount minus one instead of throwing,
        /// then defers to that layer's TileMap.
        /// </summary>
        public bool Contains(int layer, int x, int y)
        {
            if (layer < 0 || layer >= layers.Length) return false;
            return layers[layer].Contains(x, y);
        }

        public bool Contains(int layer, int x, int y, UnambiguousType<GeneralType> type)
        {
            if (layer < 0 || layer >= layers.Length) return false;
            return layers[layer].Contains(x, y, type);
        }

        /// <summary>
        /// A null layer searches every layer and concatenates the results bottom layer first, so
        /// one cell can appear once per layer; a given layer is searched alone, and an out-of-range
        /// index throws from the array access.
        /// </summary>
        public Tile<TypeKey, UnambiguousType<GeneralType>>[] FindAt(int? layer, Rect pos)
        {
            if(layer == null)
            {
                List<Tile<TypeKey, UnambiguousType<GeneralType>>> ret =
                    new List<Tile<TypeKey, UnambiguousType<GeneralType>>>();
                for(int i=0;i<layers.Length;++i)
                {
                    ret.AddRange(layers[i].FindAt(pos));
                }
                return ret.ToArray();
            }
            return layers[(int)layer].FindAt(pos);
        }

        public Tile<TypeKey, UnambiguousType<GeneralType>>[] FindWithin(int? layer, IShape area)
        {
            if(layer == null)
            {
                List<Tile<TypeKey, UnambiguousType<GeneralType>>> ret =
                   new List<Tile<TypeKey, UnambiguousType<GeneralType>>>();
                for (int i = 0; i < layers.Length; ++i)
                {
                    ret.AddRange(layers[i].FindWithin(area));
                }
                return ret.ToArray();
            }
            return layers[(int)layer].FindWithin(area);
        }

        /// <summary>
        /// contains and intersects are handed unchanged to every searched layer's FindWithin.
        /// </summary>
        public Tile<TypeKey, UnambiguousType<GeneralType>>[] FindWithin(int? layer, IShape area,
            ShapeRelationTester contains, ShapeRelationTester intersects)
        {
            if(layer == null)
            {
                List<Tile<TypeKey, UnambiguousType<GeneralType>>> ret =
                    new List<Tile<TypeKey, UnambiguousType<GeneralType>>>();
                for (int i = 0; i < layers.Length; ++i)
                {
                    ret.AddRange(layers[i].FindWithin(area, contains, intersects));
                }
                return ret.ToArray();
            }
            return layers[(int)layer].FindWithin(area, contains, intersects);
        }

        public Tile<TypeKey, UnambiguousType<GeneralType>>[] FindContains(int? layer, IShape area)
        {
            if(layer == null)
            {
                List<Tile<TypeKey, UnambiguousType<GeneralType>>> ret =
                    new List<Tile<TypeKey, UnambiguousType<GeneralType>>>();
                for (int i = 0; i < layers.Length; ++i)
                {
                    ret.AddRange(layers[i].FindContains(area));
                }
                return ret.ToArray();
            }
            return layers[(int)layer].FindContains(area);
        }

        /// <summary>
        /// containedBy is handed unchanged to every searched layer's FindContains.
        /// </summary>
        public Tile<TypeKey, UnambiguousType<GeneralType>>[] FindContains(int? layer, IShape area,
            ShapeRelationTester containedBy)
        {
            if(layer == null)
            {
                List<Tile<TypeKey, UnambiguousType<GeneralType>>> ret =
                    new List<Tile<TypeKey, UnambiguousType<GeneralType>>>();
                for (int i = 0; i < layers.Length; ++i)
                {
                    ret.AddRange(layers[i].FindContains(area, containedBy));
                }
                return ret.ToArray();
            }
            return layers[(int)layer].FindContains(area, containedBy);
        }

        public Tile<TypeKey, UnambiguousType<GeneralType>>[] FindIntersectsWith(int? layer, IShape area)
        {
            if(layer == null)
            {
                List<Tile<TypeKey, UnambiguousType<GeneralType>>> ret =
                    new List<Tile<TypeKey, UnambiguousType<GeneralType>>>();
                for (int i = 0; i < layers.Length; ++i)
                {
                    ret.AddRange(layers[i].FindIntersectsWith(area));
                }
                return ret.ToArray();
            }
            return layers[(int)layer].FindIntersectsWith(area);
        }

        /// <summary>
        /// intersects is handed unchanged to every searched layer's FindIntersectsWith.
        /// </summary>
        public Tile<TypeKey, UnambiguousType<GeneralType>>[] FindIntersectsWith(int? layer, IShape area, ShapeRelationTester intersects)
        {
            if(layer == null)
            {
                List<Tile<TypeKey, UnambiguousType<GeneralType>>> ret =
                        new List<Tile<TypeKey, UnambiguousType<GeneralType>>>();
                for (int i = 0; i < layers.Length; ++i)
                {
                    ret.AddRange(layers[i].FindIntersectsWith(area, intersects));
                }
                return ret.ToArray();
            }
            return layers[(int)layer].FindIntersectsWith(area, intersects);
        }

        #endregion

        #endregion

        #region Grid stuff

        /// <summary>
        /// The shape counts as moveable only when it touches no cell whose moveableGrid value is
        /// false, so a shape overlapping a single blocked cell fails.
        /// </summary>
        public bool IsMoveable(IShape shape)
        {
            return !moveableGrid.IntersectsWith(shape, false);
        }

        /// <summary>
        /// Yields the cells under the shape whose moveable value is true; FindNotMoveable yields
        /// those that are false.
        /// </summary>
        public IEnumerable<Point> FindMoveable(IShape shape)
        {
            return moveableGrid.FindIntersectsWith(shape, true);
        }

        public IEnumerable<Point> FindNotMoveable(IShape shape)
        {
            return moveableGrid.FindIntersectsWith(shape, false);
        }

        /// <summary>
        /// Unlike IsMoveable, one tall cell under the shape is enough to return true.
        /// </summary>
        public bool IsTall(IShape shape)
        {
            return tallGrid.IntersectsWith(shape, true);
        }

        public IEnumerable<Point> FindTall(IShape shape)
        {
            return tallGrid.FindIntersectsWith(shape, true);
        }

        public IEnumerable<Point> FindNotTall(IShape shape)
        {
            return tallGrid.FindIntersectsWith(shape, false);
        }

        /// <summary>
        /// Same rule as IsMoveable(IShape) but on passableGrid, so solid doodads also block;
        /// FindShortPath uses this with a segment to test a straight route.
        /// </summary>
        public bool IsPassable(IShape shape)
        {
            return !passableGrid.IntersectsWith(shape, false);
        }

        public IEnumerable<Point> FindPassable(IShape shape)
        {
            return passableGrid.FindIntersectsWith(shape, true);
        }

        public IEnumerable<Point> FindNotPassable(IShape shape)
        {
            return passableGrid.FindIntersectsWith(shape, false);
        }
        #endregion

        #endregion

        #region IMap Properties
        /// <summary>
        /// Indexer by layer, then cell; indices are not range-checked here.
        /// </summary>
        public Tile<TypeKey, UnambiguousType<GeneralType>> this[int layer, int x, int y]
        {
            get
            {
                return layers[layer][x, y];
            }
        }

        /// <summary>
        /// Size, tile size and bounds are read from layer 0, which holds because every layer shares
        /// its dimensions; a map with no layers would throw here.
        /// </summary>
        public Vector PixelSize
        {
            get { return layers[0].PixelSize; }
        }

        public int LayerCount
        {
            get { return layers.Length; }
        }
        public int Width
        {
            get { return layers[0].Width; }
        }

        public int Height
        {
            get { return layers[0].Height; }
        }

        public Vector TileSize
        {
            get { return layers[0].TileSize; }
        }

        public Rect BoundingRect
        {
            get
            {
                return layers[0].BoundingRect;
            }
        }

        /// <summary>
        /// Yields every tile of layer 0, then every tile of layer 1, and so on.
        /// </summary>
        public IEnumerator<Tile<TypeKey, UnambiguousType<GeneralType>>> GetEnumerator()
        {
            for (int i = 0; i < layers.Length; ++i)
            {
                foreach (var tile in layers[i])
                {
                    yield return tile;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region doodad stuff
        /// <summary>
        /// Read-only view over the live list, so it reflects later additions and removals.
        /// </summary>
        public ReadOnlyCollection<MapDoodad> Doodads
        {
            get { return doodads.AsReadOnly(); }
        }

        /// <summary>
        /// Only the list changes; doodadPassable, passable and passableGrid were fixed when the map
        /// was built and do not follow doodads added, removed or inserted later.
        /// </summary>
        public void AddDoodad(MapDoodad doodad)
        {
            doodads.Add(doodad);
        }

        public void RemoveDoodadAt(int index)
        {
            doodads.RemoveAt(index);
        }

        public void InsertDoodad(int index, MapDoodad doodad)
        {
            doodads.Insert(index, doodad);
        }

        /// <summary>
        /// Lazily yields doodads whose position, resolved through the doodad rules, intersects the
        /// screen rect grown by DrawClipBuffer on each axis; changing the doodad list while
        /// enumerating throws from the list enumerator.
        /// </summary>
        public IEnumerable<MapDoodad> FindDoodadsOnScreen(Rect gameScreenRect)
        {
            var clipRect = gameScreenRect;
            clipRect = clipRect.Inflate(app.Rules.General.DrawClipBuffer, app.Rules.General.DrawClipBuffer);

            foreach (var doodad in doodads)
            {
                if (clipRect.IntersectsWith(doodad.GetPosition(app.Rules.Doodads)))
                {
                    yield return doodad;
                }
            }
        }
        #endregion

        #region roof stuff
        /// <summary>
        /// Read-only view over the live roof list.
        /// </summary>
        public ReadOnlyCollection<MapRoof> Roofs
        {
            get { return roofs.AsReadOnly(); }
        }

        /// <summary>
        /// Unlike the constructor, roofs added here are not checked against BoundingRect.
        /// </summary>
        public void AddRoof(MapRoof roof)
        {
            roofs.Add(roof);
        }

        public void RemoveRoofAt(int index)
        {
            roofs.RemoveAt(index);
        }

        public void InsertRoof(int index, MapRoof roof)
        {
            roofs.Insert(index, roof);
        }

        /// <summary>
        /// Same clipping as FindDoodadsOnScreen, but it uses the roof's stored position directly.
        /// </summary>
        public IEnumerable<MapRoof> FindRoofsOnScreen(Rect gameScreenRect)
        {
            var clipRect = gameScreenRect;
            clipRect = clipRect.Inflate(app.Rules.General.DrawClipBuffer, app.Rules.General.DrawClipBuffer);

            foreach (var roof in roofs)
            {
                if (clipRect.IntersectsWith(roof.Position))
                {
                    yield return roof;
                }
            }
        }
        #endregion

        /// <summary>
        /// The texture built at construction and updated per cell by SetTile.
        /// </summary>
        public Texture MinimapTexture
        {
            get { return minimap; }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Builds a map whose layers are generated from randomSets rather than loaded.
        /// </summary>
        public static Map Create(App app, int width, int height, TypeKey[][] randomSets,
            MapDoodad[] doodads, MapRoof[] roofs)
        {
            return new Map(app, width, height, randomSets, doodads, roofs);
        }

        /// <summary>
        /// Rebuilds full type keys from general-type indices, one grid per layer, then hands them
        /// to the constructor, which throws if the grids differ in size. Each index is looked up in
        /// rule layer k, so it must be a valid index into that layer's tile list.
        /// </summary>
        public static Map Create(App app, int[][,] ints, MapDoodad[] doodads, MapRoof[] roofs)
        {
            TypeKey[][,] layers = new TypeKey[ints.Length][,];
            for (int k = 0; k < ints.Length; ++k)
            {
                int width = ints[k].GetLength(0);
                int height = ints[k].GetLength(1);
                layers[k] = new TypeKey[width, height];

                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        int generalTypeIndex = ints[k][x, y];
                        GeneralType type = app.Rules.Terrain.Layers[k].Tiles[generalTypeIndex];

                        #region calculate tile type

                        // The blend shape is an 8-bit mask of the neighbours this type blends
                        // with, clockwise from the top-left: top-left 128, top 64, top-right 32,
                        // right 16, bottom-right 8, bottom 4, bottom-left 2, left 1. Neighbours
                        // off the map add nothing, so corner cell (0, 0) reaches at most 16 + 8 +
                        // 4 = 28, while an interior cell blending on all sides reaches 255, which
                        // still fits the byte in the TypeKey.
                        int tileType = 0;

                        if (x > 0 && y > 0)
                        {
                            int i = ints[k][x - 1, y - 1];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 128;
                        }

                        if (y > 0)
                        {
                            int i = ints[k][x, y - 1];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 64;
                        }

                        if (x < width - 1 && y > 0)
                        {
                            int i = ints[k][x + 1, y - 1];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 32;
                        }

                        if (x < width - 1)
                        {
                            int i = ints[k][x + 1, y];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 16;
                        }

                        if (x < width - 1 && y < height - 1)
                        {
                            int i = ints[k][x + 1, y + 1];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 8;
                        }

                        if (y < height - 1)
                        {
                            int i = ints[k][x, y + 1];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 4;
                        }

                        if (x > 0 && y < height - 1)
                        {
                            int i = ints[k][x - 1, y + 1];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 2;
                        }

                        if (x > 0)
                        {
                            int i = ints[k][x - 1, y];
                            if (type.BlendsWith(app.Rules.Terrain.Layers[k].Tiles[i]))
                                tileType += 1;
                        }

                        // choose random variant
                        int variant = app.Rand.Int32(0, app.Rules.Terrain.Layers[k].Tiles[generalTypeIndex].GetUnambiguousTypes(tileType).Count - 1);

                        #endregion

                        // The variant is drawn from app.Rand between 0 and the count of
                        // unambiguous types for this shape minus one, so loading the same saved
                        // map twice can pick different variants.
                        layers[k][x, y] = new TypeKey(generalTypeIndex, (byte)tileType, (byte)variant);
                    }
                }
            }

            return new Map(app, layers, doodads, roofs);
        }
        #region version supports

        /// <summary>
        /// Reads the version first and then only the fields that version wrote: v0_10_0 has layers
        /// and doodads and gets an empty roof list, while v0_10_2 adds roofs. Any other version
        /// throws NotImplementedException.
        /// </summary>
        public static Map Load(App app, System.IO.BinaryReader reader)
        {
            MapSaveVersion version = app.Serializer.BinaryDeserialize<MapSaveVersion>(reader);
            
            switch (version)
            {
                case MapSaveVersion.v0_10_0:
                    {
                        int[][,] ints = app.Serializer.BinaryDeserialize<int[][,]>(reader);
                        MapDoodad[] doodads = app.Serializer.BinaryDeserialize<MapDoodad[]>(reader);

                        return Create(app, ints, doodads, new MapRoof[] { });
                    }
                case MapSaveVersion.v0_10_2:
                    {
                        int[][,] ints = app.Serializer.BinaryDeserialize<int[][,]>(reader);
                        MapDoodad[] doodads = app.Serializer.BinaryDeserialize<MapDoodad[]>(reader);
                        MapRoof[] roofs = app.Serializer.BinaryDeserialize<MapRoof[]>(reader);

                        return Create(app, ints, doodads, roofs);
                    }
                default:
                    throw new NotImplementedException("Unknown MapSaveVersion: " + version);
            }
        }

        /// <summary>
        /// Opens the file read-only and disposes it after Load returns, by which point Load has
        /// read everything it needs.
        /// </summary>
        public static Map Load(App app, AbsolutePath file)
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
                return Load(app, reader);
            }
        }

        /// <summary>
        /// Builds a minimap straight from saved indices without making a Map: for each cell the
        /// last layer whose type shows on the minimap sets the pixel, and cells with no such layer
        /// keep the texture's initial content. Layer 0 gives the size used for every layer.
        /// </summary>
        public static Texture CreateMinimapTexture(App app, int[][,] ints)
        {
            int width = ints[0].GetLength(0);
            int height = ints[0].GetLength(1);
            Texture tex = app.Display.CreateTexture(new Size(width, height));
            for (int a = 0; a < ints.Length; ++a)
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        int generalTypeIndex = ints[a][x, y];
                        GeneralType type = app.Rules.Terrain.Layers[a].Tiles[generalTypeIndex];

                        if (type.ShowOnMinimap)
                        {
                            tex[x, y] = (IntColor)type.MinimapColor;
                        }
                    }
                }
            }

            return tex;
        }

        /// <summary>
        /// Both known versions store the layer indices right after the version, so only those are
        /// read and the rest of the stream is left unread.
        /// </summary>
        public static Texture LoadMinimapTexture(App app, System.IO.BinaryReader reader)
        {
            MapSaveVersion version = app.Serializer.BinaryDeserialize<MapSaveVersion>(reader);
            
            switch (version)
            {
                case MapSaveVersion.v0_10_0:
                case MapSaveVersion.v0_10_2:
                    {
                        int[][,] ints = app.Serializer.BinaryDeserialize<int[][,]>(reader);
                        return CreateMinimapTexture(app, ints);
                    }
                default:
                    throw new NotImplementedException("Unknown MapSaveVersion: " + version);
            }
        }

        public static Texture LoadMinimapTexture(App app, AbsolutePath file)
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
                return LoadMinimapTexture(app, reader);
            }
        }

        /// <summary>
        /// After the version, reads three Int32 values straight from the reader as layer count,
        /// width and height, so the result is right only if the serializer's encoding of the
        /// int[][,] that Save writes next begins with those three values.
        /// </summary>
        public static Size LoadMapSize(App app, System.IO.BinaryReader reader)
        {
            MapSaveVersion version = app.Serializer.BinaryDeserialize<MapSaveVersion>(reader);
            
            switch (version)
            {
                case MapSaveVersion.v0_10_0:
                case MapSaveVersion.v0_10_2:
                    {
                        int layerCount = reader.ReadInt32();
                        int width = reader.ReadInt32();
                        int height = reader.ReadInt32();
                        return new Size(width, height);
                    }
                default:
                    throw new NotImplementedException("Unknown MapSaveVersion: " + version);
            }
        }

        public static Size LoadMapSize(App app, AbsolutePath file)
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
                return LoadMapSize(app, reader);
            }
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Moves the rect's corner back by one tile and grows its size by one tile, so the right
        /// and bottom edges stay where they were: with 32-pixel tiles, a screen rect at (100, 50)
        /// of size 640 by 480 becomes (68, 18) of size 672 by 512.
        /// </summary>
        private Rect getDisplayRect(Rect gameScreenRect)
        {
            Rect ret = gameScreenRect;
            ret.Location -= TileSize;
            ret.Size += TileSize;
            return ret;
        }

        /// <summary>
        /// Each layer gets its own stencil bit: layer 0 uses 1, layer 2 uses 4. With NotEqual and
        /// the reference and test mask both set to that bit, a pixel passes only where that stencil
        /// bit is not set, and writes are confined to the same bit. The byte cast keeps the bits
        /// distinct only for layers 0 to 7. Writing and testing are switched off again afterwards,
        /// so later draws are unaffected.
        /// </summary>
        private void drawShadowLayer(Display dis, MapDrawInfo drawInfo, int layer)
        {
            // enable writing to appropriate stencil buffer(s)
            app.Display.State.StencilWritingEnable = true;

            // enable stencil testing
            app.Display.State.StencilTestingEnable = true;

            byte mask = (byte)(1 << layer);
            app.Display.State.StencilReference = mask;
            app.Display.State.StencilWriteMask = mask;
            app.Display.State.StencilTestMask = mask;
            app.Display.State.StencilComparison = StencilComparison.NotEqual;

            shadowLayers[layer].Draw(dis, drawInfo);

            // disable writing to stencil buffer
            app.Display.State.StencilWritingEnable = false;
            app.Display.State.StencilTestingEnable = false;
        }

        /// <summary>
        /// The delegate captures the layer index and reads frameDrawInfo when the renderer calls
        /// it, so it draws with whatever AddSprites last stored, and it draws to app.Display.
        /// </summary>
        private void addLayerSprites(SpriteRenderer sr, int layer, DepthLevel dl)
        {
            sr.Add(
                delegate(Display dis)
                {
                    if (app.Settings.TerrainShadows)
                    {
                        drawShadowLayer(app.Display, frameDrawInfo, layer);
                    }

                    layers[layer].Draw(app.Display, frameDrawInfo);
                },
                dl);
        }

        /// <summary>
        /// Allocates a Width by Height texture, one pixel per cell, and paints layers bottom to
        /// top, so the highest layer that shows on the minimap sets each pixel.
        /// </summary>
        private void createMinimap()
        {
            minimap = app.Display.CreateTexture(new Size(Width, Height));

            for (int k = 0; k < layers.Length; ++k)
            {
                for (int y = 0; y < Height; ++y)
                {
                    for (int x = 0; x < Width; ++x)
                    {
                        GeneralType type = layers[k][x, y].Type.AmbiguousType.GeneralType;

                        if (type.ShowOnMinimap)
                        {
                            minimap[x, y] = (IntColor)type.MinimapColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the three caches by calling the per-cell queries while enableCaching is still
        /// false, so they scan the layers, and switches caching on only after every cell is done.
        /// doodadPassable starts all true and passable starts equal to moveable;
        /// accountForDoodadPassability then clears cells under solid doodads, so it has to run
        /// last, once passableGrid exists.
        /// </summary>
        private void createGrids()
        {
            bool[,]
                moveableArray = new bool[Width, Height],
                tallArray = new bool[Width, Height],
                trackableArray = new bool[Width, Height];
            doodadPassable = new bool[Width, Height];
            passable = new bool[Width, Height];

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    moveableArray[x, y] = IsMoveable(x, y);
                    tallArray[x, y] = IsTall(x, y);
                    trackableArray[x, y] = IsTrackable(x, y);

                    doodadPassable[x, y] = true;
                    passable[x, y] = moveableArray[x, y];
                }
            }

            moveableCache = moveableArray;
            tallCache = tallArray;
            trackableCache = trackableArray;
            enableCaching = true;

            moveableGrid = new BoolGrid(moveableArray, Vector.Zero, TileSize);
            tallGrid = new BoolGrid(tallArray, Vector.Zero, TileSize);
            passableGrid = new BoolGrid(moveableArray, Vector.Zero, TileSize); //set passable grid to moveableGrid for now

            accountForDoodadPassability();
        }

        /// <summary>
        /// A doodad is solid when its rules make it neither moveable nor collectable. Its footprint
        /// is a circle of rules.Radius times the doodad's scale, so radius 20 at scale 1.5 covers
        /// 30 units, and every cell whose layer-0 tile intersects that circle becomes impassable in
        /// doodadPassable, passable and passableGrid. Layer 0 serves only to find cell coordinates,
        /// since all layers share them.
        /// </summary>
        private void accountForDoodadPassability()
        {
            foreach (MapDoodad doodad in doodads)
            {
                DoodadRules rules = app.Rules.Doodads[doodad.Key];
                if (!rules.Moveable && !rules.Collectable)
                {
                    Circle area = new Circle(doodad.Location, rules.Radius * doodad.Scale);
                    foreach (Tile<TypeKey, UnambiguousType<GeneralType>> tile in FindIntersectsWith(0, area))
                    {
                        doodadPassable[tile.X, tile.Y] = false;
                        passable[tile.X, tile.Y] = false;
                        passableGrid[tile.X, tile.Y] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Layers are grouped by the depth level given in the rules, keeping their rule order
        /// within each group. This uses the number of layers actually built, not the rule layer
        /// count.
        /// </summary>
        private void createDepthIndices()
        {
            for (int i = 0; i < layers.Length; ++i)
            {
                // Layer i takes the depth level of rule layer i, and the first layer found at a
                // level creates that level's list.
                DepthLevel dl = app.Rules.Terrain.Layers[i].DepthLevel;

                if (!depthIndices.ContainsKey(dl))
                {
                    depthIndices.Add(dl, new List<int>());
                }

                depthIndices[dl].Add(i);
            }
        }

        #endregion
    }
}
