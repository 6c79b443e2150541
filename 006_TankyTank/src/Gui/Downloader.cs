using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.TreeData;

namespace TankyTank.Gui
{
	/// <summary>
	/// Downloads the installer of a new version with a progress display, then starts it and ends
	/// the game so the installer can replace it.
	/// </summary>
	class Downloader : AutoMenu
	{
		App app;
		WebClient client;
		string file;

		// Written by the download's events, which may run on another thread; shown by Input, once a
		// frame, as the menus get no updates (the app's update interval is negative).
		volatile int percent;
		volatile bool done;
		volatile string error;

		Label status;
		Button cancel;

		// {0} = percent done.
		[Serial] string progressFormat;
		// {0} = the error's message.
		[Serial] string errorFormat;

		public Downloader(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			status = (Label)GetTaggedGui("status");
			cancel = (Button)GetTaggedGui("cancel");

			cancel.Clicked += onCancelClicked;
		}

		/// <summary>
		/// Shows the downloader and starts fetching the installer at the URL into the temp folder.
		/// </summary>
		public void Download(string url)
		{
			percent = 0;
			done = false;
			error = null;

			string name = Path.GetFileName(new Uri(url).LocalPath);
			file = Path.Combine(Path.GetTempPath(), name != "" ? name : "installer.exe");

			client = new WebClient();
			client.DownloadProgressChanged += onProgressChanged;
			client.DownloadFileCompleted += onCompleted;

			app.Controller.PushState(this);
			status.Text = string.Format(progressFormat, 0);

			client.DownloadFileAsync(new Uri(url), file);
		}

		protected override void Input(Controller con, StateMethodInvoker inputParent)
		{
			base.Input(con, inputParent);

			if (error != null)
			{
				status.Text = string.Format(errorFormat, error);
			}
			else if (done)
			{
				// The installer takes over; the game closes so its files can be replaced.
				done = false;
				Process.Start(file);
				app.Controller.Exit();
			}
			else
			{
				status.Text = string.Format(progressFormat, percent);
			}
		}

		void onProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			percent = e.ProgressPercentage;
		}

		void onCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				return;
			}

			if (e.Error != null)
			{
				error = e.Error.Message;
			}
			else
			{
				done = true;
			}
		}

		void onCancelClicked(object sender, EventArgs e)
		{
			// A download still running is stopped; its completion then reports Cancelled.
			if (client != null)
			{
				client.CancelAsync();
				client.Dispose();
				client = null;
			}

			app.Controller.PopState();
		}
	}
}
