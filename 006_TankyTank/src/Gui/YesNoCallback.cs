/*
 * Callback told whether the yes button, rather than no, was clicked.
 */
namespace TankyTank.Gui
{
    internal delegate void YesNoCallback(bool yesClicked);
}
