/*
 * Callback given a game mode number and a list to collect error messages into; it returns a bool.
 */
using System.Collections.Generic;

namespace TankyTank.Gui
{
    internal delegate bool CheckMapCallback(int gameMode, IList<string> errors);
}
