/*
 * Defines the doodad record layouts of two older map formats, read through automatic
 * serialization. The later layout keeps the same location and key fields and adds animation index,
 * scale and orientation.
 */
using Halfling.Serialization;

namespace TankyTank.Game.Maps
{
    [AutoSerializable]
    public struct OldMapDoodad_v0_6_0
    {
        [Serial]
        public readonly float LocationX;

        [Serial]
        public readonly float LocationY;

        [Serial]
        public readonly int Key;
    }

    [AutoSerializable]
    public struct OldMapDoodad_v0_8_2
    {
        [Serial]
        public readonly float LocationX;

        [Serial]
        public readonly float LocationY;

        [Serial]
        public readonly int Key;

        [Serial]
        public readonly int AnimationIndex;

        [Serial]
        public readonly float Scale;

        [Serial]
        public readonly float Orientation;
    }
}
