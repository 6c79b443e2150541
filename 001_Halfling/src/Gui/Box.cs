/*
 * Gives the generic box a concrete form whose children are IGui, together with a serializable
 * bundle of settings for the box and its horizontal and vertical scrollbars. The one-argument
 * constructor leaves the settings to the base constructor, while the second hands a BoxSettings
 * object to it.
 */
#region

using Halfling.Graphics;
using Halfling.Serialization;

#endregion

namespace Halfling.Gui {
    public class Box : Box<IGui> {
        [AutoSerializable]
        [DeserializeOnce]
        public class BoxSettings {
            /// <summary>
            /// Backing store for Default, filled on the first read and returned unchanged on every
            /// later read.
            /// </summary>
            private static BoxSettings _default;

            [Serial] public Control.ControlSettings ControlSettings;

            [Serial] public Scrollbar.ScrollbarSettings HorizontalScrollbarSettings;
            [Serial] public int HorizontalScrollbarHeight;
            [Serial] public DrawFlags HorizontalScrollbarDrawFlags;
            [Serial] public bool HorizontalScrollbarHoldable;
            [Serial] public int HorizontalScrollbarIncrementCount;

            [Serial] public Scrollbar.ScrollbarSettings VerticalScrollbarSettings;
            [Serial] public int VerticalScrollbarWidth;
            [Serial] public DrawFlags VerticalScrollbarDrawFlags;
            [Serial] public bool VerticalScrollbarHoldable;
            [Serial] public int VerticalScrollbarIncrementCount;

            /// <summary>
            /// Every caller receives the same instance, so changing a field on it changes the
            /// defaults for all later users. Both scrollbars default to a thickness of 24, an
            /// increment count of 24, centered drawing and holding enabled.
            /// </summary>
            public static BoxSettings Default {
                get {
                    if (_default == null) {
                        _default = new BoxSettings {
                            ControlSettings = Control.ControlSettings.Default,

                            HorizontalScrollbarSettings = Scrollbar.ScrollbarSettings.Default,
                            HorizontalScrollbarHeight = 24,
                            HorizontalScrollbarDrawFlags = DrawFlags.Center,
                            HorizontalScrollbarHoldable = true,
                            HorizontalScrollbarIncrementCount = 24,

                            VerticalScrollbarSettings = Scrollbar.ScrollbarSettings.Default,
                            VerticalScrollbarWidth = 24,
                            VerticalScrollbarDrawFlags = DrawFlags.Center,
                            VerticalScrollbarHoldable = true,
                            VerticalScrollbarIncrementCount = 24
                        };
                    }
                    return _default;
                }
            }
        }

        public Box(Display dis) : base(dis) {}

        public Box(Display dis, BoxSettings settings) : base(dis, settings) {}
    }
}
