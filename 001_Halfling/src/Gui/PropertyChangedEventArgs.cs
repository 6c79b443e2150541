using System;

namespace Halfling.Gui
{
    /// <summary>
    /// Provides information about a change that has occurred to a property of a
    /// gui element.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the source of the property change request. If it is from the
        /// API, it will be PropertyChangedSource.API.
        /// </summary>
        public PropertyChangedSource Source { get; private set; }
        /// <summary>
        /// Instantiates a new Halfling.Gui.PropertyChangedEventArgs object.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        public PropertyChangedEventArgs(PropertyChangedSource source) { Source = source; }
    }
    /// <summary>
    /// Provides information about a change that has occurred to a state
    /// sprite property of a gui element.
    /// </summary>
    public class StateSpriteChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Gets the input state that has changed.
        /// </summary>
        public InputState InputState { get; private set; }
        /// <summary>
        /// Instantiates a new Gui.StateSpriteChangedEventArgs object.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="inputState">The input state that has changed.</param>
        public StateSpriteChangedEventArgs(PropertyChangedSource source,
            InputState inputState)
            : base(source)
        {
            // This carries which state's sprite changed, in addition to the source of the change.
            this.InputState = inputState;
        }
    }
}
