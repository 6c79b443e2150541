using System.Drawing;
using Halfling;
using Halfling.Audio;
using Halfling.Cursors;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// A base Halfling.Gui.IArrangeableGui object; Grid pts child arrangeable gui
    /// objects in a MxN grid form, where M is the number of columns and N is
    /// the number of rows. Allows any child element to be used.
    /// </summary>
    public class Grid : Grid<Control>
    {
        #region Constructors
        /// <summary>
        /// Instantiates a new Halfling.Gui.Grid object to the specified
        /// Halfling.Graphics.Display, using default values for the rest of the
        /// parameters.
        /// </summary>
        /// <param name="dis">The Halfling.Graphics.Display to display the grid on.</param>
        public Grid(Display dis) : base(dis) { }
        /// <summary>
        /// Instantiates a new Halfling.Gui.Grid object to the specified
        /// Halfling.Graphics.Display, using default values from the specified
        /// settings for the rest of the parameters.
        /// </summary>
        /// <param name="dis">The Halfling.Graphics.Display to display the grid on.</param>
        /// <param name="settings">The settings to use to define the behavior
        /// of the Halfling.Gui.Grid.</param>
        public Grid(Display dis, GridSettings settings)
            : base(dis, settings)
        { }

        /// <summary>
        /// Defines the settings used to configure a grid.
        /// </summary>
        [AutoSerializable, DeserializeOnce]
        public class GridSettings
        {
            /// <summary>
            /// The settings to use to define the control.
            /// </summary>
            [Serial]
            public Control.ControlSettings ControlSettings;
            /// <summary>
            /// The settings to use to configure the horizontal scroll bar.
            /// </summary>
            [Serial]
            public Scrollbar.ScrollbarSettings HorizontalScrollbarSettings;
            /// <summary>
            /// The height of the horizontal scroll bar.
            /// </summary>
            [Serial]
            public int HorizontalScrollbarHeight;
            /// <summary>
            /// The drawing mode of the horizontal scroll bar.
            /// </summary>
            [Serial]
            public DrawFlags HorizontalScrollbarDrawFlags;
            /// <summary>
            /// Whether the horizontal scroll bar should call events repeatedly if
            /// it is held down continuously.
            /// </summary>
            [Serial]
            public bool HorizontalScrollbarHoldable;
            /// <summary>
            /// Determines how many times the small increment should be drawn to
            /// move the entire slider icon.
            /// </summary>
            [Serial]
            public int HorizontalScrollbarIncrementCount;

            /// <summary>
            /// The settings to use to configure the vertical scroll bar.
            /// </summary>
            [Serial]
            public Scrollbar.ScrollbarSettings VerticalScrollbarSettings;
            /// <summary>
            /// The width of the vertical scroll bar.
            /// </summary>
            [Serial]
            public int VerticalScrollbarWidth;
            /// <summary>
            /// The drawing mode of the vertical scroll bar.
            /// </summary>
            [Serial]
            public DrawFlags VerticalScrollbarDrawFlags;
            /// <summary>
            /// Whether the vertical scroll bar should call events repeatedly if
            /// it is held down continuously.
            /// </summary>
            [Serial]
            public bool VerticalScrollbarHoldable;
            /// <summary>
            /// Determines how many times the small increment should be drawn to
            /// move the entire slider icon.
            /// </summary>
            [Serial]
            public int VerticalScrollbarIncrementCount;

            /// <summary>
            /// The default instance is created on first access and then shared. Every caller gets
            /// the same object, so changing one of its fields changes the defaults for all later
            /// grids.
            /// </summary>
            private static GridSettings _default;
            /// <summary>
            /// Gets the default Halfling.Gui.Grid.GridSettings object.
            /// </summary>
            public static GridSettings Default
            {
                get
                {
                    // The null check is not locked, so concurrent first accesses may each build an
                    // instance.
                    if (_default == null)
                        _default = new GridSettings()
                        {
                            ControlSettings = Control.ControlSettings.Default,
                            HorizontalScrollbarSettings =
                                Scrollbar.ScrollbarSettings.Default,
                            HorizontalScrollbarHeight = 24,
                            HorizontalScrollbarDrawFlags = DrawFlags.Center,
                            HorizontalScrollbarHoldable = true,
                            HorizontalScrollbarIncrementCount = 24,
                            VerticalScrollbarSettings =
                                Scrollbar.ScrollbarSettings.Default,
                            VerticalScrollbarWidth = 24,
                            VerticalScrollbarDrawFlags = DrawFlags.Center,
                            VerticalScrollbarHoldable = true,
                            VerticalScrollbarIncrementCount = 24
                        };
                    return _default;
                }
            }
        }
        #endregion
    }
}
