using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Halfling.Geometry.Dim2;
using Matrix = Halfling.Geometry.Dim3.Matrix;
using Halfling.PortableHashing;


namespace Halfling.Graphics.Text
{
    [Halfling.PortableHashing.AutoPortableHashable]
    public class TextRenderer : IBoundedRenderable, IDisposable
    {
        //
        // Fields:
        //
        #region fields

        bool _needCalc = true;

        private IntRect _boundingRect;

        private IntRect[] _charPos;

        private QuadArray _qbBack;
        private QuadArray _qbFore;
        private QuadArray _qbUnder;

        private bool _disposed;

        #endregion


        //
        // Properties:
        //
        #region properties

        private Display p_dis;
        /// <summary>
        /// The Display to draw to
        /// </summary>
        public Display Display
        {
            get
            {
                return p_dis;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (value != p_dis)
                {
                    p_dis = value;
                    _needCalc = true;
                }
            }
        }

        private FontRenderer p_font;
        /// <summary>
        /// The Font to use
        /// </summary>
        public FontRenderer Font
        {
            get
            {
                return p_font;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (value != p_font)
                {
                    p_font = value;
                    _needCalc = true;
                }
            }
        }

        private string p_text = "";
        /// <summary>
        /// The text to draw
        /// </summary>
        [PortableHash]
        public string Text
        {
            get
            {
                return p_text;
            }
            set
            {
                // The comparison runs before the null coercion, so assigning null to an empty text
                // still stores "". Text is never null, which CreateTriangles relies on for
                // Text.Length.
                if (value != p_text)
                {
                    if (value == null)
                    {
                        value = "";
                    }
                    p_text = value;
                    _needCalc = true;
                }
            }
        }

        private IntRect p_position = new IntRect(0, 0, 0, 0);
        /// <summary>
        /// The position to draw to
        /// </summary>
        [PortableHash]
        public IntRect Position
        {
            get
            {
                return p_position;
            }
            set
            {
                if (value != p_position)
                {
                    p_position = value;
                    _needCalc = true;
                }
            }
        }

        private float p_depth;
        /// <summary>
        /// The depth to draw at
        /// </summary>
        [PortableHash]
        public float Depth
        {
            get
            {
                return p_depth;
            }
            set
            {
                if (value != p_depth)
                {
                    p_depth = value;
                    _needCalc = true;
                }
            }
        }
        
        private IntColor p_color = new IntColor(255, 255, 255);
        /// <summary>
        /// The color to draw the text with
        /// </summary>
        [PortableHash]
        public IntColor Color
        {
            get
            {
                return p_color;
            }
            set
            {
                if (value != p_color)
                {
                    p_color = value;
                    _needCalc = true;
                }
            }
        }

        private IntColor p_backgroundColor;
        /// <summary>
        /// The color to draw the background with (alpha 0 = no background)
        /// </summary>
        [PortableHash]
        public IntColor BackgroundColor
        {
            get
            {
                return p_backgroundColor;
            }
            set
            {
                if (value != p_backgroundColor)
                {
                    p_backgroundColor = value;
                    _needCalc = true;
                }
            }
        }

        private double p_xScale = 1.0;
        /// <summary>
        /// Horizontal character scale
        /// </summary>
        [PortableHash]
        public double XScale
        {
            get
            {
                return p_xScale;
            }
            set
            {
                if (value != p_xScale)
                {
                    p_xScale = value;
                    _needCalc = true;
                }
            }
        }

        private double p_yScale = 1.0;
        /// <summary>
        /// Vertical character scale
        /// </summary>
        [PortableHash]
        public double YScale
        {
            get
            {
                return p_yScale;
            }
            set
            {
                if (value != p_yScale)
                {
                    p_yScale = value;
                    _needCalc = true;
                }
            }
        }

        private HAlignment p_hAlignment;
        /// <summary>
        /// Horizontal alignment of text
        /// </summary>
        [PortableHash]
        public HAlignment HAlignment
        {
            get
            {
                return p_hAlignment;
            }
            set
            {
                if (value != p_hAlignment)
                {
                    p_hAlignment = value;
                    _needCalc = true;
                }
            }
        }

