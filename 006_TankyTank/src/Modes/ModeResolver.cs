/*
 * Declares the two immutable descriptor records that ModeLoader fills from descriptor files:
 * ModeDef for a selectable mode and ScenarioDef for a fixed scenario. Each keeps the parsed
 * TreeFile alongside the values read from it.
 */
using Halfling;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.TreeData;

namespace TankyTank.Modes
{
    /// <summary>
    /// Every field is readonly and set once by the constructor in parameter order; nothing is
    /// validated, so empty or null strings pass through unchanged.
    /// </summary>
    class ScenarioDef
    {
        /// <summary>
        /// Its file's directory is where the DLLs are looked up, and the tree itself is handed to
        /// the mode's constructor.
        /// </summary>
        public readonly TreeFile File;
        public readonly bool IsTutorial;
        public readonly string Name;
        public readonly string Description;
        public readonly string ServerDLL;
        public readonly string ServerClass;
        public readonly string ClientDLL;
        public readonly string ClientClass;
        public readonly AbsolutePath MapPath;
        public readonly int Teams;
        public readonly bool PlayMusic;
        public readonly INode ModeSettings;

        public ScenarioDef(TreeFile file, bool isTutorial, string name, string description, string serverDLL, string serverClass, string clientDLL, string clientClass, AbsolutePath mapPath, int teams, bool playMusic, INode modeSettings)
        {
            this.File = file;
            this.IsTutorial = isTutorial;
            this.Name = name;
            this.Description = description;
            this.ServerDLL = serverDLL;
            this.ServerClass = serverClass;
            this.ClientDLL = clientDLL;
            this.ClientClass = clientClass;
            this.MapPath = mapPath;
            this.Teams = teams;
            this.PlayMusic = playMusic;
            this.ModeSettings = modeSettings;
        }
    }

    /// <summary>
    /// Unlike ScenarioDef, it carries a static-methods DLL and class, used by CheckMap and
    /// CreateSettingsGui, and keeps MapsPath as a plain string rather than an AbsolutePath.
    /// </summary>
    class ModeDef
    {
        public readonly TreeFile File;
        public readonly string Name;
        public readonly string ShortName;
        public readonly string Description;
        public readonly string ServerDLL;
        public readonly string ServerClass;
        public readonly string ClientDLL;
        public readonly string ClientClass;
        public readonly string StaticMethodsDLL;
        public readonly string StaticMethodsClass;
        public readonly string MapsPath;

        public ModeDef(TreeFile file, string name, string shortName, string description, string serverDLL, string serverClass, string clientDLL, string clientClass, string staticMethodsDLL, string staticMethodsClass, string mapsPath)
        {
            this.File = file;
            this.Name = name;
            this.ShortName = shortName;
            this.Description = description;
            this.ServerDLL = serverDLL;
            this.ServerClass = serverClass;
            this.ClientDLL = clientDLL;
            this.ClientClass = clientClass;
            this.StaticMethodsDLL = staticMethodsDLL;
            this.StaticMethodsClass = staticMethodsClass;
            this.MapsPath = mapsPath;
        }
    }
}
