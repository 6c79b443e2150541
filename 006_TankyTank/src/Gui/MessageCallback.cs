/*
 * Callback signature with no parameters and no return value, used for message notifications.
 */
namespace TankyTank.Gui
{
    internal delegate void MessageCallback();
}
