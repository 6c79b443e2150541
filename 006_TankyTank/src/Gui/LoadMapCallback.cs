/*
 * Callback invoked with the absolute path of a map file to load.
 */
using Halfling;

namespace TankyTank.Gui
{
    internal delegate void LoadMapCallback(AbsolutePath file);
}
