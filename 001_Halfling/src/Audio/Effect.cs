using Halfling.Serialization;

namespace Halfling.Audio
{
    /// <summary>
    /// A sound with the volume and speed to play it at; Volume and Speed default to 1.
    /// </summary>
    [AutoSerializable]
    public class Effect : IEffect
    {
        [Serial] public readonly Sound Sound;
        [Serial, Optional(1.0)] public readonly double Volume = 1.0;
        [Serial, Optional(1.0)] public readonly double Speed = 1.0;

        Sound IEffect.Sound { get { return Sound; } }
        double IEffect.Volume { get { return Volume; } }
        double IEffect.Speed { get { return Speed; } }
    }
}
