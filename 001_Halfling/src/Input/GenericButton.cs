using System;
using System.Collections.Generic;

namespace Halfling.Input {
    /// <summary>
    /// A digital 0D input device.
    /// </summary>
    /// <seealso cref="Halfling.Input.IGenericInputDevice"/>
    public class GenericButton : IGenericInputDevice {
        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is currently down.
        /// </summary>
        public bool IsDown { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device was down in the previous update.
        /// </summary>
        public bool WasDown { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the device has been pressed in the current update.
        /// </summary>
        public bool WasPressed { get { return (IsDown == true && WasDown == false); } }

        /// <summary>
        /// Gets a value indicating whether the device has been released in the current update.
        /// </summary>
        public bool WasReleased { get { return (IsDown == false && WasDown == true); } }

        /// <summary>
        /// Invoked when the device is pressed.
        /// </summary>
        public event EventHandler<EventArgs> Pressed;

        /// <summary>
        /// Invoked when the device is released.
        /// </summary>
        public event EventHandler<EventArgs> Released;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericButton"/> input device.
        /// </summary>
        public GenericButton() : this(null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericButton"/> input device.
        /// </summary>
        /// <param name="name">The <see cref="GenericButton"/> device name.</param>
        public GenericButton(string name) {
            this.Name = name;
        }

        public override string ToString() {
            string name = (Name != null) ? (Name) : (base.ToString());
            return "{" + name + ":" + IsDown + "," + WasDown + "}";
        }

        /// <summary>
        /// Updates the state of the device.
        /// </summary>
        /// <param name="isDown">A value indicating whether the device is currently down.</param>
        protected internal void UpdateState(bool isDown) {
            // WasDown must take the old IsDown before the new state is written; WasPressed and
            // WasReleased both depend on this order.
            WasDown = IsDown;
            IsDown = isDown;

            // At most one of the two events fires per update, because pressed and released cannot
            // both hold. A repeated state fires neither.
            if (WasPressed) {
                InvokePressed();
            }
            // A release is raised only after a down-to-up step. A button created already up never
            // raises it on its first update.
            if (WasReleased) {
                InvokeReleased();
            }
        }

        /// <summary>
        /// A button yields only itself, and no analog devices, since a boolean state has no axis to
        /// expose.
        /// </summary>
        IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() { yield return this; }

        IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() { yield break; }

        IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() { yield break; }

        private void InvokePressed() {
            // The null check avoids invoking an event that has no subscribers.
            if (Pressed != null) Pressed(this, EventArgs.Empty);
        }

        private void InvokeReleased() {
            // Same guard as for Pressed.
            if (Released != null) Released(this, EventArgs.Empty);
        }
    }
}
