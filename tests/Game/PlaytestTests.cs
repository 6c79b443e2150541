using System.IO;
using System.Linq;
using AbsolutePath = Halfling.AbsolutePath;
using Halfling.Serialization;
using TankyTank.Modes;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// Faults found by playing the game.
    /// </summary>
    public class PlaytestTests
    {
        [Fact]
        public void ModesAreListedInFileNameOrder()
        {
            // Settings keep modes by index, so the list must not follow the file system's order
            // (in hashed folders that is not the names' order).
            string dir = Path.Combine(Path.GetTempPath(), "pt-modes-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                foreach (string name in new[] { "Regular", "Zone", "Jug", "Alpha", "CTF", "Melee" })
                    File.WriteAllText(Path.Combine(dir, name + ".txt"),
                        "Available = true; Name = \"" + name + "\"; ShortName = x; Description = x; ServerDLL = x; ServerClass = x;" +
                        " ClientDLL = x; ClientClass = x; StaticMethodsDLL = x; StaticMethodsClass = x; MapsPath = x;");
                var defs = ModeLoader.GetModeDefs(new Serializer(), new AbsolutePath(dir));
                Assert.Equal(new[] { "Alpha", "CTF", "Jug", "Melee", "Regular", "Zone" }, defs.Select(d => d.Name));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
