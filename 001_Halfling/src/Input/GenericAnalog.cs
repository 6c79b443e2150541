using System;
using System.Collections.Generic;

namespace Halfling.Input {
    /// <summary>
    /// An analog 1D input device.
    /// </summary>
    /// <seealso cref="Halfling.Input.IGenericInputDevice"/>
    public class GenericAnalog : IGenericInputDevice {
        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the device value.
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// Gets the previous device value.
        /// </summary>
        public double PrevValue { get; private set; }

        private GenericButton _gb;

        /// <summary>
        /// Invoked when <see cref="GenericAnalog"/> values change.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericAnalog"/> input device.
        /// </summary>
        public GenericAnalog() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericAnalog"/> input device.
        /// </summary>
        /// <param name="name">The <see cref="GenericAnalog"/> device name.</param>
        public GenericAnalog(string name) {
            this.Name = name;
        }

        public override string ToString() {
            string name = (Name != null) ? (Name) : (base.ToString());
            return "{" + name + ":" + Value + "," + PrevValue + "}";
        }

        /// <summary>
        /// Gets this <see cref="GenericAnalog"/> as a <see cref="GenericButton"/>.
        /// Any times hereafter, the state of the <see cref="GenericButton"/> changes.
        /// </summary>
        public GenericButton AsButton() {
            // The button is created once and then cached; every later call returns the same
            // instance, which UpdateState keeps current.
            if (_gb == null) {
                _gb = new GenericButton(Name);
                // Feeding the previous value first and the current one second rebuilds both
                // states, so WasPressed and WasReleased on the new button match this device at
                // once.
                _gb.UpdateState(PrevValue != 0);
                _gb.UpdateState(Value != 0);
            }
            return _gb;
        }

        /// <summary>
        /// Updates the state of the device.
        /// </summary>
        /// <param name="value">The new device value.</param>
        protected internal void UpdateState(double value) {
            // PrevValue must be taken before Value is overwritten, or both would hold the new
            // value.
            PrevValue = Value;
            Value = value;

            // The cached button follows the value on every update, so any nonzero value, negative
            // included, counts as down.
            if (_gb != null) _gb.UpdateState(Value != 0);

            // The event fires only on a real change; an update that repeats the same value leaves
            // it silent, though PrevValue still moves.
            if (ValueChanged != null && Value != PrevValue)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Enumerating here creates and caches the button, so from then on every update also
        /// updates it.
        /// </summary>
        IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() { yield return AsButton(); }

        IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() { yield return this; }

        IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() { yield break; }
    }
}
