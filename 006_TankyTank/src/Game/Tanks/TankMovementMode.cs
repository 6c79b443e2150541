/*
 * Lists a tank's movement states: none, straight forward or reverse, moving while turning, or
 * turning left or right alone.
 */
namespace TankyTank.Game.Tanks
{
    internal enum TankMovementMode
    {
        None = 0,
        Forward = 1,
        Reverse = 2,
        ForwardLeft = 3,
        ForwardRight = 4,
        ReverseLeft = 5,
        ReverseRight = 6,
        Left = 7,
        Right = 8
    }
}
