using System;
using System.Collections.Generic;
using System.Text;
using Halfling.Geometry.Dim2;
using Halfling.Timing;

namespace Halfling.Input {
    /// <summary>
    /// Emulates a touch surface with a mouse: holding the left button is one touch at the mouse
    /// location. Poll after the mouse, once per frame.
    /// </summary>
    public class TouchSurfaceEmulatorWithMouse : TouchSurface {
        private readonly Mouse _mouse;
        private readonly Clock _clock;
        private Touch _touch;
        private Time _lastTime;

        public override IEnumerable<Touch> Touches {
            get {
                if (_touch != null)
                    yield return _touch;
            }
        }

        public override int TouchCount { get { return _touch != null ? 1 : 0; } }

        public TouchSurfaceEmulatorWithMouse(Mouse mouse, Clock clock) {
            if (mouse == null) throw new ArgumentNullException("mouse");
            if (clock == null) throw new ArgumentNullException("clock");
            _mouse = mouse;
            _clock = clock;
        }

        public override void Poll() {
            Time now = _clock.Time;
            if (_mouse.ButtonIsDown(MouseButton.Left)) {
                if (_touch == null) {
                    _touch = new Touch(_mouse.Location);
                    InvokeTouchStarted(_touch);
                }
                else {
                    // The velocity is the move since the last poll over the clock time between
                    // them; with no time passed it stays as it was.
                    var oldLoc = _touch.Location;
                    var newLoc = _mouse.Location;
                    double seconds = (now - _lastTime).Seconds;
                    Vector velocity = seconds > 0
                        ? new Vector((newLoc.X - oldLoc.X) / seconds, (newLoc.Y - oldLoc.Y) / seconds)
                        : _touch.Velocity;
                    _touch.Update(newLoc, velocity);
                    if (newLoc != oldLoc)
                        InvokeTouchMoved(_touch);
                }
            }
            else if (_touch != null) {
                var ended = _touch;
                _touch = null;
                InvokeTouchEnded(ended);
            }
            _lastTime = now;
        }

        public override string GetDebugText() {
            var sb = new StringBuilder("");
            sb.Append(GetType().Name + "\n");
            sb.Append("  touches: " + TouchCount + "\n");
            if (_touch != null)
                sb.Append("  touch: " + _touch.Location + "\n");
            return sb.ToString();
        }
    }
}
