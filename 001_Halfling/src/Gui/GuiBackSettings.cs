/*
 * Holds the serializable settings a GUI element is built from: integer sizes for its four edges,
 * nine sprites that frame an area (four corners, four edges and a center), and the font, colors,
 * scaling, alignment and style flags for text. GuiTextSettings also provides four shared presets,
 * each created on its first read from FontRenderer.Default. The presets differ only in text color
 * and horizontal alignment. Each preset returns the same instance on every read after the first,
 * so a field changed on a preset is seen by every later reader of it.
 */
using System.Drawing;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Serialization;

namespace Halfling.Gui
{
    /// <summary>
    /// Each edge has its own size, so a frame can be thicker on one side than on the others.
    /// </summary>
    [AutoSerializable, DeserializeOnce]
    public class GuiBorderSettings
    {
        [Serial]
        public int SizeLeft;

        [Serial]
        public int SizeRight;

        [Serial]
        public int SizeTop;

        [Serial]
        public int SizeBottom;
    }

    /// <summary>
    /// The nine sprites are named by position: TL, TR, BL and BR are the corners, BorderTop,
    /// BorderBottom, BorderLeft and BorderRight the edges between them, and Center the middle.
    /// </summary>
    [AutoSerializable, DeserializeOnce]
    public class GuiAppearanceSettings
    {
        //Borders
        [Serial]
        public ISprite BorderTL;

        [Serial]
        public ISprite BorderTop;

        [Serial]
        public ISprite BorderTR;

        [Serial]
        public ISprite BorderLeft;

        //Center
        [Serial]
        public ISprite Center;

        [Serial]
        public ISprite BorderRight;

        [Serial]
        public ISprite BorderBL;

        [Serial]
        public ISprite BorderBottom;

        [Serial]
        public ISprite BorderBR;
    }


    [AutoSerializable, DeserializeOnce]
    public class GuiTextSettings
    {
        /// <summary>
        /// Each backing field stays null until its property is first read, and it is never reset
        /// afterwards.
        /// </summary>
        private static GuiTextSettings _default;
        private static GuiTextSettings _defaultListed;
        private static GuiTextSettings _defaultDisabled;
        private static GuiTextSettings _defaultInput;

        /// <summary>
        /// The default text settings.
        /// </summary>
        public static GuiTextSettings Default
        {
            get
            {
                // A fully filled instance is built on the first read; later reads skip this block
                // and return the cached object.
                if (_default == null)
                {
                    _default = new GuiTextSettings();
                    _default.Font = FontRenderer.Default;
                    _default.Color = Color.White;
                    _default.BackColor = Color.Transparent;
                    _default.XScale = 1;
                    _default.YScale = 1;
                    _default.HAlignment = HAlignment.Center;
                    _default.VAlignment = VAlignment.Center;
                    _default.Wrap = true;
                    _default.Italics = false;
                    _default.Underlined = false;
                    _default.AutoScale = false;
                    _default.XYRatio = 1;
                }

                return _default;
            }
        }

        /// <summary>
        /// A default setting for text in list boxes and combo boxes
        /// </summary>
        public static GuiTextSettings DefaultListed
        {
            get
            {
                if (_defaultListed == null)
                {
                    _defaultListed = new GuiTextSettings();
                    _defaultListed.Font = FontRenderer.Default;
                    _defaultListed.Color = Color.White;
                    _defaultListed.BackColor = Color.Transparent;
                    _defaultListed.XScale = 1;
                    _defaultListed.YScale = 1;
                    // DefaultListed is identical to Default except for left horizontal alignment.
                    _defaultListed.HAlignment = HAlignment.Left;
                    _defaultListed.VAlignment = VAlignment.Center;
                    _defaultListed.Wrap = true;
                    _defaultListed.Italics = false;
                    _defaultListed.Underlined = false;
                    _defaultListed.AutoScale = false;
                    _defaultListed.XYRatio = 1;
                }

                return _defaultListed;
            }
        }

        public static GuiTextSettings DefaultDisabled
        {
            get
            {
                if (_defaultDisabled == null)
                {
                    _defaultDisabled = new GuiTextSettings();
                    _defaultDisabled.Font = FontRenderer.Default;
                    // DefaultDisabled is identical to Default except for gray text.
                    _defaultDisabled.Color = Color.Gray;
                    _defaultDisabled.BackColor = Color.Transparent;
                    _defaultDisabled.XScale = 1;
                    _defaultDisabled.YScale = 1;
                    _defaultDisabled.HAlignment = HAlignment.Center;
                    _defaultDisabled.VAlignment = VAlignment.Center;
                    _defaultDisabled.Wrap = true;
                    _defaultDisabled.Italics = false;
                    _defaultDisabled.Underlined = false;
                    _defaultDisabled.AutoScale = false;
                    _defaultDisabled.XYRatio = 1;
                }

                return _defaultDisabled;
            }
        }

        /// <summary>
        /// A default setting for text in input
        /// </summary>
        public static GuiTextSettings DefaultInput
        {
            get
            {
                if (_defaultInput == null)
                {
                    _defaultInput = new GuiTextSettings();
                    _defaultInput.Font = FontRenderer.Default;
                    // DefaultInput uses black text and left alignment; its other fields match
                    // Default.
                    _defaultInput.Color = Color.Black;
                    _defaultInput.BackColor = Color.Transparent;
                    _defaultInput.XScale = 1;
                    _defaultInput.YScale = 1;
                    _defaultInput.HAlignment = HAlignment.Left;
                    _defaultInput.VAlignment = VAlignment.Center;
                    _defaultInput.Wrap = true;
                    _defaultInput.Italics = false;
                    _defaultInput.Underlined = false;
                    _defaultInput.AutoScale = false;
                    _defaultInput.XYRatio = 1;
                }

                return _defaultInput;
            }
        }

        [Serial]
        public FontRenderer Font;

        [Serial]
        public Color Color;

        [Serial]
        public Color BackColor;

        //Scaling of the text. 1.0,1.0 is actual size
        [Serial]
        public double XScale;
        
        /// <summary>
        /// All four presets set XScale and YScale to 1, which draws the text at its actual size.
        /// </summary>
        [Serial]
        public double YScale;


        [Serial]
        public HAlignment HAlignment;

        [Serial]
        public VAlignment VAlignment;

        [Serial]
        public bool Wrap;

        [Serial]
        public bool Italics;

        [Serial]
        public bool Underlined;

        /// <summary>
        /// AutoScale is false and XYRatio is 1 in every preset.
        /// </summary>
        [Serial]
        public bool AutoScale;

        [Serial]
        public double XYRatio;
    }
}
