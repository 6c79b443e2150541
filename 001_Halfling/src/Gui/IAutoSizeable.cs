using System.Drawing;
using Halfling.Geometry.Dim2;

namespace Halfling.Gui
{
    /// <summary>
    /// A gui that can size itself to its content, within limits a layout may set.
    /// </summary>
    public interface IAutoSizeable
    {
        bool AutoSize { get; }

        Size MinSize { get; set; }

        Size MaxSize { get; set; }

        /// <summary>
        /// The rectangle the right and bottom edges are kept within; IntRect.Zero for none.
        /// </summary>
        IntRect Bounds { get; set; }

        void DoAutoSize();
    }
}
