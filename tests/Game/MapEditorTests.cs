using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using TankyTank;
using TankyTank.Game.Maps;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The map editor's saving and loading (Map.Save, Map.Load) and its save dialog's check that
    /// the map suits the chosen mode, on the shipped maps.
    /// </summary>
    [Collection("SDL window")]
    public class MapEditorTests
    {
        [Fact]
        public void MapSavedAndLoadedBackIsTheSameAndOneLackingWhatItsModeNeedsIsRefused()
        {
            GameRun.Play(app =>
            {
                var flags = new AbsolutePath(Constants.MapFileFolder, "CTF", "Flags.map");
                var arena = new AbsolutePath(Constants.MapFileFolder, "Regular", "Arena.map");
                var saved = new AbsolutePath(System.IO.Path.GetTempFileName());
                try
                {
                    // Tiles, doodads and roofs come back as they were.
                    foreach (AbsolutePath map in new[] { flags, arena })
                    {
                        Map.Load(app, map).Save(saved);
                        Assert.Equal(File.ReadAllBytes(map), File.ReadAllBytes(saved));
                    }
                }
                finally
                {
                    File.Delete(saved);
                }

                // A CTF map needs both flags and both return points; each one missing is named.
                ModeDef ctf = app.Assets.Modes.Single(m => m.ShortName == "CTF");
                var errors = new List<string>();
                Assert.True(ModeLoader.CheckMap(ctf, Map.Load(app, flags), errors, app.Serializer));
                Assert.False(ModeLoader.CheckMap(ctf, Map.Load(app, arena), errors, app.Serializer));
                Assert.Equal(4, errors.Distinct().Count());
                return true;
            });
        }
    }
}
