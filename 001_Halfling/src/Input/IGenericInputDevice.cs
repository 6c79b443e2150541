using System.Collections.Generic;

namespace Halfling.Input {
    /// <summary>
    /// An input device seen as generic buttons, 1D analogs and 2D analogs.
    /// </summary>
    public interface IGenericInputDevice {
        IEnumerable<GenericButton> GetGenericButtons();
        IEnumerable<GenericAnalog> GetGenericAnalogs();
        IEnumerable<GenericAnalog2D> GetGenericAnalog2Ds();
    }
}
