/*
 * Reads a folder of tree-format .txt descriptors into ModeDef or ScenarioDef records, then loads
 * the DLLs those records name to build server and client mode objects and to call a mode's static
 * map-check and settings-GUI methods. Each DLL name is resolved against the directory that holds
 * its descriptor, so descriptors and their DLLs sit side by side. The descriptor's TreeFile is
 * passed on as the first argument to each constructor and static method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Halfling;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Serialization;
using Halfling.PortableHashing;
using Halfling.Gui;
using Halfling.Cursors;
using Halfling.Audio;
using Halfling.Timing;
using Halfling.TreeData;

namespace TankyTank.Modes
{
    static class ModeLoader
    {
        /// <summary>
        /// Each *.txt file in the folder that has Available set to true becomes a mode. A missing
        /// folder gives an empty array. Any file that fails to read or lacks a key is skipped
        /// quietly, so a bad file only goes missing from the list. Files are taken in name order,
        /// as settings keep modes by index and the file system's own order varies.
        /// </summary>
        public static ModeDef[] GetModeDefs(Serializer s, AbsolutePath folder)
        {
            List<ModeDef> defs = new List<ModeDef>();

            if (Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder, "*.txt").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        var tf = new TreeFile(file);
                        if (!s.TreeDeserialize<bool>(tf, "Available"))
                            continue;

                        // DLL and class names are stored as plain strings and are not checked
                        // here, so a wrong name only shows up later, when one of the Make or
                        // static-method calls below loads it.
                        var def = new ModeDef(tf, s.TreeDeserialize<string>(tf, "Name"), s.TreeDeserialize<string>(tf, "ShortName"), s.TreeDeserialize<string>(tf, "Description"),
                            s.TreeDeserialize<string>(tf, "ServerDLL"), s.TreeDeserialize<string>(tf, "ServerClass"), s.TreeDeserialize<string>(tf, "ClientDLL"), s.TreeDeserialize<string>(tf, "ClientClass"),
                            s.TreeDeserialize<string>(tf, "StaticMethodsDLL"), s.TreeDeserialize<string>(tf, "StaticMethodsClass"), s.TreeDeserialize<string>(tf, "MapsPath"));

                        defs.Add(def);
                    }
                    catch
                    {
                    }
                }

            return defs.ToArray();
        }

        /// <summary>
        /// Works like GetModeDefs, with the same name-ordered scan, Available gate and silent skip
        /// on any exception. It reads a tutorial flag, one map path, a team count, a music flag and
        /// the raw ModeSettings node in place of a short name, static-method names and a maps
        /// folder.
        /// </summary>
        public static ScenarioDef[] GetScenarioDefs(Serializer s, AbsolutePath folder)
        {
            List<ScenarioDef> defs = new List<ScenarioDef>();

            if (Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder, "*.txt").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        var tf = new TreeFile(file);
                        if (!s.TreeDeserialize<bool>(tf, "Available"))
                            continue;

                        var def = new ScenarioDef(tf, s.TreeDeserialize<bool>(tf, "IsTutorial"), s.TreeDeserialize<string>(tf, "Name"), s.TreeDeserialize<string>(tf, "Description"),
                            s.TreeDeserialize<string>(tf, "ServerDLL"), s.TreeDeserialize<string>(tf, "ServerClass"), s.TreeDeserialize<string>(tf, "ClientDLL"), s.TreeDeserialize<string>(tf, "ClientClass"),
                            s.TreeDeserialize<AbsolutePath>(tf, "MapPath"), s.TreeDeserialize<int>(tf, "Teams"), s.TreeDeserialize<bool>(tf, "PlayMusic"), s.TreeDeserialize<INode>(tf, "ModeSettings"));

                        defs.Add(def);
                    }
                    catch
                    {
                    }
                }

            return defs.ToArray();
        }

        /// <summary>
        /// Loads ServerDLL, finds ServerClass by name and calls its public constructor taking
        /// (TreeFile, Serializer). Nothing is caught, so a missing file, class or constructor, or a
        /// constructor that throws, surfaces as an exception from this call.
        /// </summary>
        public static IServerMode MakeServerMode(ModeDef mode, Serializer ser)
        {
            Assembly asm = Assembly.LoadFile(new AbsolutePath(((Halfling.Path)mode.File.FilePath).Directory, mode.ServerDLL));
            Type type = asm.GetType(mode.ServerClass);
            ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(TreeFile), typeof(Serializer) });
            return (IServerMode)ctor.Invoke(new object[] { mode.File, ser });
        }

        /// <summary>
        /// Same steps as the ModeDef overload, with the DLL, class and tree taken from the
        /// scenario.
        /// </summary>
        public static IServerMode MakeServerMode(ScenarioDef scenario, Serializer ser)
        {
            Assembly asm = Assembly.LoadFile(new AbsolutePath(((Halfling.Path)scenario.File.FilePath).Directory, scenario.ServerDLL));
            Type type = asm.GetType(scenario.ServerClass);
            ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(TreeFile), typeof(Serializer) });
            return (IServerMode)ctor.Invoke(new object[] { scenario.File, ser });
        }

        /// <summary>
        /// Client-side counterpart of MakeServerMode; the built object must be castable to
        /// IClientMode, or the cast throws.
        /// </summary>
        public static IClientMode MakeClientMode(ModeDef mode, Serializer ser)
        {
            Assembly asm = Assembly.LoadFile(new AbsolutePath(((Halfling.Path)mode.File.FilePath).Directory, mode.ClientDLL));
            Type type = asm.GetType(mode.ClientClass);
            ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(TreeFile), typeof(Serializer) });
            return (IClientMode)ctor.Invoke(new object[] { mode.File, ser });
        }

        public static IClientMode MakeClientMode(ScenarioDef scenario, Serializer ser)
        {
            Assembly asm = Assembly.LoadFile(new AbsolutePath(((Halfling.Path)scenario.File.FilePath).Directory, scenario.ClientDLL));
            Type type = asm.GetType(scenario.ClientClass);
            ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(TreeFile), typeof(Serializer) });
            return (IClientMode)ctor.Invoke(new object[] { scenario.File, ser });
        }

        /// <summary>
        /// Calls a public static CheckMap on StaticMethodsClass with the descriptor, serializer,
        /// map and the caller's error list, in that order, and expects a bool back; the list is
        /// passed through, so anything the mode adds reaches the caller.
        /// </summary>
        public static bool CheckMap(ModeDef mode, Game.Maps.IMap map, IList<string> errors, Serializer ser)
        {
            Assembly asm = Assembly.LoadFile(new AbsolutePath(((Halfling.Path)mode.File.FilePath).Directory, mode.StaticMethodsDLL));
            Type type = asm.GetType(mode.StaticMethodsClass);
            // FlattenHierarchy lets a public static method declared on a base class be found;
            // lookup is by name alone, so two public static overloads with this name make
            // GetMethod throw.
            MethodInfo meth = type.GetMethod("CheckMap", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            return (bool)meth.Invoke(null, new object[] { mode.File, ser, map, errors });
        }

        /// <summary>
        /// Resolves CreateSettingsGui the same way as CheckMap; its arguments must match this exact
        /// order, and its result must be an ISettingsGui.
        /// </summary>
        public static ISettingsGui CreateSettingsGui(ModeDef mode, Serializer ser, Display dis, Mouse mouse, Keyboard kb, Clock clock, CursorManager cm, Squawker squawker, IVolumeController volController, IGuiRenderer guiRenderer, bool isMultiplayer)
        {
            Assembly asm = Assembly.LoadFile(new AbsolutePath(((Halfling.Path)mode.File.FilePath).Directory, mode.StaticMethodsDLL));
            Type type = asm.GetType(mode.StaticMethodsClass);
            MethodInfo meth = type.GetMethod("CreateSettingsGui", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            return (ISettingsGui)meth.Invoke(null, new object[] { mode.File, ser, dis, mouse, kb, clock, cm, squawker, volController, guiRenderer, isMultiplayer });
        }
    }
}
