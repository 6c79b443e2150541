using System.Collections.Generic;

namespace Halfling.Input {
    /// <summary>
    /// A touch surface for when there is none: it never has a touch.
    /// </summary>
    public class DummyTouchSurface : TouchSurface {
        public override IEnumerable<Touch> Touches { get { yield break; } }
        public override int TouchCount { get { return 0; } }

        public override void Poll() {
            // No touch can start, so there is no state to advance.
        }

        public override string GetDebugText() {
            return GetType().Name + "\n";
        }
    }
}
