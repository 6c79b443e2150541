using System;
using System.IO;
using Halfling;
using Halfling.Application;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.TreeData;
using TankyTank.Modes;

namespace TankyTank.Gui
{
	/// <summary>
	/// Lets the user pick a mode and one of its maps, folder/MapsPath/name.extension, with a
	/// preview; Load closes the dialog and passes the file to Callback. GameMode tells the caller
	/// which mode was picked. Maps can also be deleted here.
	/// </summary>
	class LoadMapDialog : AutoMenu
	{
		App app;
		AbsolutePath folder;
		string extension;

		int gameMode;
		/// <summary>
		/// The chosen map's name without extension, or null.
		/// </summary>
		string map;
		/// <summary>
		/// Set while the lists are refilled, so their selection events are ignored.
		/// </summary>
		bool filling;

		ListBox modes;
		ListBox maps;
		Control minimap;
		Button load;
		Button delete;
		Button cancel;

		INode modeItemNode;
		INode mapItemNode;

		public LoadMapDialog(App app, INode node, AbsolutePath folder, string extension, LoadMapCallback callback)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			this.folder = folder;
			this.extension = extension;
			Callback = callback;
			VolumeController = app.Settings;
			AutoClear = false;

			modes = (ListBox)GetTaggedGui("modes");
			maps = (ListBox)GetTaggedGui("maps");
			minimap = (Control)GetTaggedGui("minimap");
			load = (Button)GetTaggedGui("load");
			delete = (Button)GetTaggedGui("delete");
			cancel = (Button)GetTaggedGui("cancel");

			modeItemNode = GetTaggedNode("modes").FindAtPath("Item");
			mapItemNode = GetTaggedNode("maps").FindAtPath("Item");

			modes.SelectedChildrenChanged += onModeSelected;
			maps.SelectedChildrenChanged += onMapSelected;
			load.Clicked += onLoadClicked;
			delete.Clicked += onDeleteClicked;
			cancel.Clicked += onCancelClicked;
		}

		public LoadMapCallback Callback { get; set; }

		/// <summary>
		/// The chosen mode, an index into Assets.Modes. While the dialog is open, setting it shows
		/// that mode's maps.
		/// </summary>
		public int GameMode
		{
			get { return gameMode; }
			set
			{
				gameMode = value;

				if (modes.Count > 0)
				{
					showMode();
				}
			}
		}

		/// <summary>
		/// The map to choose, by name without extension; it is selected if the mode has it.
		/// </summary>
		public string Map
		{
			set
			{
				map = value;
				selectMap();
			}
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			// The chosen mode and map are kept from the last time, or from the caller's setters.
			filling = true;
			foreach (ModeDef def in app.Assets.Modes)
			{
				var item = (ListButton)DeserializeGui(app.Serializer, modeItemNode);
				item.Text = def.Name;
				modes.Add(item);
			}
			filling = false;

			showMode();
		}

		protected override void Popped(Controller con)
		{
			base.Popped(con);

			// Emptied while closed, so the setters only refresh an open dialog.
			filling = true;
			modes.Clear();
			maps.Clear();
			filling = false;
			setPreview(null);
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

		AbsolutePath getMapFile(string name)
		{
			return new AbsolutePath(folder, app.Assets.Modes[gameMode].MapsPath, name + "." + extension);
		}

		/// <summary>
		/// Marks the chosen mode and lists its maps, by name.
		/// </summary>
		void showMode()
		{
			if (gameMode < 0 || gameMode >= modes.Count)
			{
				gameMode = 0;
			}

			filling = true;
			modes.SetSelected(modes[gameMode], true);

			maps.Clear();
			var modeFolder = new AbsolutePath(folder, app.Assets.Modes[gameMode].MapsPath);
			if (Directory.Exists(modeFolder))
			{
				string[] files = Directory.GetFiles(modeFolder, "*." + extension);
				Array.Sort(files, StringComparer.OrdinalIgnoreCase);

				foreach (string file in files)
				{
					var item = (ListButton)DeserializeGui(app.Serializer, mapItemNode);
					item.Text = System.IO.Path.GetFileNameWithoutExtension(file);
					maps.Add(item);
				}
			}
			filling = false;

			selectMap();
		}

		/// <summary>
		/// Selects the chosen map, or the first one when the mode lacks it.
		/// </summary>
		void selectMap()
		{
			if (maps.Count > 0)
			{
				SelectableButton found = maps[0];
				foreach (SelectableButton item in maps)
				{
					if (item.Text == map)
					{
						found = item;
						break;
					}
				}

				filling = true;
				maps.SetSelected(found, true);
				filling = false;
				map = found.Text;
			}

			showSelected();
		}

		/// <summary>
		/// Shows the preview of the selected map and enables the buttons that need one.
		/// </summary>
		void showSelected()
		{
			bool selected = maps.SelectedChildren.Count > 0;

			load.Enabled = selected;
			delete.Enabled = selected;
			setPreview(selected ? Game.Maps.Map.LoadMinimapTexture(app, getMapFile(map)) : null);
		}

		/// <summary>
		/// The old preview is not disposed: the mouse-over fade may still draw it for a while, so
		/// it is left to the collector, as the host dialog does with its minimaps.
		/// </summary>
		void setPreview(Texture texture)
		{
			minimap.SetAllStateSprites(texture);
		}

		void onModeSelected(object sender, PropertyChangedEventArgs e)
		{
			if (!filling && modes.SelectedChildren.Count > 0)
			{
				gameMode = modes.IndexOf(modes.SelectedChildren[0]);
				showMode();
			}
		}

		void onMapSelected(object sender, PropertyChangedEventArgs e)
		{
			if (!filling && maps.SelectedChildren.Count > 0)
			{
				map = maps.SelectedChildren[0].Text;
				showSelected();
			}
		}

		void onLoadClicked(object sender, EventArgs e)
		{
			AbsolutePath file = getMapFile(map);

			// Popped first, so the caller sees its own screen on top again.
			app.Controller.PopState();

			if (Callback != null)
			{
				Callback(file);
			}
		}

		void onDeleteClicked(object sender, EventArgs e)
		{
			app.Assets.ConfirmDeleteDialog.Callback = onDeleteConfirmed;
			app.Controller.PushState(app.Assets.ConfirmDeleteDialog);
		}

		void onDeleteConfirmed(bool yesClicked)
		{
			if (yesClicked)
			{
				File.Delete(getMapFile(map));
				map = null;
				showMode();
			}
		}

		void onCancelClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
