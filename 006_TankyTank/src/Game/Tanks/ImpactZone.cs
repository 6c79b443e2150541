/*
 * Names the part of a tank that a hit lands on: front, side or rear.
 */
namespace TankyTank.Game.Tanks
{
    public enum ImpactZone
    {
        Front,
        Side,
        Rear,
    }
}
