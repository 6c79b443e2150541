using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Lobby;

namespace TankyTank.Gui
{
	/// <summary>
	/// Lists the public lobby servers and hands the chosen one, or an address typed in, to the
	/// LobbyConnector.
	/// </summary>
	class SelectLobbyDialog : AutoMenu
	{
		/// <summary>
		/// The public listing answers one live lobby a line, as "address:port", newest first.
		/// </summary>
		const string ListUrl = "http://lobbylist.example/lobbylist.php";
		const int ListTimeout = 10000;

		App app;
		List<LobbyServerData> servers = new List<LobbyServerData>();

		ListBox list;
		Label status;
		InputButton address;
		Button connect;
		Button refresh;
		Button back;

		INode itemNode;

		// Written by the listing thread, read by Input.
		readonly object fetchLock = new object();
		int fetchSerial;
		List<LobbyServerData> fetched;
		string fetchError;

		[Serial] string loadingText;
		[Serial] string emptyText;
		// {0} = number of servers.
		[Serial] string countFormat;
		// {0} = the error's message.
		[Serial] string errorFormat;

		public SelectLobbyDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			list = (ListBox)GetTaggedGui("servers");
			status = (Label)GetTaggedGui("status");
			address = (InputButton)GetTaggedGui("address");
			connect = (Button)GetTaggedGui("connect");
			refresh = (Button)GetTaggedGui("refresh");
			back = (Button)GetTaggedGui("back");
			itemNode = GetTaggedNode("servers").FindAtPath("Item");

			list.SelectedChildrenChanged += onSelectionChanged;
			address.TextChanged += onAddressChanged;
			connect.Clicked += onConnectClicked;
			refresh.Clicked += onRefreshClicked;
			back.Clicked += onBackClicked;
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			onAddressChanged(address, EventArgs.Empty);
			startFetch();
		}

		/// <summary>
		/// The menus get no updates (the app's update interval is negative), so the listing's
		/// answer is picked up here, once a frame.
		/// </summary>
		protected override void Input(Controller con, StateMethodInvoker inputParent)
		{
			base.Input(con, inputParent);

			List<LobbyServerData> result;
			string error;
			lock (fetchLock)
			{
				result = fetched;
				error = fetchError;
				fetched = null;
				fetchError = null;
			}

			if (error != null)
			{
				status.Text = string.Format(errorFormat, error);
			}
			else if (result != null)
			{
				showServers(result);
			}
		}

		/// <summary>
		/// Reads the listing on a thread of its own, so a slow or missing service does not stall
		/// the screen; only the latest request's answer is shown.
		/// </summary>
		void startFetch()
		{
			int serial;
			lock (fetchLock)
			{
				serial = ++fetchSerial;
				fetched = null;
				fetchError = null;
			}

			servers.Clear();
			list.Clear();
			status.Text = loadingText;

			new Thread(() =>
			{
				List<LobbyServerData> result = null;
				string error = null;
				try
				{
					result = readListing();
				}
				catch (Exception e)
				{
					error = e.Message;
				}

				lock (fetchLock)
				{
					if (serial == fetchSerial)
					{
						fetched = result;
						fetchError = error;
					}
				}
			}) { IsBackground = true }.Start();
		}

		static List<LobbyServerData> readListing()
		{
			WebRequest request = WebRequest.Create(ListUrl);
			request.Timeout = ListTimeout;

			using (WebResponse response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				return ParseListing(reader);
			}
		}

		/// <summary>
		/// Reads the listing's "address:port" lines; lines of any other form are skipped.
		/// </summary>
		internal static List<LobbyServerData> ParseListing(TextReader reader)
		{
			var result = new List<LobbyServerData>();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				int colon = line.LastIndexOf(':');
				IPAddress ip;
				int port;
				if (colon > 0 && IPAddress.TryParse(line.Substring(0, colon), out ip) &&
					int.TryParse(line.Substring(colon + 1), out port) && port > 0 && port < 65536)
				{
					result.Add(new LobbyServerData(line, new IPEndPoint(ip, port)));
				}
			}

			return result;
		}

		void showServers(List<LobbyServerData> result)
		{
			servers = result;
			list.Clear();

			foreach (LobbyServerData server in servers)
			{
				var item = (ListButton)DeserializeGui(app.Serializer, itemNode);
				item.Text = server.Name;
				item.DoubleClicked += onItemDoubleClicked;
				list.Add(item);
			}

			status.Text = servers.Count > 0 ? string.Format(countFormat, servers.Count) : emptyText;
		}

		void onSelectionChanged(object sender, PropertyChangedEventArgs e)
		{
			if (list.SelectedChildren.Count > 0)
			{
				LobbyServerData server = servers[list.IndexOf(list.SelectedChildren[0])];
				address.Text = server.Target.Address + ":" + server.Target.Port;
			}
		}

		void onAddressChanged(object sender, EventArgs e)
		{
			connect.Enabled = address.Text.Trim() != "";
		}

		void onItemDoubleClicked(object sender, EventArgs e)
		{
			list.SetSelected((ListButton)sender, true);
			onConnectClicked(sender, e);
		}

		void onConnectClicked(object sender, EventArgs e)
		{
			if (address.Text.Trim() != "")
			{
				app.Assets.LobbyConnector.Connect(address.Text.Trim());
			}
		}

		void onRefreshClicked(object sender, EventArgs e)
		{
			startFetch();
		}

		void onBackClicked(object sender, EventArgs e)
		{
			app.Controller.SetState(app.Assets.MainMenu);
		}
	}
}
