/*
 * Checks the text parsing behind the lobby list and the lobby address box, without opening a
 * window.
 */
using System;
using System.IO;
using System.Net;
using TankyTank.Gui;
using Xunit;

namespace Tests.Game
{
    public class NetScreensTests
    {
        [Fact]
        public void LobbyListingKeepsOnlyAddressPortLines()
        {
            // Only two of these lines are kept. The blank line, the plain text, port 70000 (beyond
            // the 16-bit range) and the host name are dropped, and the spaces around the last
            // address are ignored.
            var text = "127.0.0.1:9999\n\nnot a lobby\n10.0.0.2:70000\nexample.org:9999\n 192.168.1.5:10001 \n";
            var servers = SelectLobbyDialog.ParseListing(new StringReader(text));

            Assert.Equal(2, servers.Count);
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 9999), servers[0].Target);
            Assert.Equal("127.0.0.1:9999", servers[0].Name);
            Assert.Equal(new IPEndPoint(IPAddress.Parse("192.168.1.5"), 10001), servers[1].Target);
        }

        [Fact]
        public void LobbyAddressDefaultsToTheLobbyServerPort()
        {
            // A missing port falls back to 9999, localhost resolves to loopback, and a non-numeric
            // port throws FormatException.
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 9999), LobbyConnector.ParseAddress("127.0.0.1"));
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 10500), LobbyConnector.ParseAddress(" 127.0.0.1:10500 "));
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 9999), LobbyConnector.ParseAddress("localhost"));
            Assert.Throws<FormatException>(() => LobbyConnector.ParseAddress("127.0.0.1:port"));
        }
    }
}
