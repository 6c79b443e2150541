using System;
using System.Collections.Generic;
using Halfling.Geometry.Dim2;

namespace Halfling.Input {
    /// <summary>
    /// An analog 2D input device.
    /// </summary>
    /// <seealso cref="Halfling.Input.IGenericInputDevice"/>
    public class GenericAnalog2D : IGenericInputDevice {
        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the device values.
        /// </summary>
        public Vector Values { get; private set; }

        /// <summary>
        /// Gets the previous device values.
        /// </summary>
        public Vector PrevValues { get; private set; }

        GenericAnalog _xga;
        /// <summary>
        /// Gets this <see cref="GenericAnalog2D"/> as a <see cref="GenericAnalog"/> for the X axis.
        /// Any times hereafter, the state of the <see cref="GenericAnalog"/> changes.
        /// </summary>
        public GenericAnalog XAxis {
            get {
                // The axis is built on first access only; afterwards UpdateState feeds it, so
                // holding the reference keeps it live.
                if (_xga == null) {
                    // With a null Name, the concatenation yields just " X", since string
                    // concatenation treats null as empty.
                    _xga = new GenericAnalog(Name + " X");
                    // Replaying the previous X and then the current X gives the new axis matching
                    // current and previous values from the start.
                    _xga.UpdateState(PrevValues.X);
                    _xga.UpdateState(Values.X);
                }
                return _xga;
            }
        }

        GenericAnalog _yga;
        /// <summary>
        /// Gets this <see cref="GenericAnalog2D"/> as a <see cref="GenericAnalog"/> for the Y axis.
        /// Any times hereafter, the state of the <see cref="GenericAnalog"/> changes.
        /// </summary>
        public GenericAnalog YAxis {
            get {
                if (_yga == null) {
                    _yga = new GenericAnalog(Name + " Y");
                    _yga.UpdateState(PrevValues.Y);
                    _yga.UpdateState(Values.Y);
                }
                return _yga;
            }
        }

        private GenericButton _gb;

        /// <summary>
        /// Invoked when <see cref="GenericAnalog2D"/> values change.
        /// </summary>
        public event EventHandler<EventArgs> ValuesChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericAnalog2D"/> input device.
        /// </summary>
        public GenericAnalog2D() : this(null) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericAnalog2D"/> input device.
        /// </summary>
        /// <param name="name">The <see cref="GenericAnalog2D"/> device name.</param>
        public GenericAnalog2D(string name) {
            this.Name = name;
        }

        public override string ToString() {
            string name = (Name != null) ? (Name) : (base.ToString());
            return "{" + name + ":" + Values + "," + PrevValues + "}";
        }

        /// <summary>
        /// Gets this <see cref="GenericAnalog2D"/> as a <see cref="GenericButton"/>.
        /// Any times hereafter, the state of the <see cref="GenericButton"/> changes.
        /// </summary>
        public GenericButton AsButton() {
            if (_gb == null) {
                _gb = new GenericButton(Name);
                // Same two-step replay as for the axes: the button counts as down whenever either
                // component is nonzero.
                _gb.UpdateState(PrevValues != Vector.Zero);
                _gb.UpdateState(Values != Vector.Zero);
            }
            return _gb;
        }

        /// <summary>
        /// Updates the state of the device.
        /// </summary>
        /// <param name="values">The new device values.</param>
        protected internal void UpdateState(Vector values) {
            // PrevValues must be copied before Values is replaced, so the change test below
            // compares old against new.
            PrevValues = Values;
            Values = values;
            
            // The derived devices are only updated once they exist, so creating them costs nothing
            // until a caller asks for them.
            if (_xga != null) _xga.UpdateState(Values.X);
            if (_yga != null) _yga.UpdateState(Values.Y);
            if (_gb != null) _gb.UpdateState(Values != Vector.Zero);

            // Subscribers hear only about real changes; the derived axes and button have already
            // been updated by then, so handlers see consistent state.
            if (ValuesChanged != null && Values != PrevValues)
                ValuesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Enumerating creates all three derived buttons and the two axes, each of which is then
        /// updated on every later call.
        /// </summary>
        IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() {
            yield return AsButton();
            yield return XAxis.AsButton();
            yield return YAxis.AsButton();
        }

        IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() {
            yield return XAxis;
            yield return YAxis;
        }

        IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() { yield return this; }
    }
}