        private VAlignment p_vAlignment;
        /// <summary>
        /// Vertical alignment of text
        /// </summary>
        [PortableHash]
        public VAlignment VAlignment
        {
            get
            {
                return p_vAlignment;
            }
            set
            {
                if (value != p_vAlignment)
                {
                    p_vAlignment = value;
                    _needCalc = true;
                }
            }
        }

        private bool p_clip;
        /// <summary>
        /// Should I clip the text (stay inside position)?
        /// </summary>
        [PortableHash]
        public bool Clip
        {
            get
            {
                return p_clip;
            }
            set
            {
                if (value != p_clip)
                {
                    p_clip = value;
                    _needCalc = true;
                }
            }
        }

        private bool p_wrap;
        /// <summary>
        /// Should I wrap text (only if clip is true)
        /// </summary>
        [PortableHash]
        public bool Wrap
        {
            get
            {
                return p_wrap;
            }
            set
            {
                if (value != p_wrap)
                {
                    p_wrap = value;
                    _needCalc = true;
                }
            }
        }

        private bool p_italics;
        /// <summary>
        /// Should the text be italicized?
        /// </summary>
        [PortableHash]
        public bool Italics
        {
            get
            {
                return p_italics;
            }
            set
            {
                if (value != p_italics)
                {
                    p_italics = value;
                    _needCalc = true;
                }
            }
        }

        private bool p_underlined;
        /// <summary>
        /// Should the text be underlined?
        /// </summary>
        [PortableHash]
        public bool Underlined
        {
            get
            {
                return p_underlined;
            }
            set
            {
                if (value != p_underlined)
                {
                    p_underlined = value;
                    _needCalc = true;
                }
            }
        }


        private bool p_autoScale;
        /// <summary>
        /// If set to true the characters will be resized to fit inside position. Use
        /// XYRatio to modify the character height/width ratio
        /// </summary>
        [PortableHash]
        public bool AutoScale
        {
            get
            {
                return p_autoScale;
            }
            set
            {
                if (value != p_autoScale)
                {
                    p_autoScale = value;
                    _needCalc = true;
                }
            }
        }

        private double p_xYRatio = 1;
        /// <summary>
        /// When AutoScaling what is the horizontal to vertical ratio of the
        /// characters?
        /// </summary>
        [PortableHash]
        public double XYRatio
        {
            get
            {
                return p_xYRatio;
            }
            set
            {
                if (value != p_xYRatio)
                {
                    p_xYRatio = value;
                    _needCalc = true;
                }
            }
        }

        private bool p_useOrthogonalTransforms;
        /// <summary>
        /// If true then Draw will temporarily change transforms to ensure
        /// a orthogonally projected rendering at the correct window
        /// pixel locations (ensuring no errors).
        /// The transforms are set to: World=Identity, View=Identity,
        /// Projection=Display.DefaultOrthogonalProjection.
        /// A orthogonal projection makes objects the same size no matter
        /// how far away they are (e.g. distant objects are not 'shrunk').
        /// Note:
        /// Using orthogonal projection makes distant text less readable, but
        /// guarantees no distortion
        /// </summary>
        [PortableHash]
        public bool UseOrthogonalTransforms
        {
            get
            {
                return p_useOrthogonalTransforms;
            }
            set
            {
                // This only affects Draw and not the layout, so changing it does not force a
                // recalculation.
                p_useOrthogonalTransforms = value;
            }
        }

        #endregion

        //
        // IBoundedRenderable:
        //
        #region IBoundedRenderable Members

