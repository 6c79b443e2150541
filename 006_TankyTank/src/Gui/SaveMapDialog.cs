using System;
using System.Collections.Generic;
using System.IO;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Input;
using Halfling.TreeData;
using TankyTank.Modes;

namespace TankyTank.Gui
{
	/// <summary>
	/// Lets the user pick a mode and a name to save the map as folder/MapsPath/name.extension. The
	/// map must pass CheckMapCallback for the mode, else MapErrorsDialog lists why; an existing
	/// file is only replaced after ConfirmOverwrite. Then the dialog closes and passes the file to
	/// Callback.
	/// </summary>
	class SaveMapDialog : AutoMenu
	{
		App app;
		AbsolutePath folder;
		string extension;

		int gameMode;
		/// <summary>
		/// Set while the mode list is refilled, so its selection events are ignored.
		/// </summary>
		bool filling;
		AbsolutePath file;

		ListBox modes;
		Box maps;
		InputButton name;
		Button save;
		Button cancel;

		INode modeItemNode;
		INode mapItemNode;

		public SaveMapDialog(App app, INode node, AbsolutePath folder, string extension, SaveMapCallback callback)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			this.folder = folder;
			this.extension = extension;
			Callback = callback;
			VolumeController = app.Settings;
			AutoClear = false;

			modes = (ListBox)GetTaggedGui("modes");
			maps = (Box)GetTaggedGui("maps");
			name = (InputButton)GetTaggedGui("name");
			save = (Button)GetTaggedGui("save");
			cancel = (Button)GetTaggedGui("cancel");

			modeItemNode = GetTaggedNode("modes").FindAtPath("Item");
			mapItemNode = GetTaggedNode("maps").FindAtPath("Item");

			name.CharFilter = CharFilters.Filename;

			modes.SelectedChildrenChanged += onModeSelected;
			name.TextChanged += onNameChanged;
			save.Clicked += onSaveClicked;
			cancel.Clicked += onCancelClicked;

			onNameChanged(this, null);
		}

		public SaveMapCallback Callback { get; set; }

		/// <summary>
		/// Tells whether the map suits a mode, listing the reasons when it does not.
		/// </summary>
		public CheckMapCallback CheckMapCallback { get; set; }

		/// <summary>
		/// The map name typed by the user with surrounding spaces dropped, or null when nothing
		/// but spaces is left.
		/// </summary>
		static string GetMapName(string text)
		{
			string trimmed = text == null ? "" : text.Trim();
			return trimmed.Length > 0 ? trimmed : null;
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			// The mode and name are kept from the last save.
			filling = true;
			modes.Clear();
			foreach (ModeDef def in app.Assets.Modes)
			{
				var item = (ListButton)DeserializeGui(app.Serializer, modeItemNode);
				item.Text = def.Name;
				modes.Add(item);
			}

			if (gameMode < 0 || gameMode >= modes.Count)
			{
				gameMode = 0;
			}
			modes.SetSelected(modes[gameMode], true);
			filling = false;

			showMaps();
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			drawParent();
			base.Draw(con, drawParent);
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			updateParent();
		}

		/// <summary>
		/// Lists the maps the mode already has; clicking one takes its name.
		/// </summary>
		void showMaps()
		{
			maps.Clear();

			var modeFolder = new AbsolutePath(folder, app.Assets.Modes[gameMode].MapsPath);
			if (Directory.Exists(modeFolder))
			{
				string[] files = Directory.GetFiles(modeFolder, "*." + extension);
				Array.Sort(files, StringComparer.OrdinalIgnoreCase);

				foreach (string path in files)
				{
					var item = (Button)DeserializeGui(app.Serializer, mapItemNode);
					item.Text = System.IO.Path.GetFileNameWithoutExtension(path);
					item.Clicked += onMapClicked;
					maps.Add(item);
				}
			}
		}

		void onModeSelected(object sender, PropertyChangedEventArgs e)
		{
			if (!filling && modes.SelectedChildren.Count > 0)
			{
				gameMode = modes.IndexOf(modes.SelectedChildren[0]);
				showMaps();
			}
		}

		void onMapClicked(object sender, EventArgs e)
		{
			name.Text = ((Button)sender).Text;
		}

		void onNameChanged(object sender, PropertyChangedEventArgs e)
		{
			save.Enabled = GetMapName(name.Text) != null;
		}

		void onSaveClicked(object sender, EventArgs e)
		{
			string mapName = GetMapName(name.Text);
			if (mapName == null)
			{
				return;
			}

			// A map that does not suit the mode is not saved into that mode's folder.
			var errors = new List<string>();
			if (CheckMapCallback != null && !CheckMapCallback(gameMode, errors))
			{
				app.Assets.MapErrorsDialog.Errors = errors;
				app.Controller.PushState(app.Assets.MapErrorsDialog);
				return;
			}

			file = new AbsolutePath(folder, app.Assets.Modes[gameMode].MapsPath, mapName + "." + extension);

			if (File.Exists(file))
			{
				app.Assets.ConfirmOverwriteDialog.Callback = onOverwriteChosen;
				app.Controller.PushState(app.Assets.ConfirmOverwriteDialog);
			}
			else
			{
				saveTo(file);
			}
		}

		void onOverwriteChosen(bool yesClicked)
		{
			if (yesClicked)
			{
				saveTo(file);
			}
		}

		void saveTo(AbsolutePath target)
		{
			Directory.CreateDirectory(target.Directory);

			// Popped first, so the caller's screen is on top again when it saves.
			app.Controller.PopState();

			if (Callback != null)
			{
				Callback(target);
			}
		}

		void onCancelClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
