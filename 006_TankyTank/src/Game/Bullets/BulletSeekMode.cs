/*
 * Lists the ways a bullet can steer: none, guided, or heat seeking.
 */
namespace TankyTank.Game.Bullets
{
    public enum BulletSeekMode
    {
        None = 0,
        Guided = 1,
        HeatSeeking = 2,
    }
}
