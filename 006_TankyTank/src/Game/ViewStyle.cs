/*
 * Lists the view display styles: normal, stretched and letterbox.
 */
namespace TankyTank.Game
{
    internal enum ViewStyle
    {
        Normal = 0,
        Stretched = 1,
        Letterbox = 2,
    }
}
