/*
 * Gui tests that draw into a real 800x600 window: a shared fixture opens the window and display
 * and sets the default font renderer, and each test builds controls, drives them with scripted
 * mouse and keyboard frames through a GuiMaster and checks events, values and layout. One test
 * builds a whole menu from tree data with AutoMenu; others check the mouseover cross-fade renderer
 * against a recording renderer, clipping through a saved screenshot, and the behaviour of buttons,
 * text input, scrollbars and list boxes. Before each Input the Driver copies the current button
 * state into the previous one, so a press or release shows up only on the frame where it changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Halfling.Application;
using Halfling.Factories;
using Halfling.Geometry.Dim2;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.TreeData;
using Halfling.Windows;
using Xunit;

namespace Tests.Engine
{
    /// <summary>
    /// The window and display the gui tests share; the default font must exist before any default
    /// gui settings are read.
    /// </summary>
    public class GuiDisplayFixture : IDisposable
    {
        private readonly Window _window;
        public readonly Display Display;

        public GuiDisplayFixture()
        {
            DeviceFactory f = DeviceFactory.CurrentPlatform;
            _window = f.CreateWindow("GuiTests", new Point(0, 0), new Size(800, 600), false, false, null);
            Display = f.CreateDisplay(_window, true, new DisplayMode(800, 600, 32), false, AntialiasMode.None, 0);
            // The font renderer needs the display, so it is created last; it is a static default,
            // so every test using this fixture sees it.
            FontRenderer.Default = new FontRenderer(Display, new Font("DejaVu Sans", 10), true);
        }

        /// <summary>
        /// Teardown runs in reverse order of creation: the display made on the window goes first,
        /// then the window.
        /// </summary>
        public void Dispose()
        {
            Display.Dispose();
            _window.Close();
        }
    }

    /// <summary>
    /// The named collection groups these tests with any other class in "SDL window" so that none of
    /// them run in parallel.
    /// </summary>
    [Collection("SDL window")]
    public class GuiTests : IClassFixture<GuiDisplayFixture>
    {
        private readonly Display _dis;

        public GuiTests(GuiDisplayFixture fixture)
        {
            _dis = fixture.Display;
        }

        private class TestMouse : DummyMouse
        {
            /// <summary>
            /// Down is this frame's left-button state and WasDown the previous frame's; every other
            /// button always reads as up.
            /// </summary>
            public bool Down, WasDown;
            public override bool ButtonIsDown(MouseButton b) { return b == MouseButton.Left && Down; }
            public override bool ButtonWasDown(MouseButton b) { return b == MouseButton.Left && WasDown; }
        }

        private class TestKeyboard : DummyKeyboard
        {
            /// <summary>
            /// Queued characters reach a focused control through the count, peek and dequeue
            /// overrides below.
            /// </summary>
            public readonly Queue<char> Typed = new Queue<char>();
            public override int TypedCharacterCount { get { return Typed.Count; } }
            public override char DequeueTypedChar() { return Typed.Dequeue(); }
            public override char PeekTypedChar() { return Typed.Peek(); }
        }

        /// <summary>
        /// Runs gui frames the way the game's states do: one Input per frame over the master.
        /// </summary>
        private class Driver
        {
            public readonly Display Dis;
            public readonly TestMouse Mouse = new TestMouse();
            public readonly TestKeyboard Kb = new TestKeyboard();
            public readonly Clock Clock = new StandardClock();
            public readonly GuiMaster Master;

            public Driver(Display dis, GuiMaster master) { Dis = dis; Master = master; }
            public Driver(Display dis, IGui root) : this(dis, new GuiMaster(root)) { }

            public void Frame(int x, int y, bool down)
            {
                // WasDown has to be set from the old Down before Down changes, so a press reads as
                // Down without WasDown for exactly one frame.
                Mouse.WasDown = Mouse.Down;
                Mouse.Down = down;
                Mouse.Location = new Point(x, y);
                Master.Input(Dis, Mouse, Kb, Clock, null, null);
            }

            /// <summary>
            /// Hovers for two frames first: a box learns that a sibling stopped reacting one frame
            /// late.
            /// </summary>
            public void Click(int x, int y)
            {
                // Two hover frames, a press and a release, all at the same point.
                Frame(x, y, false);
                Frame(x, y, false);
                Frame(x, y, true);
                Frame(x, y, false);
            }
        }

        /// <summary>
        /// Shared looks, inherited by path; sprites, cursor and sounds are left out ("Name;").
        /// </summary>
        private const string MenuData = @"
Tiles { BorderTL; BorderTop; BorderTR; BorderLeft; Center; BorderRight; BorderBL; BorderBottom; BorderBR; }
Look {
    Borders { SizeLeft = 1; SizeRight = 1; SizeTop = 1; SizeBottom = 1; }
    StateNoneAppearance : /Tiles {} StateOverAppearance : /Tiles {} StateDownAppearance : /Tiles {} StateDisabledAppearance : /Tiles {}
}
Text {
    Font { Family = ""DejaVu Sans""; Size = 10; } Color = White; BackColor = Transparent; XScale = 1; YScale = 1;
    HAlignment = Center; VAlignment = Center; Wrap = true; Italics = false; Underlined = false; AutoScale = false; XYRatio = 1;
}
ButtonLook {
    ControlSettings : /Look {}
    StateNoneTextAppearance : /Text {} StateOverTextAppearance : /Text {} StateDownTextAppearance : /Text {} StateDisabledTextAppearance : /Text {}
    HoldIntervalInit = ""0.3""; HoldIntervalNorm = ""0.05""; DoubleClickInterval = ""0.5"";
    MouseOverCursor; ClickSound; MouseEnterSound;
}
BarLook {
    ControlSettings : /Look {} LessButtonSettings : /ButtonLook {} MoreButtonSettings : /ButtonLook {}
    StateNonePaddleSprite; StateOverPaddleSprite; StateDownPaddleSprite; StateDisabledPaddleSprite;
}
BoxLook {
    ControlSettings : /Look {}
    HorizontalScrollbarSettings : /BarLook {} HorizontalScrollbarHeight = 24; HorizontalScrollbarDrawFlags = Center;
    HorizontalScrollbarHoldable = true; HorizontalScrollbarIncrementCount = 24;
    VerticalScrollbarSettings : /BarLook {} VerticalScrollbarWidth = 24; VerticalScrollbarDrawFlags = Center;
    VerticalScrollbarHoldable = true; VerticalScrollbarIncrementCount = 24;
}
DropLook {
    ButtonSettings : /ButtonLook {} DropperSize { Width = 24; Height = 24; }
    StateNoneShowSprite; StateOverShowSprite; StateDownShowSprite; StateDisabledShowSprite;
    StateNoneHideSprite; StateOverHideSprite; StateDownHideSprite; StateDisabledHideSprite;
}
Menu {
    Root {
        Type = Box; Settings : /BoxLook {} Position { X = 0; Y = 0; Width = 800; Height = 600; }
        Children [
            { Type = Box; Tag = buttons; Settings : /BoxLook {} Position { X = 0; Y = 0; Width = 300; Height = 100; } LayoutMode = Stretched;
              Children [
                  { Type = Button; Tag = ok; Settings : /ButtonLook {} Text = OK; Size { Width = 100; Height = 30; } },
                  { Type = Button; Tag = cancel; Settings : /ButtonLook {} Text = Cancel; Size { Width = 100; Height = 30; } },
              ] },
            { Type = ListBox; Tag = list; Settings : /BoxLook {} Position { X = 0; Y = 150; Width = 200; Height = 200; } LayoutMode = Stretched;
              Children [
                  { Type = ListButton; Settings : /ButtonLook {} Text = red; Size { Width = 100; Height = 30; } },
                  { Type = ListButton; Settings : /ButtonLook {} Text = blue; Size { Width = 100; Height = 30; } },
              ] },
            { Type = ListDropper; Tag = drop; Settings : /DropLook {} Position { X = 400; Y = 0; Width = 150; Height = 30; }
              Target { Type = ListBox; Tag = droplist; Settings : /BoxLook {} LayoutMode = Stretched;
                  Children [
                      { Type = ListButton; Settings : /ButtonLook {} Text = a; Size { Width = 100; Height = 30; } },
                      { Type = ListButton; Settings : /ButtonLook {} Text = b; Size { Width = 100; Height = 30; } },
                  ] } },
        ]
    }
}";

        [Fact]
        public void AutoMenuBuildsControlsFromTreeDataAndTheyWork()
        {
            var file = new TreeFile();
            // The menu text is added as a local child of an in-memory tree file, which is what
            // FindAtPath searches.
            file.LocalChildren.Add(MenuData);
            var ser = new Serializer();
            // The font deserializer turns the Font nodes into renderers, and the gui factory is
            // registered as both serializer and deserializer for gui types.
            ser.RegisterCustomDeserializer(FontRenderer.CreateDeserializer(_dis, true));
            var gf = new GuiFactory(_dis);
            ser.RegisterCustomSerializer((IGenericSerializer)gf);
            ser.RegisterCustomDeserializer((IGenericDeserializer)gf);

            var menu = new AutoMenu(ser, file.FindAtPath("Menu"), _dis);
            // Controls are found by the Tag values in MenuData.
            var buttons = (Box)menu.GetTaggedGui("buttons");
            var ok = (Button)menu.GetTaggedGui("ok");
            var list = (ListBox)menu.GetTaggedGui("list");
            var drop = (ListDropper)menu.GetTaggedGui("drop");
            var dropList = (ListBox)menu.GetTaggedGui("droplist");
            // A box enumerates its children in the order they were declared.
            Assert.Equal(new IGui[] { ok, menu.GetTaggedGui("cancel") }, buttons);
            Assert.Equal(2, list.Count);
            Assert.Same(dropList, drop.Target);
            Assert.Contains(dropList, menu.DropTargets);
            // The dropper's list is recorded in DropTargets and starts out hidden.
            Assert.False(dropList.Visible);
            // GetTaggedNode returns the tree node itself: the list is child 1 of Root's Children.
            Assert.Same(menu.GetTaggedNode("list"), file.FindAtPath("Menu/Root/Children/1"));
            Assert.Throws<KeyNotFoundException>(() => menu.GetTaggedGui("missing"));

            var d = new Driver(_dis, menu);
            int clicks = 0;
            ok.Clicked += (s, e) => clicks++;
            // The stretched button box starts at the inner corner (2, 2): ok is y 2..32.
            d.Click(50, 15);
            Assert.Equal(1, clicks);

            // The list's inner area starts at y 152, so its second item is y 182..212.
            d.Click(50, 195);
            // The list selects the item that was clicked.
            Assert.Equal("blue", list.SelectedChildren[0].Text);

            // The dropper opens its list below itself; choosing an item shows it and closes it.
            d.Click(450, 15);
            Assert.True(dropList.Visible);
            // With the list opened below the dropper, y 75 falls on its second item, b.
            d.Click(450, 75);
            Assert.Equal("b", drop.Text);
            Assert.False(dropList.Visible);

            // Near the bottom it opens above, resized to end at the button's top edge; near the
            // right edge, with side placement, it opens to the left.
            drop.MinTargetSize = new Size(100, 100);
            drop.Position = new IntRect(400, 560, 150, 30);
            // A frame of input is needed before the list's new position can be checked.
            d.Frame(0, 0, false);
            Assert.Equal(drop.AbsolutePosition.Top, dropList.Position.Bottom);
            drop.TargetPositionMode = DropTargetPositionMode.AutoPositionLeftRight;
            // A 100-wide list to the right of x 790 would end past 800, so with left-right
            // placement it opens to the left, ending at 700.
            drop.Position = new IntRect(700, 0, 90, 30);
            d.Frame(0, 0, false);
            Assert.Equal(drop.AbsolutePosition.Left, dropList.Position.Right);

            // One frame is drawn to run the built menu through its draw path.
            _dis.BeginFrame();
            menu.Draw(_dis, d.Clock);
            _dis.EndFrame();
        }

        /// <summary>
        /// Only the sprites passed down are recorded; text, clipping and out-of-view calls are
        /// ignored.
        /// </summary>
        private class RecordingRenderer : IGuiRenderer
        {
            public readonly List<ISprite> Drawn = new List<ISprite>();
            public void DrawSprite(Display dis, ISprite sprite, Vector scale, IntRect pos, IGui gui, int tileID) { Drawn.Add(sprite); }
            public void DrawText(Display dis, TextRenderer tr, GuiTextSettings textAppearance, Vector scale, IntRect pos, IGui gui) { }
            public void Clip(Display dis, Vector scale, IntRect pos, IGui gui) { }
            public void OutOfView(IGui gui) { }
        }

        [Fact]
        public void MouseoverTransitionCrossFadesAChangedSpriteOfAPiece()
        {
            var clock = new StandardClock { Time = new Time(10) };
            var next = new RecordingRenderer();
            var r = new MouseoverTransitionGuiRenderer(_dis, clock, null, new Time(1), Time.Zero, next);
            var gui = new Control();
            var red = new Sprite(null, TextureMode.Point, new IntColor(255, 255, 0, 0), Vector.Zero, Rect.Zero);
            var blue = new Sprite(null, TextureMode.Point, new IntColor(255, 0, 0, 255), Vector.Zero, Rect.Zero);
            var one = new Vector(1, 1);

            // First sight, and an equal sprite rebuilt, pass straight through.
            r.DrawSprite(_dis, red, one, IntRect.Zero, gui, 4);
            r.DrawSprite(_dis, new Sprite(red), one, IntRect.Zero, gui, 4);
            Assert.Equal(new[] { red.Color, red.Color }, next.Drawn.ConvertAll(sp => sp.Color));

            next.Drawn.Clear();
            // Changing to blue at time 10 starts a 1-second fade: red is drawn at full alpha and
            // blue at alpha 0; a quarter second later red is at 255 × 0.75 ≈ 191 and blue at 255 ×
            // 0.25 ≈ 63 (alpha is the first IntColor argument).
            r.DrawSprite(_dis, blue, one, IntRect.Zero, gui, 4);
            clock.Time = new Time(10.25);
            r.DrawSprite(_dis, blue, one, IntRect.Zero, gui, 4);
            // Another piece of the same gui has its own record.
            r.DrawSprite(_dis, blue, one, IntRect.Zero, gui, 0);
            Assert.Equal(new[] { red.Color, new IntColor(0, 0, 0, 255), new IntColor(191, 255, 0, 0), new IntColor(63, 0, 0, 255), blue.Color },
                next.Drawn.ConvertAll(sp => sp.Color));

            next.Drawn.Clear();
            // At time 11.5 the fade has ended, and only the blue sprite instance itself is passed
            // on.
            clock.Time = new Time(11.5);
            r.DrawSprite(_dis, blue, one, IntRect.Zero, gui, 4);
            Assert.Equal(new ISprite[] { blue }, next.Drawn);
        }

        [Fact]
        public void PlainRendererDrawsSpritesClippedToTheirBox()
        {
            var box = new Box(_dis) { Position = new IntRect(0, 0, 60, 60) };
            // The child lies at 30..90 inside a box of 0..60 and is drawn with all state sprites
            // solid red.
            var child = new Control { Position = new IntRect(30, 30, 60, 60), DrawFlags = DrawFlags.None };
            child.SetAllStateSprites(new Sprite(null, TextureMode.Point, new IntColor(255, 255, 0, 0), Vector.Zero, Rect.Zero));
            box.Add(child);
            var master = new GuiMaster(box);
            // A unique temporary file holds the screenshot, and the finally block deletes it even
            // when an assert fails.
            string shot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gui-test-" + Guid.NewGuid() + ".png");
            try
            {
                _dis.BeginFrame();
                master.Draw(_dis, new StandardClock());
                _dis.EndFrame();
                _dis.SaveScreenShot(shot);
                using (var result = new Bitmap(shot))
                {
                    // The child spans 31..91 but the box's client area ends at 59.
                    Assert.Equal(Color.Red.ToArgb(), result.GetPixel(45, 45).ToArgb());
                    // The part clipped off by the box is left as background, which the test
                    // expects to be black.
                    Assert.Equal(Color.Black.ToArgb(), result.GetPixel(75, 75).ToArgb());
                }
            }
            finally
            {
                System.IO.File.Delete(shot);
            }
        }

        [Fact]
        public void ButtonClickRaisesClickedOnReleaseOverIt()
        {
            // The button spans x 10..110 and y 10..40.
            var button = new Button(_dis) { Position = new IntRect(10, 10, 100, 30) };
            var d = new Driver(_dis, button);
            int clicks = 0;
            button.Clicked += (s, e) => clicks++;

            d.Click(50, 20);
            Assert.Equal(1, clicks);

            // Pressed over the button but released elsewhere: no click.
            d.Frame(50, 20, false);
            d.Frame(50, 20, true);
            d.Frame(300, 300, false);
            // A press that starts outside and is dragged in does not press the button.
            d.Frame(300, 300, true);
            d.Frame(50, 20, true);
            d.Frame(50, 20, false);
            // Neither of these sequences added a click.
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void InputButtonEditsItsTextWhenFocusedByAClick()
        {
            var input = new InputButton(_dis) { Position = new IntRect(0, 0, 200, 30), Text = "" };
            var d = new Driver(_dis, input);

            // Characters typed before any click are ignored, and the queue is then cleared so they
            // cannot reach the input once it is focused.
            foreach (char c in "ab") d.Kb.Typed.Enqueue(c);
            d.Frame(300, 300, false);
            Assert.Equal("", input.Text);
            d.Kb.Typed.Clear();

            d.Click(50, 15);
            Assert.True(input.Focused);
            // The '\b' deletes the 'x' before it, so "hix\b!" leaves "hi!".
            foreach (char c in "hix\b!") d.Kb.Typed.Enqueue(c);
            d.Frame(50, 15, false);
            Assert.Equal("hi!", input.Text);

            // A press elsewhere takes the focus away again.
            d.Frame(300, 300, true);
            d.Kb.Typed.Enqueue('z');
            // The 'z' typed after focus was lost leaves the text unchanged.
            d.Frame(300, 300, false);
            Assert.False(input.Focused);
            Assert.Equal("hi!", input.Text);
        }

        [Fact]
        public void ScrollbarValueFollowsButtonsAndPaddleWithinItsRange()
        {
            // 1-pixel borders: the buttons are 24x24 at x 1..25 and 175..199, the track 25..175.
            var bar = new HorizontalScrollbar(_dis) { Position = new IntRect(0, 0, 200, 26) };
            // The value range is 0..10, and each button click moves it by 3.
            bar.MaxValue = 10;
            bar.IncrementCount = 3;
            var d = new Driver(_dis, bar);
            var sources = new List<PropertyChangedSource>();
            bar.ValueChanged += (s, e) => sources.Add(e.Source);

            var seen = new List<int>();
            // The right button at x 187 steps 3, 6, 9 and then clamps at 10; the left button at x
            // 12 steps back 7, 4, 1 and clamps at 0.
            for (int i = 0; i < 4; i++) { d.Click(187, 12); seen.Add(bar.Value); }
            for (int i = 0; i < 4; i++) { d.Click(12, 12); seen.Add(bar.Value); }
            Assert.Equal(new[] { 3, 6, 9, 10, 7, 4, 1, 0 }, seen);
            Assert.All(sources, s => Assert.Equal(PropertyChangedSource.User, s));

            // Grab the square paddle at its centre (x 37) and drag it; past the end it stops at
            // MaxValue, halfway gives half the range.
            d.Frame(37, 12, false);
            d.Frame(37, 12, true);
            // Dragging past the end of the track clamps the value at MaxValue.
            d.Frame(400, 12, true);
            Assert.Equal(10, bar.Value);
            // The 24-wide paddle's centre runs from 37 to 163 across the track, so x 100 is (100 -
            // 37) / 126 = halfway, giving 5; leaving the bar vertically does not end the drag.
            d.Frame(100, 80, true);
            Assert.Equal(5, bar.Value);
            d.Frame(100, 80, false);
            // After release, moving the mouse leaves the value alone.
            d.Frame(160, 12, false);
            Assert.Equal(5, bar.Value);

            // Values outside the range are clamped, and raising MinValue above the value pulls it
            // up to 12, reported as an Auto change.
            bar.Value = 50;
            Assert.Equal(10, bar.Value);
            bar.MinValue = 12;
            Assert.Equal(12, bar.Value);
            Assert.Equal(PropertyChangedSource.Auto, sources[sources.Count - 1]);
        }

        [Fact]
        public void ListBoxKeepsOneSelectionAndReportsIt()
        {
            var list = new ListBox(_dis) { Position = new IntRect(0, 0, 200, 200) };
            var items = new List<ListButton>();
            for (int i = 0; i < 3; i++)
            {
                // The items lie at y 0, 40 and 80, each 30 high.
                var item = new ListButton(_dis, Button.ButtonSettings.Default) { Text = "item" + i, Position = new IntRect(0, i * 40, 150, 30) };
                items.Add(item);
                list.Add(item);
            }
            var d = new Driver(_dis, list);
            int changes = 0;
            list.SelectedChildrenChanged += (s, e) => changes++;

            Assert.Empty(list.SelectedChildren);
            // y 55 falls on the second item.
            d.Click(50, 55);
            Assert.Equal(new SelectableButton[] { items[1] }, list.SelectedChildren);
            Assert.True(items[1].Selected);

            // Clicking the selected item again keeps it selected.
            d.Click(50, 55);
            Assert.Equal(new SelectableButton[] { items[1] }, list.SelectedChildren);

            // Selecting from code replaces the current selection, since the list keeps only one
            // item selected.
            list.SetSelected(items[0], true);
            Assert.Equal(new SelectableButton[] { items[0] }, list.SelectedChildren);
            Assert.False(items[1].Selected);
            // Only the first click and SetSelected raised the event; clicking the item that was
            // already selected raised none.
            Assert.Equal(2, changes);

            // Removing the selected item clears the selection and raises the event, and an item no
            // longer in the list cannot be selected.
            list.Remove(items[0]);
            Assert.Empty(list.SelectedChildren);
            Assert.Equal(3, changes);
            Assert.Throws<InvalidOperationException>(() => list.SetSelected(items[0], true));
        }
    }
}
