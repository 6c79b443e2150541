using System;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Halfling.Input
{
    /// <summary>
    /// Emulates a mouse from a TouchSurface; call Poll once per frame to advance state.
    /// </summary>
    public class MouseEmulatorWithTouchSurface : Mouse
    {
        private readonly TouchSurface _ts;
        private Point _vel;

        private bool _leftIsDown, _rightIsDown, _middleIsDown;
        private bool _leftWasDown, _rightWasDown, _middleWasDown;

        public override Point Location { get; set; }
        public override Point Velocity { get { return _vel; } }
        /// <summary>
        /// Touch has no wheel, so this is always 0.
        /// </summary>
        public override int WheelVelocity { get { return 0; } }
        public override bool HideCursor { get { return false; } set { /* ignored: no cursor in apps exported as games */ } }

        public MouseEmulatorWithTouchSurface(TouchSurface touchSurface)
        {
            if (touchSurface == null) { throw new ArgumentNullException("touchSurface"); }
            _ts = touchSurface;
        }

        public override void Poll()
        {
            // Copy the current states before reading new ones, so ButtonWasDown reports the
            // previous Poll; moving these below the reads would make "was" always equal "is".
            _leftWasDown = _leftIsDown;
            _rightWasDown = _rightIsDown;
            _middleWasDown = _middleIsDown;

            // With no touch, Location keeps its last value and velocity is zero, so a lifted
            // finger leaves the pointer where it was without further motion.
            if (_ts.TouchCount > 0)
            {
                var oldLoc = Location;
                Location = _ts.Touches.First().Location;
                // Velocity is the change since the last touched Poll, e.g. (10,20) to (13,18)
                // gives (3,-2). The first touch measures from the previous Location, which may
                // jump.
                _vel = new Point(Location.X - oldLoc.X, Location.Y - oldLoc.Y);
            }
            else
            {
                _vel = Point.Empty;
            }

            // Buttons nest by finger count: two fingers hold left and right, three hold all three.
            _leftIsDown = (_ts.TouchCount >= 1);
            _rightIsDown = (_ts.TouchCount >= 2);
            _middleIsDown = (_ts.TouchCount >= 3);
        }

        public override bool ButtonIsDown(MouseButton b)
        {
            switch (b)
            {
                case MouseButton.Left: return _leftIsDown;
                case MouseButton.Right: return _rightIsDown;
                case MouseButton.Middle: return _middleIsDown;
            }
            throw new NotSupportedException("Unknown mouse button '" + b + "'.");
        }

        public override bool ButtonWasDown(MouseButton b)
        {
            switch (b)
            {
                case MouseButton.Left: return _leftWasDown;
                case MouseButton.Right: return _rightWasDown;
                case MouseButton.Middle: return _middleWasDown;
            }
            throw new NotSupportedException("Unknown mouse button '" + b + "'.");
        }

        public override void Trap()
        {
            // Since the apps we export have no cursor, there's no reason to trap it.
            // So we do nothing if we're asked to.
        }

        public override void Trap(Halfling.Geometry.Dim2.IntRect area)
        {
            // Since the apps we export have no cursor, there's no reason to trap it.
            // So we do nothing if we're asked to.
        }

        public override void Untrap()
        {
            // Since the apps we export have no cursor, there's no reason to trap it.
            // So we do nothing if we're asked to.
        }

        public override string GetDebugText()
        {
            var sb = new StringBuilder("");
            sb.Append(GetType().Name + "\n");
            sb.Append("  location: " + Location + "\n");
            sb.Append("  state: " + ButtonIsDown(MouseButton.Left).ToString() + " " + ButtonIsDown(MouseButton.Right).ToString() + " " + ButtonIsDown(MouseButton.Middle).ToString() + "\n");
            return sb.ToString();
        }
    }
}
