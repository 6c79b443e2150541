/*
 * Opens internal types to the Tests assembly and declares StringTable, the serializer-filled table
 * of display text, split into window, game and miscellaneous sections.
 */
using Halfling;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.TreeData;

// The game tests reach the game's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace TankyTank
{
    /// <summary>
    /// Each [Serial] field here is read-only and has no Optional default, unlike the fields of
    /// Settings; each nested section class follows the same pattern.
    /// </summary>
    [AutoSerializable, DeserializeOnce]
    internal class StringTable
    {
        [Serial]
        public readonly WindowStrings Window;
        [Serial]
        public readonly GameStrings Game;
        [Serial]
        public readonly MiscStrings Misc;

        [AutoSerializable]
        public class WindowStrings
        {
            [Serial]
            public readonly string Caption;
        }

        [AutoSerializable]
        public class GameStrings
        {
            [Serial]
            public readonly string TeamInfoBlurb;
            [Serial]
            public readonly string PlayerJoin;
            [Serial]
            public readonly string PlayerLeave;
            [Serial]
            public readonly string PlayerTeamChanged;
            [Serial]
            public readonly string EnemyKill;
            [Serial]
            public readonly string PlayerSuicide;
            [Serial]
            public readonly string TeammateKill;
        }

        [AutoSerializable]
        public class MiscStrings
        {
            [Serial]
            public readonly string LanLobbyName;
        }
    }
}
