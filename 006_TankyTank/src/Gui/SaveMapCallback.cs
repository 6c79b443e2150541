/*
 * Callback invoked with the absolute path at which to save a map.
 */
using Halfling;

namespace TankyTank.Gui
{
    internal delegate void SaveMapCallback(AbsolutePath file);
}
