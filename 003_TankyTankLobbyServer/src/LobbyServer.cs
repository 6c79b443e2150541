/*
 * Runs a console lobby server that accepts UDP clients presenting the matching gameplay version
 * hash and exchanges lobby messages with them over nine multicast channels. Main parses the port
 * and naming arguments, may register the lobby with a web list, opens the messenger and channels,
 * then loops forever polling the network and periodically re-registering. Most handlers only log;
 * the game start, game end and open-port handlers build and send replacement messages carrying the
 * sender's endpoint. State lives in static fields shared by Main and the handlers, and each
 * handler catches its own exceptions and logs them.
 */
using System;
using System.Linq;

using Halfling.Network;
using Halfling.Network.Udp;
using Halfling.Timing;
using Halfling.Parsing;
using Halfling.Serialization;

using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace TankyTank.LobbyServer {
    /// <summary>
    /// Never instantiated, so the handlers reach the serializer and channels only through the
    /// static fields below.
    /// </summary>
    static class LobbyServer {
        
        /// <summary>
        /// One serializer is shared by the connection handshake and every handler that builds an
        /// outgoing message.
        /// </summary>
        private static Serializer ser;

        /// <summary>
        /// Stays "Unnamed" when neither /public nor /name is given, and that value is still what
        /// onConnectionRequested returns to accepted clients even though the console reports the
        /// lobby as unnamed.
        /// </summary>
        private static String lobbyName = "Unnamed";
        private static int port;

        /// <summary>
        /// Kept as fields so a handler can send on channels other than the one that raised it, as
        /// onClientDisconnected does with playerLeave and gameEnd.
        /// </summary>
        private static MulticastChannel chat, playerJoin, playerLeave, playerRename, refresh, gameStart, gameEnd, openPort, hostingStarted;

        /// <summary>
        /// Clock time of the last registration with the lobby list; only read when /public was
        /// given.
        /// </summary>
        private static Time lastPublicAddTime = Time.Zero;

        static void Main(string[] args) {
            try {
                ser = new Serializer();

                CmdLineArgumentList cmdArgs = new CmdLineArgumentList(args);

                if (cmdArgs.Contains("port")) {
                    CmdLineArgument portArg = cmdArgs["port"];
                    // int.Parse throws on text such as /port:abc; the outer catch prints the
                    // exception and Main returns, so the server never starts.
                    if(portArg.HasValue) port = int.Parse(portArg.Value);
                    else throw new CmdLineArgumentParseException("The command-line argument \"port\" was specified without a value. Usage: /port:9999");
                } else {
                    port = 9999;
                }

                //These are the two exclusive ways of choosing a lobby name.
                if (cmdArgs.Contains("public")) {
                    // Giving both /public and /name is rejected outright rather than letting one
                    // override the other.
                    if (cmdArgs.Contains("name")) throw new CmdLineArgumentParseException("The command-line argument \"name\" cannot be specified when using the \"public\" argument.");
                    CmdLineArgument nameArg = cmdArgs["public"];
                    if(nameArg.HasValue) lobbyName = nameArg.Value;
                    else throw new CmdLineArgumentParseException("The command-line argument \"public\" was specified without a name. Usage: \"/public:Your Lobby Name\" (with the quotes)");
                    // Registers before the messenger is created below; makePublic only logs a
                    // failed post, so startup continues either way.
                    makePublic();
                    Console.WriteLine("This lobby server is public as: " + lobbyName);
                } else if (cmdArgs.Contains("name")) {
                    CmdLineArgument nameArg = cmdArgs["name"];
                    if (nameArg.HasValue) lobbyName = nameArg.Value;
                    else throw new CmdLineArgumentParseException("The command-line argument \"name\" was specified without a name. Usage: \"/name:Your Lobby Name\" (with the quotes)");
                    Console.WriteLine("This lobby server is named: " + lobbyName);
                } else {
                    Console.WriteLine("This lobby server is unnamed.");
                }

                //Figure out our IP address
                String hostName = Dns.GetHostName();
                IPAddress ipAddress = null;
                // Takes the first IPv4 entry for the host name; if there is none, ipAddress stays
                // null and the line below prints an empty address. The value is only displayed.
                foreach (IPAddress address in Dns.GetHostEntry(hostName).AddressList) {
                    if (address.AddressFamily == AddressFamily.InterNetwork) {
                        ipAddress = address;
                        break;
                    }
                }
                Console.WriteLine("Your IP address is " + ipAddress + ".");

                //Setup the network stuff
                NetworkMessenger messenger = new UdpNetworkMessenger(Constants.AppIDHash, port);
                // onClientDisconnected sends on playerLeave and gameEnd, so those fields must be
                // assigned before any disconnect can be raised.
                messenger.ConnectionRequested += onConnectionRequested;
                messenger.ClientConnected += onClientConnected;
                messenger.ClientDisconnected += onClientDisconnected;

                // Each numeric id is paired with one message kind; renumbering a channel changes
                // which handler a message with that id reaches.
                chat = messenger.Multicaster.OpenChannel(0, TransmitMode.Garaunteed);
                playerJoin = messenger.Multicaster.OpenChannel(1, TransmitMode.Garaunteed);
                playerLeave = messenger.Multicaster.OpenChannel(2, TransmitMode.Garaunteed);
                playerRename = messenger.Multicaster.OpenChannel(3, TransmitMode.Garaunteed);
                refresh = messenger.Multicaster.OpenChannel(4, TransmitMode.Garaunteed);
                gameStart = messenger.Multicaster.OpenChannel(5, TransmitMode.Garaunteed);
                gameEnd = messenger.Multicaster.OpenChannel(6, TransmitMode.Garaunteed);
                openPort = messenger.Multicaster.OpenChannel(7, TransmitMode.Garaunteed);
                hostingStarted = messenger.Multicaster.OpenChannel(8, TransmitMode.Garaunteed);

                // gameStart, gameEnd and openPort are left out because their handlers send rebuilt
                // messages themselves, the first two on their whole channel and openPort only to
                // matching clients.
                chat.ForwardMessages = true;
                playerJoin.ForwardMessages = true;
                playerLeave.ForwardMessages = true;
                playerRename.ForwardMessages = true;
                refresh.ForwardMessages = true;
                hostingStarted.ForwardMessages = true;

                chat.MessageReceived += onChatReceived;
                playerJoin.MessageReceived += onPlayerJoinReceived;
                playerLeave.MessageReceived += onPlayerLeaveReceived;
                playerRename.MessageReceived += onPlayerRenameReceived;
                refresh.MessageReceived += onRefreshReceived;
                gameStart.MessageReceived += onGameStartReceived;
                gameEnd.MessageReceived += onGameEndReceived;
                openPort.MessageReceived += onOpenPortReceived;
                hostingStarted.MessageReceived += onGameHostingStartedReceived;

                Clock clock = new StandardClock();
                clock.Poll();
                // Seeding with the startup time makes the first re-registration come one full
                // PublicLobbyServerAddInterval after the one already done during argument parsing,
                // not on the first loop pass.
                lastPublicAddTime = clock.Time;

                Console.WriteLine("Listening on port " + port + "...");

                // Each pass polls the clock, moves network traffic, then sleeps 50 ms, so the loop
                // turns at most about twenty times a second until an exception escapes.
                while (true) {
                    clock.Poll();
                    messenger.SendReceiveMessages();
                    //If we're public, add ourselves every so often to keep us at the top of the lobby server list.
                    if (cmdArgs.Contains("public")) {
                        // Example: if the interval were 60 seconds and the last add at 100 s, the
                        // first pass at or after 160 s re-registers and moves lastPublicAddTime to
                        // that pass's time, so the next wait is measured from there.
                        if (clock.Time - lastPublicAddTime >= Constants.PublicLobbyServerAddInterval) {
                            makePublic();
                            Console.WriteLine("Re-added as public server.");
                            lastPublicAddTime = clock.Time;
                        }
                    }
                    Thread.Sleep(50);
                }
            } catch (Exception x) {
                // Any exception from setup or the loop ends here; it is printed and Main returns,
                // stopping the server.
                Console.WriteLine(x);
            }
        }

        /// <summary>
        /// Posts only the listening port as decimal text, such as "9999", to the lobby list; the
        /// lobby name is not part of the body.
        /// </summary>
        private static void makePublic() {
            try {
                WebRequest request = WebRequest.Create("http://lobbylist.example/lobbyadd.php");
                request.Method = "POST";
                using (Stream requestStream = request.GetRequestStream()) {
                    using (StreamWriter writer = new StreamWriter(requestStream)) {
                        writer.Write(port.ToString());
                    }
                }
                // Fetching the response is what actually completes the POST. Its contents are not
                // used, but it is closed: Mono keeps two connections a host open at most, so
                // responses left open would stall the later posts.
                using (WebResponse response = request.GetResponse()) { }
            } catch (Exception x) {
                // Failures become one console line so neither startup nor the periodic re-add in
                // Main's loop is interrupted.
                Console.WriteLine("Error making public: " + x.Message);
            }
        }

        /// <summary>
        /// Accepts a connection only when the request data deserializes to an int equal to
        /// Constants.GameplayVersionHash, answering with the serialized lobby name; a different
        /// hash, or data that fails to deserialize, is refused.
        /// </summary>
        private static void onConnectionRequested(Object sender, ConnectionRequestEventArgs e) {
            try {
                IPEndPoint endpoint = new IPEndPoint(e.Client.IPAddress, e.Client.Port);
                Console.WriteLine(DateTime.Now + " - Connection requested from " + endpoint + "... ");
                //What a mess. Data is optional here, so this super-complicated try-catch approach is called for.
                try {
                    if (ser.BinaryDeserialize<int>(e.Data) == Constants.GameplayVersionHash) {
                        e.Accept = true;
                        e.ReturnMessage = ser.BinarySerialize(lobbyName);
                    } else {
                        e.Accept = false;
                    }
                } catch {
                    e.Accept = false;
                }
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling connection requested: " + x.Message);
            }
        }

        private static void onClientConnected(Object sender, ClientEventArgs<Client> e) {
            try {
                // The cast assumes the connected client is a RemoteClient; if not, the
                // InvalidCastException is caught and logged below.
                RemoteClient remote = (RemoteClient)e.Client;
                IPEndPoint endpoint = new IPEndPoint(remote.IPAddress, remote.Port);
                Console.WriteLine(DateTime.Now + " - Client " + endpoint + " succesfully connected.");
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling client connected: " + x.Message);
            }
        }

        /// <summary>
        /// Sends two messages on the departed client's behalf: a leave record keyed by its
        /// UniqueID, and a game-end record in the layout onGameEndReceived builds, IP string then
        /// port.
        /// </summary>
        private static void onClientDisconnected(Object sender, ClientDisconnectedEventArgs<Client> e) {
            try {
                RemoteClient remote = (RemoteClient)e.Client;
                IPEndPoint endpoint = new IPEndPoint(remote.IPAddress, remote.Port);
                Console.WriteLine(DateTime.Now + " - Client " + endpoint + " disconnected (" + e.Cause + ").");

                //Inform others that he/she was killed by the disconnect.
                //We do this by we replacing the disconnected player's name with blank. Lame, yes. Faster to implement, though :p
                MemoryStream memStream1 = new MemoryStream();
                BinaryWriter writer1 = new BinaryWriter(memStream1);
                ser.BinarySerialize(writer1, remote.UniqueID);
                ser.BinarySerialize(writer1, "");
                byte[] data1 = memStream1.ToArray();
                playerLeave.SendMessage(data1);

                MemoryStream memStream2 = new MemoryStream();
                // The writer is rebound to a second stream so data2 holds only the address and
                // port, not the leave record already copied into data1.
                writer1 = new BinaryWriter(memStream2);
                ser.BinarySerialize(writer1, remote.IPAddress.ToString());
                ser.BinarySerialize(writer1, remote.Port);
                byte[] data2 = memStream2.ToArray();
                // Sent whether or not the client was hosting; the record identifies the game only
                // by the departed client's address and port.
                gameEnd.SendMessage(data2);
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling client disconnected: " + x.Message);
            }
        }

        private static void onChatReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            // Enqueue is cleared before the try, so it stays cleared even when the payload fails
            // to parse; the other channel handlers follow the same order.
            e.Enqueue = false;
            try {
                BinaryReader reader = new BinaryReader(new MemoryStream(e.Data));
                // Layout: an Int32 gameplay version, then BinaryReader length-prefixed sender name
                // and message; the version must be read first to reach the strings.
                Int32 gameplayVersion = reader.ReadInt32();
                String senderName = reader.ReadString();
                String message = reader.ReadString();
                Console.WriteLine(senderName + ": " + message);
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling chat received: " + x.Message);
            }
        }

        /// <summary>
        /// Payload is an Int32 version followed by one length-prefixed name; bytes after the name
        /// are ignored.
        /// </summary>
        private static void onPlayerJoinReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false;
            try {
                BinaryReader reader = new BinaryReader(new MemoryStream(e.Data));
                Int32 gameplayVersion = reader.ReadInt32();
                String senderName = reader.ReadString();
                Console.WriteLine(DateTime.Now + " - " + senderName + " joined the lobby.");
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling player join: " + x.Message);
            }
        }

        /// <summary>
        /// Reads the same Int32-plus-name layout as a join; a record too short for it throws
        /// EndOfStreamException, which is logged.
        /// </summary>
        private static void onPlayerLeaveReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false;
            try {
                BinaryReader reader = new BinaryReader(new MemoryStream(e.Data));
                Int32 gameplayVersion = reader.ReadInt32();
                String senderName = reader.ReadString();
                Console.WriteLine(DateTime.Now + " - " + senderName + " left the lobby.");
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling player leave: " + x.Message);
            }
        }

        /// <summary>
        /// Expects the Int32 version followed by two strings, old name first.
        /// </summary>
        private static void onPlayerRenameReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false;
            try {
                BinaryReader reader = new BinaryReader(new MemoryStream(e.Data));
                Int32 gameplayVersion = reader.ReadInt32();
                String oldName = reader.ReadString();
                String newName = reader.ReadString();
                Console.WriteLine(DateTime.Now + " - '" + oldName + "' has been renamed to '" + newName + "'.");
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling player rename: " + x.Message);
            }
        }

        /// <summary>
        /// The payload is never read; only the source endpoint is logged, with ForwardMessages set
        /// for this channel in Main.
        /// </summary>
        private static void onRefreshReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false;
            try {
                RemoteClient remote = (RemoteClient)e.SourceClient;
                IPEndPoint endpoint = new IPEndPoint(remote.IPAddress, remote.Port);
                Console.WriteLine(DateTime.Now + " - Refresh received from " + endpoint + ".");
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling refresh: " + x.Message);
            }
        }

        /// <summary>
        /// Incoming data is only the serialized game name; the outgoing message appends the
        /// sender's IP as a string and its port, so a name sent from port 5000 goes out as name, IP
        /// text, 5000.
        /// </summary>
        private static void onGameStartReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false; // "Re-packaging" the message to include the sending client's IP and port.
            try {
                String gameName = ser.BinaryDeserialize<String>(e.Data);
                Console.WriteLine(DateTime.Now + " - " + gameName + " was started.");
                RemoteClient remote = (RemoteClient)e.SourceClient;
                MemoryStream memStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(memStream);
                ser.BinarySerialize(writer, gameName);
                ser.BinarySerialize(writer, remote.IPAddress.ToString());
                ser.BinarySerialize(writer, remote.Port);
                byte[] data = memStream.ToArray();
                gameStart.SendMessage(data);
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling game start: " + x.Message);
            }
        }

        /// <summary>
        /// The game name is deserialized only for the log line; the rebuilt message carries just
        /// the sender's IP string and port, the same layout onClientDisconnected sends.
        /// </summary>
        private static void onGameEndReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false; // "Re-packaging" the message to include the sending client's IP and port.
            try {
                String gameName = ser.BinaryDeserialize<String>(e.Data);
                Console.WriteLine(DateTime.Now + " - " + gameName + " was ended.");
                RemoteClient remote = (RemoteClient)e.SourceClient;
                MemoryStream memStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(memStream);
                ser.BinarySerialize(writer, remote.IPAddress.ToString());
                ser.BinarySerialize(writer, remote.Port);
                byte[] data = memStream.ToArray();
                gameEnd.SendMessage(data);
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling game end: " + x.Message);
            }
        }

        /// <summary>
        /// Reads a target IP string and Int32 port, then sends the requester's own IP string and
        /// port only to openPort members whose endpoint equals the target; with no match nothing is
        /// sent, and each match receives a copy.
        /// </summary>
        private static void onOpenPortReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false;
            try {
                RemoteClient remoteSender = (RemoteClient)e.SourceClient;
                IPEndPoint endpointSender = new IPEndPoint(remoteSender.IPAddress, remoteSender.Port);
                BinaryReader reader = new BinaryReader(new MemoryStream(e.Data));
                // IPAddress.Parse throws FormatException on malformed text, which lands in the
                // catch and sends nothing.
                IPAddress targetIP = IPAddress.Parse(reader.ReadString());
                Int32 targetPort = reader.ReadInt32();
                IPEndPoint endpointTarget = new IPEndPoint(targetIP, targetPort);
                Console.WriteLine(DateTime.Now + " - Open port requested by " + endpointSender + " to " + endpointTarget + ".");
                MemoryStream memStream = new MemoryStream();
                BinaryWriter  writer = new BinaryWriter(memStream);
                ser.BinarySerialize(writer, remoteSender.IPAddress.ToString());
                ser.BinarySerialize(writer, remoteSender.Port);
                byte[] data = memStream.ToArray();
                //Send only to the destination
                foreach (ClientChannel channel in openPort) {
                    RemoteClient remoteDest = (RemoteClient)channel.Client;
                    // IPAddress.Equals compares address values, so a freshly parsed target can
                    // match a stored client address; the port must also match, which tells apart
                    // clients sharing one address.
                    if (remoteDest.IPAddress.Equals(targetIP) && remoteDest.Port == targetPort) {
                        channel.SendMessage(data);
                    }
                }
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling open port request: " + x.Message);
            }
        }

        /// <summary>
        /// Unlike chat, join, leave and rename, this payload has no Int32 version prefix and is
        /// read directly as one length-prefixed string.
        /// </summary>
        private static void onGameHostingStartedReceived(Object sender, MulticastMessageReceivedEventArgs e) {
            e.Enqueue = false;
            try {
                String gameName = new BinaryReader(new MemoryStream(e.Data)).ReadString();
                Console.WriteLine(gameName + " is now configuring a game.");
            } catch (Exception x) {
                Console.WriteLine(DateTime.Now + " - Error handling hosting started: " + x.Message);
            }
        }
    }
}
