using System;
using System.Net;
using System.Net.Sockets;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Lobby;

namespace TankyTank.Gui
{
	/// <summary>
	/// Connects to a lobby server, showing progress over the lobby selection, and goes on to the
	/// Internet lobby once the server accepts.
	/// </summary>
	class LobbyConnector : AutoMenu
	{
		/// <summary>
		/// The port a lobby server listens on when started without /port.
		/// </summary>
		const int DefaultLobbyPort = 9999;

		App app;
		NetworkMessenger mes;

		// The server asked last; its answer is awaited while waiting is set. An attempt that was
		// cancelled stays marked, so a late accept from it is disconnected again.
		IPEndPoint target;
		bool waiting;
		bool cancelled;

		Label status;
		Button cancel;
		string cancelText;

		// {0} = the server's address.
		[Serial] string connectingFormat;
		[Serial] string deniedText;
		[Serial] string timedOutText;
		// {0} = the error's message.
		[Serial] string errorFormat;
		[Serial] string backText;

		public LobbyConnector(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			// The lobby selection stays visible beneath.
			AutoClear = false;

			status = (Label)GetTaggedGui("status");
			cancel = (Button)GetTaggedGui("cancel");
			cancelText = cancel.Text;

			cancel.Clicked += onCancelClicked;
		}

		/// <summary>
		/// Shows this screen and asks the server at "address[:port]" to connect; without a port the
		/// lobby server's default is used.
		/// </summary>
		public void Connect(string address)
		{
			cancel.Text = cancelText;
			status.Text = string.Format(connectingFormat, address);
			app.Controller.PushState(this);

			try
			{
				if (mes == null)
				{
					mes = app.GetNetworkMessenger();
					mes.ConnectionAccepted += onAccepted;
					mes.ConnectionDenied += onDenied;
					mes.ConnectionRequestTimedOut += onTimedOut;
				}

				target = ParseAddress(address);
				waiting = true;
				cancelled = false;
				mes.ConnectTo(target, app.Serializer.BinarySerialize(Constants.GameplayVersionHash), int.MaxValue);
			}
			catch (Exception e)
			{
				waiting = false;
				showFailure(string.Format(errorFormat, e.Message));
			}
		}

		/// <summary>
		/// Reads "host[:port]"; the host may be a name, which is looked up.
		/// </summary>
		internal static IPEndPoint ParseAddress(string address)
		{
			string host = address.Trim();
			int port = DefaultLobbyPort;
			int colon = host.LastIndexOf(':');
			if (colon >= 0)
			{
				port = int.Parse(host.Substring(colon + 1));
				host = host.Substring(0, colon);
			}

			IPAddress ip;
			if (!IPAddress.TryParse(host, out ip))
			{
				foreach (IPAddress a in Dns.GetHostAddresses(host))
				{
					if (a.AddressFamily == AddressFamily.InterNetwork)
					{
						return new IPEndPoint(a, port);
					}
				}
				throw new ArgumentException("No IPv4 address found for '" + host + "'.");
			}

			return new IPEndPoint(ip, port);
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			drawParent();
			base.Draw(con, drawParent);
		}

		void onAccepted(object sender, RemoteClientMessageEventArgs e)
		{
			if (target == null || !target.Equals(new IPEndPoint(e.Client.IPAddress, e.Client.Port)))
			{
				return;
			}

			if (cancelled)
			{
				cancelled = false;
				e.Client.Disconnect();
				return;
			}

			if (!waiting)
			{
				return;
			}
			waiting = false;

			// The server answers with its lobby name.
			string name;
			try
			{
				name = app.Serializer.BinaryDeserialize<string>(e.Data);
			}
			catch (Exception x)
			{
				e.Client.Disconnect();
				showFailure(string.Format(errorFormat, x.Message));
				return;
			}

			LobbyManager lm = new InternetLobbyManager(app, mes, e.Client, name);
			app.Assets.Lobby.SetupComm(mes, lm);
			app.Controller.SetState(app.Assets.Lobby);
		}

		void onDenied(object sender, UnconnectedClientMessageEventArgs e)
		{
			if (isAnswer(e.ClientEP))
			{
				showFailure(deniedText);
			}
		}

		void onTimedOut(object sender, UnconnectedClientEventArgs e)
		{
			if (isAnswer(e.ClientEP))
			{
				showFailure(timedOutText);
			}
		}

		/// <summary>
		/// Whether a failure belongs to the attempt shown; a failure ends a cancelled attempt too.
		/// </summary>
		bool isAnswer(IPEndPoint ep)
		{
			if (target == null || !target.Equals(ep))
			{
				return false;
			}

			cancelled = false;
			if (!waiting)
			{
				return false;
			}
			waiting = false;
			return true;
		}

		void showFailure(string text)
		{
			status.Text = text;
			cancel.Text = backText;
		}

		void onCancelClicked(object sender, EventArgs e)
		{
			if (waiting)
			{
				waiting = false;
				cancelled = true;
			}

			app.Controller.PopState();
		}
	}
}
