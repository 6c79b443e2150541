/*
 * Holds a serialized message string and an optional audio effect, null when omitted.
 */
using Halfling.Audio;
using Halfling.Serialization;

namespace TankyTank.Scenarios
{
    [AutoSerializable]
    struct KillMessage
    {
        #region Fields

        [Serial] public readonly string Message;
        [Serial, Optional(null)] public readonly IEffect Effect;

        #endregion
    }
}
