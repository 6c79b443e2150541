using System.Collections.Generic;
using System.Drawing;
using Halfling.Geometry.Dim2;

namespace Halfling.Input {
    /// <summary>
    /// One active touch on a touch surface: its location and its velocity in pixels per second.
    /// </summary>
    public class Touch : IGenericInputDevice {
        private readonly GenericAnalog2D _genericLocation = new GenericAnalog2D("Touch Location");
        private readonly GenericAnalog2D _genericVelocity = new GenericAnalog2D("Touch Velocity");

        /// <summary>
        /// Gets the touch location.
        /// </summary>
        public Point Location { get; private set; }

        /// <summary>
        /// Gets the touch velocity in pixels per second.
        /// </summary>
        public Vector Velocity { get; private set; }

        public GenericAnalog2D GenericLocation { get { return _genericLocation; } }
        public GenericAnalog2D GenericVelocity { get { return _genericVelocity; } }

        public Touch(Point location) {
            Update(location, Vector.Zero);
        }

        /// <summary>
        /// Moves the touch; the generic analogs follow.
        /// </summary>
        protected internal void Update(Point location, Vector velocity) {
            Location = location;
            Velocity = velocity;
            _genericLocation.UpdateState((Vector)location);
            _genericVelocity.UpdateState(velocity);
        }

        IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() {
            foreach (var button in ((IGenericInputDevice)_genericLocation).GetGenericButtons()) yield return button;
            foreach (var button in ((IGenericInputDevice)_genericVelocity).GetGenericButtons()) yield return button;
        }

        IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() {
            foreach (var analog in ((IGenericInputDevice)_genericLocation).GetGenericAnalogs()) yield return analog;
            foreach (var analog in ((IGenericInputDevice)_genericVelocity).GetGenericAnalogs()) yield return analog;
        }

        IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() {
            yield return _genericLocation;
            yield return _genericVelocity;
        }
    }
}