        /// <summary>
        /// Get the bounding rect (including background box) of the text.
        /// Note:
        /// This rect is not the same as the position input rect. It can be used
        /// to align two boxes of text, etc.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                // Reading the bounding rect may rebuild all quad buffers.
                if (_needCalc)
                {
                    CreateTriangles();
                }
                return _boundingRect;
            }
        }

        #endregion

        //
        // Construct/Destruct:
        //
        #region construct/destruct

        public TextRenderer(Display dis, FontRenderer font)
        {
            // Display and Font are set first because their setters reject null, and layout needs
            // both.
            Display = dis;
            Font = font;
        }

        public TextRenderer(Display dis, FontRenderer font, string text, IntRect pos)
            : this(dis, font)
        {
            Text = text;
            Position = pos;
        }

        #endregion

        //
        // IDisposable
        //
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The quad buffers are released only when disposing is true. The flag makes repeated calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (_qbBack != null)
                        _qbBack.Dispose();
                    if (_qbFore != null)
                        _qbFore.Dispose();
                    if (_qbUnder != null)
                        _qbUnder.Dispose();
                }

                // Note disposing has been done.
                _disposed = true;
            }
        }

        #endregion

        //
        // Methods:
        //
        #region methods

        /// <summary>
        /// Renders the text.
        /// Note:
        /// For camera 3D only (not orthogonal).
        /// </summary>
        public void Draw(Display dis)
        {
            if (dis == null)
            {
                throw new ArgumentNullException("dis");
            }
            // Layout is recalculated lazily, only when a property that affects it has changed
            // since the last build.
            if (_needCalc)
            {
                CreateTriangles();
            }

            // This style of text rendering requires orthogonal projection -
            // temporarily change transforms to ensure correct rendering:
            Matrix worldStore=null, viewStore=null, projStore=null;
            if (UseOrthogonalTransforms)
            {
                // The caller's transforms are saved here and put back after drawing, so the
                // display state is unchanged once Draw returns.
                worldStore = dis.State.WorldTransform;
                viewStore = dis.State.ViewTransform;
                projStore = dis.State.ProjectionTransform;

                dis.State.WorldTransform = Matrix.Identity;
                dis.State.ViewTransform = Matrix.Identity;
                dis.State.ProjectionTransform = dis.DefaultOrthogonalProjection;
            }

            IntRect? clipStore = null;
            if (Clip)
            {
                // The previous clipper is kept and intersected with Position rather than replaced,
                // so any outer clipping still applies. It is restored after drawing.
                clipStore = dis.State.Clipper;
                dis.State.IntersectClippers(Position);
            }

            // Make sure we render on a blank texture...
            if (_qbBack != null)
            {
                // The background quads are drawn with no texture, so they fill with the solid
                // background colour. The font texture must be bound afterwards for the glyphs and
                // the underline.
                dis.State.SetTo(null);
                dis.Draw(_qbBack);
            }
            // The underline uses a glyph from the font texture, so it has to be drawn while this
            // texture is still bound.
            dis.State.SetTo(Font.Texture);
            dis.Draw(_qbFore);
            if (_qbUnder != null)
            {
                dis.Draw(_qbUnder);
            }

            // Restore transforms if needed:
            if (UseOrthogonalTransforms)
            {
                dis.State.WorldTransform = worldStore;
                dis.State.ViewTransform = viewStore;
                dis.State.ProjectionTransform = projStore;
            }

            if (Clip)
            {
                dis.State.Clipper = clipStore;
            }
        }

        /// <summary>
        /// Gets the position the given character will appear on a perfectly flat
        /// surface. If index is -1 then the zero-width start position of the
        /// first line will be returned.
        /// Note:
        /// Will calculate positions (may be expensive to call because of it).
        /// </summary>
        public Rect GetCharPosition(int index)
        {
            if (_needCalc)
            {
                CreateTriangles();
            }
            // The index is shifted by one, so -1 maps to the start anchor in slot 0.
            return _charPos[index + 1];
        }

        #endregion

        //
        // Helpers:
        //
        #region helpers

        private void CreateTriangles()
        {
            // Store positions of chars (for quick transform of text later):
            _charPos = new IntRect[Text.Length + 1];

            // AutoScale starts from a unit height and an XYRatio width. Layout is then measured at
            // that size and rescaled below, so any XScale or YScale set earlier is overwritten.
            if (AutoScale)
            {
                XScale = XYRatio;
                YScale = 1;
            }

            // Split the text into lines:
            List<Line> lines = CalculateLines();

            // Now, handle autoscale:
            if (AutoScale)
            {
                double widest = GetMaxWidth(lines);
                // Both scales shrink or grow by the smaller of the width ratio and the height
                // ratio, so the text fits the box both ways. For example, a 200x100 box with a
                // widest line of 400 and 2 lines of FontHeight 20 gives 200/400 = 0.5 against
                // 100/40 = 2.5, so both scales are multiplied by 0.5.
                if ((double)Position.Width / widest < (double)Position.Height / ((double)lines.Count * Font.FontHeight))
                {
                    XScale *= Position.Width / widest;
                    YScale *= Position.Width / widest;
                }
                else
                {
                    YScale *= ((double)Position.Height / ((double)lines.Count * Font.FontHeight));
                    // YScale was 1 before this branch, so this multiplies XScale by the same
                    // height ratio and keeps the XYRatio proportion.
                    XScale *= YScale;
                }
                // Line widths and wrap points depend on XScale, so the lines must be rebuilt with
                // the new scales before any quads are laid out.
                lines = CalculateLines();
            }
            // Newlines are never stored in words, so this counts only characters that get a quad.
            // All three buffers are sized to it.
            int Verticies = CountCharacters(lines);

            // Create the triangle sets
            if (BackgroundColor.A > 0)
            {
                // A buffer is reused when the character count is unchanged, and replaced only when
                // the count differs. The background buffer exists only while BackgroundColor has a
                // non-zero alpha.
                if (_qbBack == null || _qbBack.Size != Verticies)
                {
                    if (_qbBack != null)
                    {
                        _qbBack.Dispose();
                    }
                    _qbBack = Display.CreateQuadBuffer(Verticies);
                }
            }
            else
            {
                if (_qbBack!=null)
                {
                    _qbBack.Dispose();
                    _qbBack=null;
                }
            }

            if (_qbFore == null || _qbFore.Size != Verticies)
            {
                if (_qbFore != null)
                {
                    _qbFore.Dispose();
                }
                _qbFore = Display.CreateQuadBuffer(Verticies);
            }

            // The underline buffer is kept only while Underlined is set. Draw relies on a null
            // buffer meaning nothing should be drawn.
            if (Underlined)
            {
                if (_qbUnder == null || _qbUnder.Size != Verticies)
                {
                    if (_qbUnder != null)
                    {
                        _qbUnder.Dispose();
                    }
                    _qbUnder = Display.CreateQuadBuffer(Verticies);
                }
            }
            else
            {
                if (_qbUnder != null)
                {
                    _qbUnder.Dispose();
                    _qbUnder = null;
                }
            }

            // triangle variables
            IntRect charPos = new IntRect();

            // Calculate top of first line
            switch (VAlignment)
            {
                case VAlignment.Top:
                    {
                        charPos.Y = Position.Y;
                        break;
                    }
                case VAlignment.Center:
                    {
                        // Position.Height / 2 is integer division. For example, Y=100, Height=50,
                        // FontHeight 10, 3 lines and YScale 1 give 100 + 25 - 15 = 110.
                        charPos.Y = (int)(Position.Y + Position.Height / 2 - Font.FontHeight * lines.Count * YScale / 2.0);
                        break;
                    }
                case VAlignment.Bottom:
                    {
                        charPos.Y = (int)(Position.Bottom - ((float)Font.FontHeight * (float)lines.Count * YScale));
                        break;
                    }
            }
            charPos.Height = (int)(Font.FontHeight * YScale);

            // Slot 0 holds a zero-width rect at the alignment anchor of the first line. It is what
            // GetCharPosition(-1) returns.
            _charPos[0] = charPos;
            switch (HAlignment)
            {
                case HAlignment.Left:
                    {
                        _charPos[0].X = Position.X;
                        break;
                    }
                case HAlignment.Center:
                    {
                        _charPos[0].X = Position.X + Position.Width / 2;
                        break;
                    }
                case HAlignment.Right:
                    {
                        _charPos[0].X = Position.Right;
                        break;
                    }
            }
            _charPos[0].Width = 0;
            // The bounding rect starts from that anchor, so it always contains it, even for empty
            // text.
            _boundingRect = (IntRect)_charPos[0];

            // How far into the verticies array are we? (not really needed...)
            int vi = 0;
            // Index into Text of the character being placed; newlines have no quad but keep a slot.
            int ti = 0;

            // Draw each line seperately:
            foreach (Line l in lines)
            {
                switch (HAlignment)
                {
                    case HAlignment.Left:
                        {
                            charPos.X = Position.X;
                            break;
                        }
                    case HAlignment.Center:
                        {
                            // Centering uses the line width, which includes the italic slant
                            // allowance added in CalculateLines.
                            charPos.X = Position.X + Position.Width / 2 - l.Width / 2;
                            break;
                        }
                    case HAlignment.Right:
                        {
                            charPos.X = Position.Right - l.Width;
                            break;
                        }
                }
                // A zero width here makes the first character start exactly at the line's X,
                // because each character begins at the previous Right.
                charPos.Width = 0;

                foreach (Word w in l.Words)
                {
                    string text = w.Text;

                    // Draw this word:
                    for (int i = 0; i < text.Length; i++)
                    {
                        char c = text[i];
                        charPos.X = charPos.Right;
                        charPos.Width = (int)(Font.GetCharWidth(c) * XScale);

                        // draw background
                        if (_qbBack != null)
                        {
                            Quad qBack = new Quad(charPos, Depth, (Italics ? Font.ItalicsXBend * XScale : 0), 0, 0, new Vector(0.5, 0.5),
                                BackgroundColor, Font.GetSourceRect(c));
                            _qbBack[vi] = qBack;
                        }

                        Quad qFore = new Quad(charPos, Depth, (Italics ? Font.ItalicsXBend * XScale : 0), 0, 0, new Vector(0.5, 0.5),
                            Color, Font.GetSourceRect(c));
                        _qbFore[vi] = qFore;

                        if (_qbUnder != null)
                        {
                            // The underline is the font's '_' glyph stretched over each
                            // character's rect, so it has the text colour and the same italic
                            // bend.
                            Quad qUnder = new Quad(charPos, Depth, (Italics ? Font.ItalicsXBend * XScale : 0), 0, 0, new Vector(0.5, 0.5),
                                Color, Font.GetSourceRect('_'));
                            _qbUnder[vi] = qUnder;
                        }

                        // Character slots are offset by one because slot 0 is the start anchor.
                        while (Text[ti] == '\n')
                        {
                            ti++;
                        }
                        _charPos[ti + 1] = charPos;
                        ti++;
                        vi++;

                        // Calculate the bounding rect:
                        if (charPos.Left < _boundingRect.Left)
                        {
                            _boundingRect.Left = charPos.Left;
                        }
                        if (charPos.Right > _boundingRect.Right)
                        {
                            _boundingRect.Right = charPos.Right;
                        }
                        if (charPos.Top < _boundingRect.Top)
                        {
                            _boundingRect.Top = charPos.Top;
                        }
                        if (charPos.Bottom > _boundingRect.Bottom)
                        {
                            _boundingRect.Bottom = charPos.Bottom;
                        }
                    }
                }
                // Every line advances by the scaled font height, including empty lines produced by
                // consecutive newlines.
                charPos.Y += (int)(Font.FontHeight * YScale);
            }
            _needCalc = false;
        }

        private List<Line> CalculateLines()
        {
            List<Line> lines = new List<Line>();
            // A word collects its characters up to and including the whitespace that ends it.
            Word curWord = new Word { Text = "", Width = 0 };

            // Each line's width starts with the scaled italic bend, so slanted text is measured
            // with its extra overhang.
            Line curLine = new Line { Words = new List<Word>(), Width = (Italics ? (int)(Font.ItalicsXBend * XScale) : 0) };

            // Now add "words and lines":
            foreach (char c in Text)
            {
                if (c == '\n')
                {
                    // A newline closes the current word and line even when the word is empty, so
                    // blank lines still count toward the line total.
                    curLine.Words.Add(curWord);
                    curLine.Width += curWord.Width;
                    lines.Add(curLine);
                    curLine = new Line { Words = new List<Word>(), Width = (Italics ? (int)(Font.ItalicsXBend * XScale) : 0) };
                    curWord.Text = "";
                    curWord.Width = 0;
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (c != '\n')
                    {
                        curWord.Text += c.ToString();
                        curWord.Width += (int)(Font.GetCharWidth(c) * XScale);
                    }
                    curLine.Words.Add(curWord);
                    curLine.Width += curWord.Width;
                    curWord.Text = "";
                    curWord.Width = 0;
                }
                else
                {
                    // On a line that has no finished words yet, a single word that would grow past
                    // Position.Width is broken between characters. The part built so far becomes a
                    // line of its own, so an overlong word spans several lines instead of
                    // overflowing one.
                    if (curLine.Words.Count == 0 && curWord.Text.Length > 0 && Wrap)
                    {
                        if (curLine.Width + curWord.Width + Font.GetCharWidth(c) * XScale > Position.Width)
                        {
                            curLine.Words.Add(curWord);
                            curLine.Width += curWord.Width;
                            lines.Add(curLine);
                            curLine = new Line { Words = new List<Word>(), Width = (Italics ? (int)(Font.ItalicsXBend * XScale) : 0) };
                            curWord.Text = "";
                            curWord.Width = 0;
                        }
                    }
                    curWord.Text += c.ToString();
                    curWord.Width += (int)(Font.GetCharWidth(c) * XScale);
                    if (Wrap && curLine.Words.Count > 0)
                    {
                        // This only runs once the line holds at least one word. A word that
                        // overflows an empty line is handled by the character-level break above
                        // instead.
                        if (curLine.Width + curWord.Width > Position.Width)
                        {
                            // Remove the space at the end of the line:
                            curLine.Width -= (int)(Font.GetCharWidth(curLine.Words[curLine.Words.Count - 1].Text[curLine.Words[curLine.Words.Count - 1].Text.Length - 1]) * XScale);

                            lines.Add(curLine);
                            curLine = new Line { Words = new List<Word>(), Width = (Italics ? (int)(Font.ItalicsXBend * XScale) : 0) };
                        }
                    }
                }
            }
            curLine.Words.Add(curWord);
            curLine.Width += curWord.Width;
            lines.Add(curLine);
            return lines;
        }

        /// <summary>
        /// Gets number of characters in the given lines
        /// </summary>
        private static int CountCharacters(IEnumerable<Line> lines)
        {
            // Whitespace counts here because it is kept inside words. Newline characters never
            // reach a word.
            int Verticies = 0;
            foreach (Line l in lines)
            {
                foreach (Word w in l.Words)
                {
                    Verticies += w.Text.Length;
                }
            }
            return Verticies;
        }

        /// <summary>
        /// Gets the maximum width from the lines
        /// </summary>
        private static double GetMaxWidth(IEnumerable<Line> lines)
        {
            // Every line width already includes the italic allowance, so the widest line reflects
            // the slanted extent.
            double widest = 0;
            foreach (Line l in lines)
            {
                if (l.Width > widest)
                {
                    widest = l.Width;
                }
            }
            return widest;
        }

        /// <summary>
        /// A laid-out line: its words and its width in pixels.
        /// </summary>
        private class Line
        {
            public List<Word> Words;
            public int Width;
        }

        /// <summary>
        /// A word with the whitespace that ends it, and its width in pixels. A struct, so adding
        /// it to a line stores a copy and the word being built can then be reset.
        /// </summary>
        private struct Word
        {
            public string Text;
            public int Width;
        }

        #endregion
    }
}
