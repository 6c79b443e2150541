using TankyTank.Gui;
using Xunit;

namespace Tests.Game
{
    /// <summary>
    /// The rules the tank popup applies before it sends a team change or asks for a tank.
    /// </summary>
    public class OverlayTests
    {
        [Fact]
        public void TankPopupFollowsTheModesTeamFlags()
        {
            // Without teams (none, or only team 0) there is nothing to pick and a tank can be
            // asked for at once.
            Assert.False(SelectTankPopup.CanChangeTeam(0, 0, false, false));
            Assert.False(SelectTankPopup.CanChangeTeam(1, 0, false, false));
            Assert.True(SelectTankPopup.CanSpawn(0, 0, false));

            // The first pick: allowed unless the mode assigns the first team, and a tank waits
            // for it.
            Assert.True(SelectTankPopup.CanChangeTeam(3, 0, true, false));
            Assert.False(SelectTankPopup.CanSpawn(3, 0, true));
            Assert.True(SelectTankPopup.CanSpawn(3, 2, true));
            Assert.False(SelectTankPopup.CanChangeTeam(3, 0, false, true));
            Assert.True(SelectTankPopup.CanSpawn(3, 0, false));

            // Later changes: refused while teams are locked, which still lets the player spawn on
            // the team it has.
            Assert.False(SelectTankPopup.CanChangeTeam(3, 1, true, false));
            Assert.True(SelectTankPopup.CanChangeTeam(3, 1, false, true));
            Assert.True(SelectTankPopup.CanSpawn(3, 1, false));
        }
    }
}
