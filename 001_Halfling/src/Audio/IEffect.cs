using Halfling.Serialization;

namespace Halfling.Audio
{
    /// <summary>
    /// A sound with the volume and speed to play it at. Data files load it as an Effect.
    /// </summary>
    [DeserializeAs(typeof(Effect))]
    public interface IEffect
    {
        Sound Sound { get; }
        double Volume { get; }
        double Speed { get; }
    }
}
