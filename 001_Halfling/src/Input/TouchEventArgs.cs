using System;
using System.Xml.Serialization;

namespace Halfling.Input {
    /// <summary>
    /// Event arguments for passing <see cref="Halfling.Input.Touch"/>s.
    /// </summary>
    public class TouchEventArgs : EventArgs {
        /// <summary>
        /// Gets the <see cref="Halfling.Input.Touch"/> for which an event occured.
        /// </summary>
        public Touch Touch { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Halfling.Input.TouchEventArgs"/> class.
        /// </summary>
        /// <param name="touch">The <see cref="Halfling.Input.Touch"/> for which an event occured.</param>
        public TouchEventArgs(Touch touch) {
            // The payload is stored as given, so a null touch is kept as null and handlers should
            // check it before use.
            this.Touch = touch;
        }
    }
}
