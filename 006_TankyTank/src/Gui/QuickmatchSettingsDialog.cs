/*
 * Edits one QuickmatchSettings object in place, picked on each push from HostMode. Pushed refills
 * the bot, tank, count and mode controls from it while filling is set, then selects the first
 * mode; that selection reaches showMode, which builds that mode's settings gui and map checklist.
 * Change handlers write straight into the settings object. A mode's settings gui is written back
 * only by saveModeSettings, on switching modes or on Popped, so gameMode and modeGui must always
 * refer to the same mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.AI;
using TankyTank.Modes;

namespace TankyTank.Gui
{
	/// <summary>
	/// Edits the quickmatch settings: per mode the maps to pick from and the mode's settings, and
	/// the bots to add. HostMode picks the settings edited: Settings.Quickmatch for singleplayer,
	/// Settings.Quickhost for the lobby's quick host.
	/// </summary>
	class QuickmatchSettingsDialog : AutoMenu
	{
		App app;
		HostMode hostMode;
		/// <summary>
		/// The settings object being edited; it is replaced on every push, so HostMode must be set
		/// before the dialog is pushed.
		/// </summary>
		QuickmatchSettings qs;

		/// <summary>
		/// Index of the mode whose gui is shown, or -1 before any is shown, so that the first
		/// selection always loads a mode.
		/// </summary>
		int gameMode = -1;
		ISettingsGui modeGui;
		/// <summary>
		/// Set while the controls are filled from the settings, so their change events write
		/// nothing back.
		/// </summary>
		bool filling;

		ListBox modes;
		Box maps;
		Box settings;
		Box aiTypes;
		ListBox aiTank;
		HorizontalScrollbar aiMin;
		HorizontalScrollbar aiMax;
		HorizontalScrollbar aiMinPer;
		HorizontalScrollbar aiMaxPer;
		Label aiMinText;
		Label aiMaxText;
		Label aiMinPerText;
		Label aiMaxPerText;
		Button back;

		/// <summary>
		/// Templates deserialized once per entry each time a list is refilled.
		/// </summary>
		INode modeItemNode;
		INode mapItemNode;
		INode aiTypeItemNode;
		INode aiTankItemNode;

		// Label texts are format strings with the value as {0}.
		string aiMinFormat;
		string aiMaxFormat;
		string aiMinPerFormat;
		string aiMaxPerFormat;

		/// <summary>
		/// Text of the first tank entry, which lets the bots take random tanks.
		/// </summary>
		[Serial] string randomTankText;

		public QuickmatchSettingsDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			modes = (ListBox)GetTaggedGui("modes");
			maps = (Box)GetTaggedGui("maps");
			settings = (Box)GetTaggedGui("settings");
			aiTypes = (Box)GetTaggedGui("aitypes");
			aiTank = (ListBox)GetTaggedGui("aitank");
			aiMin = (HorizontalScrollbar)GetTaggedGui("aimin");
			aiMax = (HorizontalScrollbar)GetTaggedGui("aimax");
			aiMinPer = (HorizontalScrollbar)GetTaggedGui("aiminper");
			aiMaxPer = (HorizontalScrollbar)GetTaggedGui("aimaxper");
			aiMinText = (Label)GetTaggedGui("aimintext");
			aiMaxText = (Label)GetTaggedGui("aimaxtext");
			aiMinPerText = (Label)GetTaggedGui("aiminpertext");
			aiMaxPerText = (Label)GetTaggedGui("aimaxpertext");
			back = (Button)GetTaggedGui("back");

			modeItemNode = GetTaggedNode("modes").FindAtPath("Item");
			mapItemNode = GetTaggedNode("maps").FindAtPath("Item");
			aiTypeItemNode = GetTaggedNode("aitypes").FindAtPath("Item");
			aiTankItemNode = GetTaggedNode("aitank").FindAtPath("Item");

			aiMinFormat = aiMinText.Text;
			aiMaxFormat = aiMaxText.Text;
			aiMinPerFormat = aiMinPerText.Text;
			aiMaxPerFormat = aiMaxPerText.Text;

			modes.SelectedChildrenChanged += onModeSelected;
			aiTank.SelectedChildrenChanged += onAITankSelected;
			aiMin.ValueChanged += onAICountChanged;
			aiMax.ValueChanged += onAICountChanged;
			aiMinPer.ValueChanged += onAICountChanged;
			aiMaxPer.ValueChanged += onAICountChanged;
			back.Clicked += onBackClicked;
		}

		public HostMode HostMode
		{
			get { return hostMode; }
			set { hostMode = value; }
		}

		/// <summary>
		/// Makes a new settings gui of the given mode (an index into Assets.Modes).
		/// </summary>
		public ISettingsGui GetModeSettingsGui(int gameMode)
		{
			return ModeLoader.CreateSettingsGui(app.Assets.Modes[gameMode], app.Serializer, app.Display, app.Mouse, app.Keyboard, app.Clock, app.CursorManager, app.Squawker, app.Settings, app.GuiRenderer, hostMode == HostMode.Multiplayer);
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			// Modes is padded because showMode and onMapChanged index qs.Modes by the mode number.
			qs = hostMode == HostMode.Multiplayer ? app.Settings.Quickhost : app.Settings.Quickmatch;

			// Modes[i] belongs to Assets.Modes[i], so there is an entry for every loaded mode.
			while (qs.Modes.Count < app.Assets.Modes.Length)
			{
				qs.Modes.Add(new QuickmatchSettings.ModeSettings());
			}

			// Without this, setting aiMin below would make onAICountChanged copy the old aiMax,
			// aiMinPer and aiMaxPer scrollbar values into qs before they are loaded.
			filling = true;

			aiTypes.Clear();
			for (int i = 0; i < app.Assets.Bots.Length; i++)
			{
				var item = (CheckButton)DeserializeGui(app.Serializer, aiTypeItemNode);
				item.Text = app.Assets.Bots[i].Name;
				// AITypes holds indexes into Assets.Bots, matching the order of the check buttons.
				item.Selected = qs.AITypes.Contains(i);
				item.SelectedChanged += onAITypeChanged;
				aiTypes.Add(item);
			}

			aiTank.Clear();
			var random = (ListButton)DeserializeGui(app.Serializer, aiTankItemNode);
			random.Text = randomTankText;
			aiTank.Add(random);
			foreach (Game.Tanks.TankRules tank in app.Rules.Tanks)
			{
				var item = (ListButton)DeserializeGui(app.Serializer, aiTankItemNode);
				item.Text = tank.Name;
				aiTank.Add(item);
			}
			// Entry 0 is random (-1), so tank i is entry i + 1; a tank out of range shows random.
			int tankEntry = qs.AIPrefferedTank + 1;
			// For example, AIPrefferedTank 2 selects entry 3, and -1 selects entry 0.
			aiTank.SetSelected(aiTank[tankEntry >= 0 && tankEntry < aiTank.Count ? tankEntry : 0], true);

			aiMin.Value = qs.AIMin;
			aiMax.Value = qs.AIMax;
			aiMinPer.Value = qs.AIMinPer;
			aiMaxPer.Value = qs.AIMaxPer;
			updateTexts();

			// Cleared so the gui from the last visit, already saved by Popped, is not saved again
			// into a qs that may now be the other settings object.
			gameMode = -1;
			modeGui = null;
			modes.Clear();
			foreach (ModeDef def in app.Assets.Modes)
			{
				var item = (ListButton)DeserializeGui(app.Serializer, modeItemNode);
				item.Text = def.Name;
				modes.Add(item);
			}

			filling = false;

			// Selected after filling is cleared, so onModeSelected runs and shows mode 0. With no
			// modes, modeGui stays null and nothing is saved.
			if (modes.Count > 0)
			{
				modes.SetSelected(modes[0], true);
			}
		}

		protected override void Popped(Controller con)
		{
			base.Popped(con);

			// Only the mode gui needs saving here; every other control has already written its
			// value into qs.
			saveModeSettings();
		}

		void saveModeSettings()
		{
			if (modeGui != null)
			{
				modeGui.SaveSettings(qs.Modes[gameMode].Settings, app.Serializer);
			}
		}

		void showMode(int mode)
		{
			// This must run before gameMode changes, since the save goes to qs.Modes[gameMode].
			saveModeSettings();

			gameMode = mode;
			QuickmatchSettings.ModeSettings ms = qs.Modes[mode];

			// A fresh gui is made on every switch, and settings.Clear drops the old one's root.
			modeGui = GetModeSettingsGui(mode);
			modeGui.LoadSettings(ms.Settings, app.Serializer);
			settings.Clear();
			settings.Add(modeGui.Root);

			filling = true;
			maps.Clear();

			// The maps of the mode's folder, by name without extension.
			var folder = new AbsolutePath(Constants.MapFileFolder, app.Assets.Modes[mode].MapsPath);
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*." + Constants.MapFileExtension))
				{
					var item = (CheckButton)DeserializeGui(app.Serializer, mapItemNode);
					item.Text = System.IO.Path.GetFileNameWithoutExtension(file);
					// Maps holds names without the extension. A stored name with no matching file
					// is not listed and stays in the list.
					item.Selected = ms.Maps.Contains(item.Text);
					item.SelectedChanged += onMapChanged;
					maps.Add(item);
				}
			}

			filling = false;
		}

		void updateTexts()
		{
			aiMinText.Text = string.Format(aiMinFormat, aiMin.Value);
			aiMaxText.Text = string.Format(aiMaxFormat, aiMax.Value);
			aiMinPerText.Text = string.Format(aiMinPerFormat, aiMinPer.Value);
			aiMaxPerText.Text = string.Format(aiMaxPerFormat, aiMaxPer.Value);
		}

		void onModeSelected(object sender, PropertyChangedEventArgs e)
		{
			if (!filling && modes.SelectedChildren.Count > 0)
			{
				// The list was filled in Assets.Modes order, so the item index is the mode number.
				int mode = modes.IndexOf(modes.SelectedChildren[0]);

				// Selecting the shown mode again does not rebuild its gui.
				if (mode != gameMode)
				{
					showMode(mode);
				}
			}
		}

		void onMapChanged(object sender, PropertyChangedEventArgs e)
		{
			if (filling)
			{
				return;
			}

			var item = (CheckButton)sender;
			List<string> selectedMaps = qs.Modes[gameMode].Maps;

			// The Contains check keeps a name from being stored twice.
			if (item.Selected && !selectedMaps.Contains(item.Text))
			{
				selectedMaps.Add(item.Text);
			}
			else if (!item.Selected)
			{
				selectedMaps.Remove(item.Text);
			}
		}

		void onAITypeChanged(object sender, PropertyChangedEventArgs e)
		{
			if (filling)
			{
				return;
			}

			// The buttons were added in Assets.Bots order, so the index is the bot type.
			int type = aiTypes.IndexOf((IGui)sender);

			if (((CheckButton)sender).Selected && !qs.AITypes.Contains(type))
			{
				qs.AITypes.Add(type);
			}
			else if (!((CheckButton)sender).Selected)
			{
				qs.AITypes.Remove(type);
			}
		}

		void onAITankSelected(object sender, PropertyChangedEventArgs e)
		{
			if (!filling && aiTank.SelectedChildren.Count > 0)
			{
				// Entry 0 stores -1, meaning random; entry 3 stores tank 2.
				qs.AIPrefferedTank = aiTank.IndexOf(aiTank.SelectedChildren[0]) - 1;
			}
		}

		void onAICountChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!filling)
			{
				qs.AIMin = aiMin.Value;
				qs.AIMax = aiMax.Value;
				qs.AIMinPer = aiMinPer.Value;
				qs.AIMaxPer = aiMaxPer.Value;
			}

			// The texts are refreshed even while filling, so the labels follow the loaded values.
			updateTexts();
		}

		void onBackClicked(object sender, EventArgs e)
		{
			app.Controller.PopState();
		}
	}
}
