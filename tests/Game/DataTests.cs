/*
 * Loads the shipped strings, rules, modes, scenarios, bot definitions and AI names through one
 * Serializer. Its custom deserializers for fonts, textures and sounds need a real window, display
 * and sound device, so these are created first. The display and device are disposed by their using
 * blocks before the window is closed in finally.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Halfling;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Factories;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Serialization;
using Halfling.TreeData;
using Halfling.Windows;
using TankyTank;
using TankyTank.AI;
using TankyTank.Game;
using TankyTank.Game.Maps;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Loads the shipped data files (copied beside the tests from 006_TankyTank/Data) through the
    /// game's own loaders, with the device plug-ins registered the way the application does.
    /// </summary>
    [Collection("SDL window")]
    public class DataTests
    {
        [Fact]
        public void ShippedDataLoadsThroughTheGameLoaders()
        {
            // Fails with a clear message when the data files are not found relative to the working
            // directory.
            Assert.True(File.Exists(Constants.RulesFile), "the Data folder must sit in the working directory");
            DeviceFactory factory = DeviceFactory.CurrentPlatform;
            Window window = factory.CreateWindow("Data test", new Point(0, 0), new Size(64, 64), false, false, null);
            try
            {
                // A 64x64 display is enough, because the data only has to load, not render.
                using (Display dis = factory.CreateDisplay(window, true, new DisplayMode(64, 64, 32), false, AntialiasMode.None, 0))
                using (Squawker squawker = factory.CreateSquawker(window))
                {
                    var s = new Serializer();
                    s.RegisterCustomDeserializer(FontRenderer.CreateDeserializer(dis, true));
                    var textures = new TextureFactory(dis);
                    // The casts choose the interface under which each factory is registered.
                    s.RegisterCustomDeserializer((ITreeDeserializer)textures);
                    s.RegisterCustomDeserializer((IGenericDeserializer)new SoundFactory(squawker));

                    Assert.Equal("{0} joined the game.", s.TreeDeserialize<StringTable>(new TreeFile(Constants.StringsFile)).Game.PlayerJoin);

                    // The shadow texture is set up before the rules are deserialized; the first
                    // terrain layer's ShadowTiles is checked afterwards.
                    UnambiguousShadowType.CreateShadowTexture(dis);
                    var rules = s.TreeDeserialize<RulesContents>(new TreeFile(Constants.RulesFile));
                    Assert.True(rules.Tanks.Length >= 5);
                    Assert.NotNull(rules.Terrain.Layers[0].ShadowTiles);
                    foreach (string name in new[] { "CTFFlag1", "CTFFlag2", "CTFReturn1", "CTFReturn2", "Ammo", "Health", "Firepower" })
                        Assert.Equal(name, rules.Doodads[name].Name);
                    // Spawn points must cover exactly teams 0 to 8, nine distinct values.
                    Assert.Equal(Enumerable.Range(0, 9), rules.Doodads.Where(d => d.SpawnPoint).Select(d => d.SpawnTeam).Distinct().OrderBy(t => t));
                    Assert.Contains(rules.Doodads, d => d.Droppable);

                    // The loaders skip a file that fails, so the counts catch a broken file.
                    Assert.Equal(3, ModeLoader.GetModeDefs(s, new AbsolutePath(Constants.ModesFolder)).Length);
                    // Each expected count also means that no file in the folder failed to load.
                    var scenarios = ModeLoader.GetScenarioDefs(s, new AbsolutePath(Constants.ScenariosFolder));
                    Assert.Equal(2, scenarios.Length);
                    Assert.Single(scenarios, d => d.IsTutorial);
                    Assert.Single(BotLoader.GetBotDefs(s, new AbsolutePath(Constants.BotFileFolder)));
                    // Bots draw their names without replacement: enough for a full 32-player game.
                    Assert.True(s.TreeDeserialize<string[]>(new TreeFile(Constants.AINamesFile), "LastNames").Length >= 31);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the window is always closed.
                window.Close();
            }
        }
    }
}
