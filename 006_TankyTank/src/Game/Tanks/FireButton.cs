/*
 * Names the two mouse buttons that can fire: left and right.
 */
namespace TankyTank.Game.Tanks
{
    public enum FireButton
    {
        MouseLeft = 0,
        MouseRight = 1,
    }
}
