using System.Drawing;
using System.Text;
using Halfling.Geometry.Dim2;

namespace Halfling.Input {
    /// <summary>
    /// A mouse for when there is none: no button is ever down and it never moves on its own; the
    /// location only changes when set.
    /// </summary>
    public class DummyMouse : Mouse {
        public override Point Location { get; set; }
        public override Point Velocity { get { return Point.Empty; } }
        public override int WheelVelocity { get { return 0; } }
        /// <summary>
        /// Stored only, since there is no cursor to hide.
        /// </summary>
        public override bool HideCursor { get; set; }

        public override void Poll() {
            UpdateGenericDevices();
        }

        public override bool ButtonIsDown(MouseButton b) { return false; }
        public override bool ButtonWasDown(MouseButton b) { return false; }

        public override void Trap() {
            // Without a pointer there is nothing to confine.
        }

        public override void Trap(IntRect area) {
            // Without a pointer there is nothing to confine.
        }

        public override void Untrap() {
            // Without a pointer there is nothing to release.
        }

        public override string GetDebugText() {
            var sb = new StringBuilder("");
            sb.Append(GetType().Name + "\n");
            sb.Append("  location: " + Location + "\n");
            return sb.ToString();
        }
    }
}
