/*
 * Tests for the graphics layer. Most of them drive render state, colours, quads and text layout
 * against LogDisplay, an in-memory display that draws nothing and logs the name of each state
 * change it is told about, so the tests can check which changes are reported and in what order.
 * GraphicsWindowTests instead opens a real window and display through the platform's device
 * factory, draws a quad and a sprite, saves a screenshot and checks pixels read back from it.
 * Window tests run one at a time in their own collection, with the X connection fixture created
 * before them and disposed after them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Halfling.Application;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Windows;
using Xunit;
using Matrix = Halfling.Geometry.Dim3.Matrix;

namespace Tests.Engine
{
    public class GraphicsTests
    {
        /// <summary>
        /// A texture that has a size and nothing else: every texel reads as the default colour, and
        /// writes are dropped.
        /// </summary>
        private class MemTexture : Texture
        {
            private readonly Size _size;
            public MemTexture(Size size) : base(null, new IntColor(), false) { _size = size; }
            public override IntColor this[int x, int y] { get { return new IntColor(); } set { } }
            public override Size ActualSize { get { return _size; } }
            public override Size SourceSize { get { return _size; } }
            public override Texture Clone() { return new MemTexture(_size); }
        }

        /// <summary>
        /// Keeps quads in a plain array; Resize keeps the existing quads up to the new size.
        /// </summary>
        private class MemQuads : QuadArray
        {
            private Quad[] _q;
            public MemQuads(int size) { _q = new Quad[size]; }
            public override Quad this[int i] { get { return _q[i]; } set { _q[i] = value; } }
            public override int Size { get { return _q.Length; } }
            public override void Resize(int size) { Array.Resize(ref _q, size); }
        }

        /// <summary>
        /// Records what it is told about state changes; drawing does nothing.
        /// </summary>
        private class LogDisplay : Display
        {
            /// <summary>
            /// Names of the changed state properties, in the order the notifications arrive.
            /// </summary>
            public readonly List<string> Log = new List<string>();
            public override bool CanRender { get { return true; } }
            public override bool Windowed { get; set; }
            public override AntialiasMode AntialiasMode { get; set; }
            public override DisplayMode FullscreenMode { get; set; }
            public override bool VerticalSync { get; set; }
            public override Size ScreenSize { get { return new Size(640, 480); } set { } }
            public override Size AdapterSize { get { return ScreenSize; } }
            public override DisplayMode CurrentMode { get { return new DisplayMode(640, 480, 32); } }
            public override int Adapter { get { return 0; } }
            public override int TriangleCount { get { return 0; } }
            public override Matrix DefaultOrthogonalProjection { get { return Matrix.ProjectionOrthogonal(640, 480, 1); } }
            public override int MaxLights { get { return 0; } }
            public override IEnumerable<DisplayMode> AvailableFullscreenModes { get { return new DisplayMode[0]; } }
            public override void Draw(ref Seg seg) { }
            public override void Draw(ref Tri tri) { }
            public override void Draw(ref Quad quad) { }
            public override void Draw(TriArray tris, int start, int count) { }
            public override void Draw(QuadArray quads, int start, int count) { }
            public override void Clear(IntColor color, float depth, int stencil) { }
            public override void ClearColorBuffer(IntColor color) { }
            public override void ClearDepthBuffer(float depth) { }
            public override void ClearStencilBuffer(int stencil) { }
            public override Texture CreateTexture(string filename, IntColor colorKey, bool processAlpha) { return null; }
            /// <summary>
            /// A texture made from a bitmap takes the bitmap's size.
            /// </summary>
            public override Texture CreateTexture(Bitmap bmp, IntColor colorKey, bool processAlpha) { return new MemTexture(bmp.Size); }
            public override Texture CreateTexture(Size size) { return new MemTexture(size); }
            public override RenderTarget CreateRenderTarget(Size size) { return null; }
            public override TriArray CreateTriBuffer(int size) { return null; }
            public override QuadArray CreateQuadBuffer(int size) { return new MemQuads(size); }
            public override void BeginFrame() { }
            public override void EndFrame() { }
            public override string SaveScreenShot(string filename) { return filename; }
            public override string GetDebugText() { return ""; }
            /// <summary>
            /// Each change notification adds the property's name, which is what the tests compare.
            /// </summary>
            protected override void OnStateChanged(RenderStateProperty changedProperty) { Log.Add(changedProperty.ToString()); }
            protected override void OnLightChanged(int index, Light light) { Log.Add("Light" + index); }
        }

        [Fact]
        public void RenderStateReportsOnlyWhatChangesAndPopResendsOnlyThat()
        {
            var dis = new LogDisplay();
            dis.State.TextureMode = TextureMode.Filtered;
            // Setting the value it already has reports nothing, so only one entry is logged.
            dis.State.TextureMode = TextureMode.Filtered;
            Assert.Equal(new[] { "TextureMode" }, dis.Log);

            // A pop sends back only what the pushed copy changed.
            dis.Log.Clear();
            // Disposing the pushed state pops it.
            using (dis.PushState())
            {
                dis.State.BlendFactor = new IntColor(1, 2, 3, 4);
                dis.State.StencilReference = 7;
                dis.State.Clipper = new IntRect(1, 2, 3, 4);
            }
            // The three sets are logged in order, then the pop reports each one again as it
            // restores it; the restored order differs from the set order, and this assertion pins
            // it down.
            Assert.Equal(new[] { "BlendFactor", "StencilReference", "Clipper", "BlendFactor", "Clipper", "StencilReference" }, dis.Log);
            Assert.Equal(new IntColor(), dis.State.BlendFactor);
            Assert.Null(dis.State.Clipper);

            // An untouched push costs nothing; a detached state reports nothing until attached.
            dis.Log.Clear();
            // A push and a pop with no change between them log nothing.
            dis.PushState();
            dis.PopState();
            // A state that is not attached to a display reports nothing when it changes.
            var rs = new RenderState();
            rs.StencilTestingEnable = true;
            Assert.Empty(dis.Log);
            // Attaching reports only what differs from the current state: TextureMode is Filtered
            // on the display but default in rs, and StencilTestingEnable was set.
            dis.SetState(rs);
            Assert.Equal(new[] { "TextureMode", "StencilTestingEnable" }, dis.Log);

            // Clippers narrow to their overlap; disjoint ones leave nothing to draw.
            rs.Clipper = null;
            // Starting from no clipper, the first rectangle is taken as it is; its overlap with
            // (5,5,10,10) is x 5..10, y 5..10.
            rs.IntersectClippers(new IntRect(0, 0, 10, 10));
            rs.IntersectClippers(new IntRect(5, 5, 10, 10));
            Assert.Equal(new IntRect(5, 5, 5, 5), rs.Clipper);
            // A disjoint rectangle leaves a clipper of zero area rather than none.
            rs.IntersectClippers(new IntRect(50, 50, 1, 1));
            Assert.Equal(0, rs.Clipper.Value.Width * rs.Clipper.Value.Height);
        }

        [Fact]
        public void SetToCopiesTextureSettingsAndNullRestoresDefaults()
        {
            var dis = new LogDisplay();
            var tex = new MemTexture(new Size(4, 4));
            // Eight values are set here: two textures, two texture functions, two colour
            // functions, a blend factor and a texture mode. Each differs from the defaults, so
            // eight notifications arrive.
            var props = new RenderStateProperties(tex, tex, TextureFunction.BlendByFactor, TextureFunction.Add,
                ColorFunction.InterpolatedColor, ColorFunction.Add, new IntColor(9, 9, 9, 9), TextureMode.Filtered);
            dis.State.SetTo(props);
            Assert.Equal(8, dis.Log.Count);
            Assert.Same(tex, dis.State.Texture2);
            Assert.Equal(ColorFunction.Add, dis.State.ColorAlphaFunction);
            Assert.Equal(new IntColor(9, 9, 9, 9), dis.State.BlendFactor);

            // Null puts all eight back to their defaults, which sends another eight notifications,
            // 16 in all.
            dis.State.SetTo(null);
            Assert.Null(dis.State.Texture);
            Assert.Equal(TextureFunction.Texture, dis.State.TextureFunction);
            Assert.Equal(ColorFunction.Multiply, dis.State.ColorAlphaFunction);
            Assert.Equal(TextureMode.Point, dis.State.TextureMode);
            Assert.Equal(16, dis.Log.Count);
        }

        [Fact]
        public void IntColorConvertsClampsAndModulates()
        {
            // Conversion keeps alpha, red, green and blue, and the four-int constructor takes them
            // in that order.
            IntColor c = Color.FromArgb(10, 20, 30, 40);
            Assert.Equal(new[] { 10, 20, 30, 40 }, new int[] { c.A, c.R, c.G, c.B });
            Assert.Equal(Color.FromArgb(10, 20, 30, 40), (Color)c);
            // The three-int constructor takes red, green and blue with alpha 255 and clamps each
            // to 0..255: 300 becomes 255 and -5 becomes 0.
            Assert.Equal(new IntColor(255, 255, 0, 0), new IntColor(300, -5, 0));
            // A float of 0.5 sets all four channels, and 0.5 × 255 = 127.5 comes out as 127.
            Assert.Equal(new IntColor(127, 127, 127, 127), new IntColor(0.5f));
            // The float replaces alpha; the other channels come from c.
            Assert.Equal(new IntColor(99, 20, 30, 40), new IntColor(99f, c));
            Assert.Equal(c, new IntColor(255, 255, 255) * c);
            // Channels multiply as fractions of 255: 128 × 128 / 255 ≈ 64, 255 × 255 / 255 = 255,
            // and 0 stays 0, so opaque white leaves c unchanged.
            Assert.Equal(new IntColor(64, 0, 255, 64), new IntColor(128, 0, 255, 128) * new IntColor(128, 255, 255, 128));
            // Alpha is compared first, so 2 beats 1 however large the other channels are.
            Assert.True(new IntColor(2, 0, 0, 0).CompareTo(new IntColor(1, 255, 255, 255)) > 0);
        }

        [Fact]
        public void QuadFromRectCornersBendAndRotation()
        {
            // The corners run top left, top right, bottom left, bottom right; V4 gets the source's
            // far corner (8,4), and with no second source rectangle Tex2 equals Tex.
            var q = new Quad(new Rect(10, 20, 30, 40), new IntColor(1, 2, 3), new Rect(0, 0, 8, 4));
            Assert.Equal(new Vec3(10, 20, 0), q.V1.Pos);
            Assert.Equal(new Vec3(40, 20, 0), q.V2.Pos);
            Assert.Equal(new Vec3(10, 60, 0), q.V3.Pos);
            Assert.Equal(new Vec3(40, 60, 0), q.V4.Pos);
            Assert.Equal(new Vec2(8, 4), q.V4.Tex);
            Assert.Equal(q.V4.Tex, q.V4.Tex2);

            // The top edge leans right by xBend.
            q = new Quad(new Rect(0, 0, 10, 10), 0f, 3, 0, 0, Vector.Zero, new IntColor(), Rect.Zero);
            Assert.Equal(3f, q.V1.Pos.X);
            Assert.Equal(0f, q.V3.Pos.X);

            // A quarter turn about the centre carries the top left to the top right.
            q = new Quad(new Rect(0, 0, 2, 2), 0.5f, 0, 0, Math.PI / 2, new Vector(0.5, 0.5), new IntColor(), Rect.Zero, new Rect(1, 1, 1, 1));
            // The centre (0.5,0.5) is a fraction of the rectangle, the point (1,1); (0,0) is
            // (-1,-1) from it, a quarter turn gives (1,-1), and adding the centre back gives
            // (2,0). The depth 0.5 becomes Z, and Tex2 takes the second source's far corner (2,2).
            Assert.Equal(2f, q.V1.Pos.X, 4);
            Assert.Equal(0f, q.V1.Pos.Y, 4);
            Assert.Equal(0.5f, q.V1.Pos.Z);
            Assert.Equal(new Vec2(2, 2), q.V4.Tex2);
        }

        [Fact]
        public void TextRendererWrapsAndAlignsLines()
        {
            var dis = new LogDisplay();
            using (var font = new FontRenderer(dis, new Font(FontFamily.GenericSansSerif, 12), true))
            {
                int a = font.GetCharWidth('a'), b = font.GetCharWidth('b'), c = font.GetCharWidth('c'), sp = font.GetCharWidth(' ');
                Assert.True(a > 0 && b > 0 && sp > 0);
                Assert.Equal(0, font.GetCharWidth('\u2603'));
                // "aa bb" fits the box; "cc" wraps onto a second line.
                var box = new IntRect(100, 50, 2 * a + sp + 2 * b + 1, 200);
                var tr = new TextRenderer(dis, font, "aa bb cc", box) { Wrap = true };
                // Index 6 is the first 'c', which starts the second line at the box's left edge,
                // one font height down.
                Rect c1 = tr.GetCharPosition(6);
                Assert.Equal(box.X, (int)c1.X);
                Assert.Equal(box.Y + font.FontHeight, (int)c1.Y);

                // Right aligned, each line ends at the box edge, its trailing space past it.
                tr.HAlignment = HAlignment.Right;
                // Index 4 is the last 'b' of line one, and index 7 is the last 'c' of line two.
                Assert.Equal(box.Right, (int)tr.GetCharPosition(4).Right);
                Assert.Equal(box.Right, (int)tr.GetCharPosition(7).Right);

                // Centred, and the two lines sit on the bottom of the box.
                tr.HAlignment = HAlignment.Center;
                tr.VAlignment = VAlignment.Bottom;
                // The second line "cc" is 2c wide, so when centred it starts half the box width
                // minus c from the left edge.
                Assert.Equal(box.X + box.Width / 2 - c, (int)tr.GetCharPosition(6).X);
                Assert.Equal(box.Bottom, (int)tr.GetCharPosition(7).Bottom);
                // There are two lines of FontHeight each, aligned to the bottom, so the text's top
                // is two heights above the box bottom.
                Assert.Equal(box.Bottom - 2 * font.FontHeight, (int)tr.BoundingRect.Y);
            }
        }
    }

    /// <summary>
    /// Only one SDL window may exist at a time, so the tests that open one run apart from all
    /// others, holding an X connection throughout.
    /// </summary>
    [CollectionDefinition("SDL window", DisableParallelization = true)]
    public class SdlWindowCollection : ICollectionFixture<XServerConnection>
    {
    }

    /// <summary>
    /// Xvfb resets itself whenever its last client leaves, and a window opened during the reset
    /// fails; one connection held open keeps it from resetting between window tests.
    /// </summary>
    public class XServerConnection : IDisposable
    {
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// Zero when no connection was made, in which case Dispose closes nothing.
        /// </summary>
        private readonly IntPtr _display;

        /// <summary>
        /// Retries XOpenDisplay every 50 ms for up to five seconds; a null name makes Xlib use the
        /// DISPLAY environment variable. If every try fails, the tests still run, but without the
        /// held connection.
        /// </summary>
        public XServerConnection()
        {
            var sw = Stopwatch.StartNew();
            while ((_display = XOpenDisplay(null)) == IntPtr.Zero && sw.ElapsedMilliseconds < 5000)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            if (_display != IntPtr.Zero)
                XCloseDisplay(_display);
        }
    }

    [Collection("SDL window")]
    public class GraphicsWindowTests
    {
        [Fact]
        public void DisplayFromDeviceFactoryDrawsQuadAndSpriteThatReadBack()
        {
            DeviceFactory factory = DeviceFactory.CurrentPlatform;
            Window window = factory.CreateWindow("Graphics test", new Point(0, 0), new Size(64, 64), false, false, null);
            // A fresh GUID keeps the file name unique, and the finally block deletes the file
            // whether or not the checks pass.
            string shot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "graphics-test-" + Guid.NewGuid() + ".png");
            try
            {
                using (Display dis = factory.CreateDisplay(window, true, new DisplayMode(64, 64, 32), false, AntialiasMode.None, 0))
                {
                    var bmp = new Bitmap(2, 2);
                    bmp.SetPixel(0, 0, Color.Blue);
                    bmp.SetPixel(1, 0, Color.Magenta);
                    bmp.SetPixel(0, 1, Color.Yellow);
                    bmp.SetPixel(1, 1, Color.Yellow);
                    Texture tex = dis.CreateTexture(bmp, Texture.DefaultColorKey, false);
                    // The test expects the magenta texel to match the default colour key and to be
                    // stored as fully transparent.
                    Assert.Equal(new IntColor(0, 0, 0, 0), tex[1, 0]);

                    dis.BeginFrame();
                    dis.Clear(new IntColor(0, 0, 0), 1, 0);
                    // The default orthogonal projection lets the rectangles below be given in
                    // screen pixels of the 64×64 display.
                    dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
                    // Null restores the default settings, which leave no texture set for the red
                    // quad.
                    dis.State.SetTo(null);
                    // The red quad covers pixels 0..32 on both axes and is checked at (16,16).
                    var red = new Quad(new Rect(0, 0, 32, 32), new IntColor(255, 0, 0), Rect.Zero);
                    dis.Draw(ref red);
                    // The sprite covers 32..64, so each of the four texels spans 16×16 pixels:
                    // (40,40) samples blue, (56,40) the keyed texel and (40,56) yellow.
                    dis.Draw(new SpriteAt(new Sprite(tex), new Rect(32, 32, 32, 32)));
                    dis.EndFrame();
                    dis.SaveScreenShot(shot);
                }
                using (var result = new Bitmap(shot))
                {
                    Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), result.GetPixel(16, 16).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(40, 40).ToArgb());
                    // The colour-keyed texel is transparent, so the black behind shows.
                    Assert.Equal(Color.Black.ToArgb(), result.GetPixel(56, 40).ToArgb());
                    Assert.Equal(Color.Yellow.ToArgb(), result.GetPixel(40, 56).ToArgb());
                    // (16,48) lies in neither rectangle, so only the cleared black is there.
                    Assert.Equal(Color.Black.ToArgb(), result.GetPixel(16, 48).ToArgb());
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the window never outlives the test.
                window.Close();
                File.Delete(shot);
            }
        }

        /// <summary>
        /// Draws a sprite into a given rectangle: the sprite's settings go into the render state
        /// first, then one quad carries its colour and both of its source rectangles.
        /// </summary>
        private class SpriteAt : IRenderable
        {
            private readonly Sprite _sprite;
            private readonly Rect _rect;
            public SpriteAt(Sprite sprite, Rect rect) { _sprite = sprite; _rect = rect; }
            public void Draw(Display dis)
            {
                dis.State.SetTo(_sprite);
                var q = new Quad(_rect, _sprite.Color, _sprite.Source, _sprite.Source2);
                dis.Draw(ref q);
            }
        }
    }
}
