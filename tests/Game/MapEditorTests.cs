using TankyTank.Gui;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The size rule of the new map dialog.
    /// </summary>
    public class MapEditorTests
    {
        [Fact]
        public void NewMapSideMustBeAWholeNumberInRange()
        {
            int side;
            Assert.True(NewMapDialog.TryParseSide("32", 8, 256, out side));
            Assert.Equal(32, side);
            Assert.True(NewMapDialog.TryParseSide("8", 8, 256, out side));
            Assert.True(NewMapDialog.TryParseSide("256", 8, 256, out side));

            // Out of range, empty, signed, spaced or not a number: Create stays disabled.
            Assert.False(NewMapDialog.TryParseSide("7", 8, 256, out side));
            Assert.False(NewMapDialog.TryParseSide("257", 8, 256, out side));
            Assert.False(NewMapDialog.TryParseSide("", 8, 256, out side));
            Assert.False(NewMapDialog.TryParseSide("-16", 8, 256, out side));
            Assert.False(NewMapDialog.TryParseSide(" 16", 8, 256, out side));
            Assert.False(NewMapDialog.TryParseSide("1x6", 8, 256, out side));
        }
    }
}
