/*
 * Tests the 2D scene graph, A* grid pathfinding and tile maps with no graphics device.
 * RecordingDisplay keeps every quad it is asked to draw, and TestClock keeps settable times that
 * never move on their own, so SceneRoot.Draw, SceneRoot.Update and TileMap.Draw can run in memory.
 * Most checks turn the recorded quads into rectangles with QuadBounds and compare them. The
 * pathfinding test builds its maps from text rows with Grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling.Game.Maps;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Pathfinding;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using Xunit;
using Matrix3 = Halfling.Geometry.Dim3.Matrix;

namespace Tests.Engine
{
    public class SceneTests
    {
        /// <summary>
        /// A display that only records the quads sent to it.
        /// </summary>
        private class RecordingDisplay : Display
        {
            /// <summary>
            /// Both the single-quad and the array Draw overloads add to this list, so tests see
            /// quads whether or not they were drawn in batches; TriangleCount counts two per quad.
            /// </summary>
            public readonly List<Quad> Quads = new List<Quad>();

            /// <summary>
            /// Backs CreateQuadBuffer with a plain array so that code drawing through quad buffers
            /// works; Array.Resize keeps the existing entries up to the new size.
            /// </summary>
            private class ListQuadArray : QuadArray
            {
                private Quad[] _quads;
                public ListQuadArray(int size) { _quads = new Quad[size]; }
                public override Quad this[int i] { get { return _quads[i]; } set { _quads[i] = value; } }
                public override int Size { get { return _quads.Length; } }
                public override void Resize(int size) { Array.Resize(ref _quads, size); }
            }

            public override bool CanRender { get { return true; } }
            public override bool Windowed { get; set; }
            public override AntialiasMode AntialiasMode { get; set; }
            public override DisplayMode FullscreenMode { get; set; }
            public override bool VerticalSync { get; set; }
            public override Size ScreenSize { get; set; }
            /// <summary>
            /// Adapter size and current mode just mirror the settable screen size and fullscreen
            /// mode.
            /// </summary>
            public override Size AdapterSize { get { return ScreenSize; } }
            public override DisplayMode CurrentMode { get { return FullscreenMode; } }
            public override int Adapter { get { return 0; } }
            public override int TriangleCount { get { return Quads.Count * 2; } }
            public override Matrix3 DefaultOrthogonalProjection { get { return Matrix3.Identity; } }
            public override int MaxLights { get { return 8; } }
            public override IEnumerable<DisplayMode> AvailableFullscreenModes { get { yield break; } }
            public override void Draw(ref Seg seg) { }
            public override void Draw(ref Tri tri) { }
            public override void Draw(ref Quad quad) { Quads.Add(quad); }
            public override void Draw(TriArray tris, int start, int count) { }
            public override void Draw(QuadArray quads, int start, int count)
            {
                // Copies the entries from start to start + count - 1, matching the range the
                // caller asked for.
                for (int i = start; i < start + count; i++)
                    Quads.Add(quads[i]);
            }
            public override void Clear(IntColor color, float depth, int stencil) { }
            public override void ClearColorBuffer(IntColor color) { }
            public override void ClearDepthBuffer(float depth) { }
            public override void ClearStencilBuffer(int stencil) { }
            /// <summary>
            /// Every texture and render-target factory except the quad buffer throws
            /// NotSupportedException, so the sprites in these tests pass a null texture.
            /// </summary>
            public override Texture CreateTexture(string filename, IntColor colorKey, bool processAlpha) { throw new NotSupportedException(); }
            public override Texture CreateTexture(Bitmap bmp, IntColor colorKey = default(IntColor), bool processAlpha = false) { throw new NotSupportedException(); }
            public override Texture CreateTexture(Size size) { throw new NotSupportedException(); }
            public override RenderTarget CreateRenderTarget(Size size) { throw new NotSupportedException(); }
            public override TriArray CreateTriBuffer(int size) { throw new NotSupportedException(); }
            public override QuadArray CreateQuadBuffer(int size) { return new ListQuadArray(size); }
            public override void BeginFrame() { }
            public override void EndFrame() { }
            /// <summary>
            /// Nothing is written to disk; the given name is returned unchanged.
            /// </summary>
            public override string SaveScreenShot(string filename) { return filename; }
            public override string GetDebugText() { return "recording"; }
            protected override void OnStateChanged(RenderStateProperty changedProperty) { }
            protected override void OnLightChanged(int index, Light light) { }
        }

        /// <summary>
        /// Time and StartTime are plain properties left at their defaults, and Poll does nothing,
        /// so every Update sees the same time.
        /// </summary>
        private class TestClock : Clock
        {
            public override Time Time { get; set; }
            public override Time StartTime { get; set; }
            public override void Poll() { }
            public override string GetDebugText() { return "test clock"; }
        }

        /// <summary>
        /// Treats V1 and V4 as opposite corners and keeps only X and Y, which is enough for
        /// axis-aligned sprite and tile quads.
        /// </summary>
        private static Rect QuadBounds(Quad q)
        {
            return Rect.BoundPoints(new Vector(q.V1.Pos.X, q.V1.Pos.Y), new Vector(q.V4.Pos.X, q.V4.Pos.Y));
        }

        private static Node AddSprite(SceneRoot root, Vector location, Vector size)
        {
            // The location is set before the node joins the root; the SizeP property gives the
            // sprite its extent.
            var node = new Node("sprite") { Location = location };
            node.Components.Add(new SpriteC());
            node.Properties.Set(new SizeP(size));
            root.Children.Add(node);
            return node;
        }

        [Fact]
        public void InheritedPropertyCacheFollowsChanges()
        {
            var parent = new Node("parent");
            var child = new Node("child");
            // A lookup while detached caches the default; joining a parent drops it.
            Assert.Equal(uint.MaxValue, child.Properties.Get<CollisionMaskP>(true).Value);
            parent.Children.Add(child);
            // The parent's value is set after the child has joined, so the child must also pick up
            // changes made to an existing parent.
            parent.Properties.Set(new CollisionMaskP(4));
            Assert.Equal(4u, child.Properties.Get<CollisionMaskP>(true).Value);
            // Replacing the cached own value at the same priority reaches the cache too.
            parent.Properties.Set(new CollisionMaskP(8));
            Assert.Equal(8u, child.Properties.Get<CollisionMaskP>(true).Value);
        }

        [Fact]
        public void SceneRootDrawsVisibleSpritesAndReportsCollisions()
        {
            var dis = new RecordingDisplay { ScreenSize = new Size(200, 100) };
            var clock = new TestClock();
            var root = new SceneRoot();

            var cameraNode = new Node("camera");
            var camera = new CameraC();
            cameraNode.Components.Add(camera);
            // A 20 by 10 lens drawn into a 200 by 100 viewport.
            cameraNode.Properties.Set(new CameraLensSizeP(new Vector(20, 10)));
            root.Children.Add(cameraNode);

            // The sprite is centred on its location: (3, 2) with size 2 by 2 gives bounds from (2,
            // 1), as asserted below.
            Node near = AddSprite(root, new Vector(3, 2), new Vector(2, 2));
            // At (100, 100) this sprite is far outside the lens, so only one quad is drawn.
            AddSprite(root, new Vector(100, 100), new Vector(2, 2));
            var viewport = new Viewport(new IntRect(0, 0, 200, 100));

            root.Draw(dis, clock, viewport, camera);
            Assert.Equal(new[] { new Rect(2, 1, 2, 2) }, dis.Quads.Select(QuadBounds));

            // Moving the node re-bounds its sprite before the next draw.
            near.Location = new Vector(-3, 0);
            dis.Quads.Clear();
            root.Draw(dis, clock, viewport, camera);
            // At (-3, 0) the same centring gives bounds from (-4, -1).
            Assert.Equal(new[] { new Rect(-4, -1, 2, 2) }, dis.Quads.Select(QuadBounds));

            // Removing the sprite component takes it out of the scene.
            near.Components.Remove(near.Components.First());
            dis.Quads.Clear();
            root.Draw(dis, clock, viewport, camera);
            Assert.Empty(dis.Quads);

            var wall = new Node("wall") { Location = new Vector(0, 0) };
            wall.Components.Add(new CollideeC());
            // The shape is local to the node: wall spans x from -1 to 1.
            wall.Properties.Set(new ShapeP(new Rect(-1, -1, 2, 2)));
            root.Children.Add(wall);

            // mover's shape spans x from 0.5 to 2.5, overlapping the wall by 0.5.
            var mover = new Node("mover") { Location = new Vector(1.5, 0) };
            var collider = new ColliderC();
            var events = new List<string>();
            collider.CollisionEntered += (s, e) => events.Add("entered");
            collider.CollisionContinued += (s, e) => events.Add("continued");
            collider.CollisionLeft += (s, e) => events.Add("left");
            mover.Components.Add(collider);
            mover.Properties.Set(new ShapeP(new Rect(-1, -1, 2, 2)));
            root.Children.Add(mover);

            // The first Update reports entered and the second reports continued; at x = 10 the
            // shape spans 9 to 11, which gives left.
            root.Update(clock);
            root.Update(clock);
            mover.Location = new Vector(10, 0);
            root.Update(clock);
            Assert.Equal(new[] { "entered", "continued", "left" }, events);

            // A mask with no shared bit never collides.
            mover.Location = new Vector(0.5, 0);
            // 2 AND 1 is 0, so although the shapes overlap again at x = 0.5, no entered event is
            // added.
            mover.Properties.Set(new CollisionMaskP(2));
            wall.Properties.Set(new CollisionMaskP(1));
            root.Update(clock);
            Assert.Equal(3, events.Count);
        }

        /// <summary>
        /// Logs its name on each Update call so the test can read the order of calls.
        /// </summary>
        private class Recorder : UpdateableComponent
        {
            private readonly List<string> _log;
            private readonly string _name;
            public Recorder(List<string> log, string name) { _log = log; _name = name; }
            protected override void Update(Clock clock, SceneRoot root) { _log.Add(_name); }
        }

        [Fact]
        public void SceneRootRunsCallbacksThenUpdatesInSortOrder()
        {
            var root = new SceneRoot();
            var log = new List<string>();
            // The nodes are added as b, a, c with sort keys 2, 1, 2; the expected a, b, c shows
            // the lower key first and, for equal keys, the order they were added.
            foreach (var item in new[] { Tuple.Create("b", 2), Tuple.Create("a", 1), Tuple.Create("c", 2) })
            {
                var node = new Node(item.Item1);
                node.Components.Add(new Recorder(log, item.Item1));
                node.Properties.Set(new UpdateSortP(item.Item2));
                root.Children.Add(node);
            }
            // The one-time callback runs before the component updates of the first Update only.
            root.AddOneTimePreUpdateCallback((clock, r) => log.Add("pre"));
            root.Update(new TestClock());
            root.Update(new TestClock());
            Assert.Equal(new[] { "pre", "a", "b", "c", "a", "b", "c" }, log);

            // An unparented node stops being updated; one outside any scene can be moved freely.
            var b = root.Children[0];
            b.Parent = null;
            var loose = new Node("loose");
            // b is moved under a node that is not in any scene and then detached again; neither
            // step raises an error.
            b.Parent = loose;
            b.Parent = null;
            log.Clear();
            root.Update(new TestClock());
            Assert.Equal(new[] { "a", "c" }, log);
        }

        private static bool[,] Grid(params string[] rows)
        {
            // The array is indexed [x, y], sized by the first row's length and the number of rows;
            // any character other than '#' is open.
            var grid = new bool[rows[0].Length, rows.Length];
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    grid[x, y] = rows[y][x] != '#';
            return grid;
        }

        [Fact]
        public void AStarGoesRoundAnObstacleAndStopsWhenBoxedIn()
        {
            // A wall at x = 2 covers rows 1 to 3.
            bool[,] open = Grid(
                ".....",
                "..#..",
                "..#..",
                "..#..",
                ".....");
            var finder = new AStarGridPathfinder(GridTools.CreateAdjacencyGrid(open, false), false);
            // The path goes up or down to row 0 or row 4 and back, 8 steps in all: for example
            // (0,2), (1,2), (1,1), (1,0), (2,0), (3,0), (3,1), (3,2), (4,2), which is the 9 nodes
            // asserted.
            CompleteGridPath path = finder.FindShortestPath(new Point(0, 2), new Point(4, 2));
            Assert.NotNull(path);
            Assert.Equal(9, path.Path.Count);
            Assert.DoesNotContain(path.Path, p => !open[p.X, p.Y]);
            // Every step changes x or y by exactly one, so with false the path never moves
            // diagonally.
            for (int i = 1; i < path.Path.Count; i++)
                Assert.Equal(1, Math.Abs(path.Path[i].X - path.Path[i - 1].X) + Math.Abs(path.Path[i].Y - path.Path[i - 1].Y));

            // Walking the same result through IPath ends on the goal with a length of 8, one per
            // step, compared to 6 decimal places.
            IPath<Point> walk = path;
            while (!walk.IsFinished)
                walk.GetNextNode();
            Assert.Equal(new Point(4, 2), walk.CurrentNode);
            Assert.Equal(8, walk.CurrentLength, 6);

            // A ring of walls seals (2, 2), and its corners are walls too, so even diagonal moves,
            // enabled with true, cannot get in or out.
            bool[,] boxed = Grid(
                ".....",
                ".###.",
                ".#.#.",
                ".###.",
                ".....");
            var boxedFinder = new AStarGridPathfinder(GridTools.CreateAdjacencyGrid(boxed, true), true);
            // A null result with the flag still false means the search ran out of cells, not out
            // of iterations.
            Assert.Null(boxedFinder.FindShortestPath(new Point(0, 0), new Point(2, 2)));
            Assert.False(boxedFinder.DidReachMaxIterations);
            // Starting inside the ring, the single open cell runs out before the limit of 5, so
            // the flag stays false.
            Assert.Null(((IPathfinder<Point>)boxedFinder).FindShortestPath(new Point(2, 2), new Point(4, 4), 5));
            Assert.False(boxedFinder.DidReachMaxIterations);
            // With a limit of 3, the large outer region cannot be used up in time, so the flag is
            // set.
            Assert.Null(boxedFinder.FindShortestPath(new Point(0, 0), new Point(4, 4), 3));
            Assert.True(boxedFinder.DidReachMaxIterations);

            // The flood grid gives wall cells 0 and gives each separate open area its own value,
            // so inside and outside differ while two outer corners match.
            short[,] regions = GridTools.CreateFloodGrid(boxed, GridTools.CreateAdjacencyGrid(boxed, false), false);
            Assert.Equal(0, regions[1, 1]);
            Assert.NotEqual(regions[0, 0], regions[2, 2]);
            Assert.Equal(regions[0, 0], regions[4, 4]);
        }

        [Fact]
        public void TileMapDrawsItsTilesInBatches()
        {
            var dis = new RecordingDisplay { ScreenSize = new Size(64, 64) };
            var grass = new TileType(new Sprite(null, TextureMode.Point, new IntColor(0, 255, 0), new Vector(1, 1), new Rect(0, 0, 1, 1)));
            var water = new TileType(new Sprite(null, TextureMode.Filtered, new IntColor(0, 0, 255), new Vector(1, 1), new Rect(0, 0, 1, 1)));
            // The hole's colour has zero alpha, and the draw below shows it produces no quad.
            var hole = new TileType(new Sprite(null, TextureMode.Point, new IntColor(0, 0, 0, 0), new Vector(1, 1), new Rect(0, 0, 1, 1)));
            // Indices 0, 1 and 2 stand for grass, water and hole, in that order.
            var set = new TileTypeArray<TileType>(new[] { grass, water, hole });

            var map = new TileMap<int, TileType>(dis, set, 4, 4, new Vector(8, 8), new Vector(16, 16), 0);
            // Tiles can be set by index, as here with water, or by type, as on the next line.
            map.SetTile(1, 1, 1);
            map.SetTile(2, 2, hole);
            Assert.True(map.Contains(1, 1, water));
            Assert.Equal(1, map.ToArray()[1, 1]);

            map.Draw(dis, new Rect(0, 0, 32, 32));
            // Each tile is 8 by 8, so (1, 1) covers (8, 8, 8, 8); 16 tiles minus the hole at (16,
            // 16) gives 15 quads.
            Assert.Equal(15, dis.Quads.Count);
            Assert.Contains(new Rect(8, 8, 8, 8), dis.Quads.Select(QuadBounds));
            Assert.DoesNotContain(new Rect(16, 16, 8, 8), dis.Quads.Select(QuadBounds));

            dis.Quads.Clear();
            // An 8 by 8 view takes in tile (0, 0) and leaves out far tiles such as (3, 3) at (24,
            // 24).
            map.Draw(dis, new Rect(0, 0, 8, 8));
            Assert.Contains(new Rect(0, 0, 8, 8), dis.Quads.Select(QuadBounds));
            Assert.DoesNotContain(new Rect(24, 24, 8, 8), dis.Quads.Select(QuadBounds));
        }
    }
}
