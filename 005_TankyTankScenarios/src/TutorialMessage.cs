/*
 * Serialized message text with an optional audio effect that defaults to null, a required ShowNext
 * flag, and an optional Special string that defaults to empty.
 */
using Halfling.Audio;
using Halfling.Serialization;

namespace TankyTank.Scenarios
{
    [AutoSerializable]
    struct TutorialMessage
    {
        #region Fields

        [Serial] public readonly string Message;
        [Serial, Optional(null)] public readonly IEffect Effect;
        [Serial] public readonly bool ShowNext;
        [Serial, Optional("")] public readonly string Special;

        #endregion
    }
}
