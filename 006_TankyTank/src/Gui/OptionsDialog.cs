/*
 * Binds the option controls to the app's settings and display. Boolean options are registered as
 * CheckOption entries, each pairing a check button with a getter and setter. Scrollbars and the
 * view style button write straight into Settings from their event handlers. Pushed reads the
 * current values into the controls each time the dialog opens. Every handler first stores its
 * value and then calls updateTexts, which formats the labels from Settings rather than from the
 * controls.
 */
using System;
using System.Collections.Generic;
using Halfling.Application;
using Halfling.Gui;
using Halfling.TreeData;
using TankyTank.Game;

namespace TankyTank.Gui
{
	/// <summary>
	/// Edits the player's options. Every change applies at once; Back closes the dialog. The
	/// display options go to the display, whose mode the app saves on exit with the settings.
	/// </summary>
	class OptionsDialog : AutoMenu
	{
		App app;

		/// <summary>
		/// Each check button with the setting it shows and edits.
		/// </summary>
		List<CheckOption> checks = new List<CheckOption>();

		Button viewStyle;
		HorizontalScrollbar sfxVolume;
		HorizontalScrollbar musicVolume;
		HorizontalScrollbar speechVolume;
		HorizontalScrollbar infoboardDuration;
		Label sfxVolumeText;
		Label musicVolumeText;
		Label speechVolumeText;
		Label infoboardDurationText;
		Button back;

		// Label texts are format strings with the value as {0}.
		string viewStyleFormat;
		string sfxVolumeFormat;
		string musicVolumeFormat;
		string speechVolumeFormat;
		string infoboardDurationFormat;

		public OptionsDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;
			AutoClear = false;

			Settings s = app.Settings;
			addCheck("rotateview", () => s.RotateView, v => s.RotateView = v);
			addCheck("highdetail", () => s.HighDetail, v => s.HighDetail = v);
			addCheck("terrainshadows", () => s.TerrainShadows, v => s.TerrainShadows = v);
			addCheck("showtracks", () => s.ShowTracks, v => s.ShowTracks = v);
			addCheck("showwreckage", () => s.ShowWreckage, v => s.ShowWreckage = v);
			addCheck("animateteamcircles", () => s.AnimateTeamCircles, v => s.AnimateTeamCircles = v);
			addCheck("animategui", () => s.AnimateGui, v => s.AnimateGui = v);
			addCheck("rotateminimap", () => s.RotateMinimap, v => s.RotateMinimap = v);
			addCheck("minimaptargetting", () => s.MinimapTargetting, v => s.MinimapTargetting = v);
			addCheck("smoothscrolling", () => s.SmoothScrolling, v => s.SmoothScrolling = v);
			addCheck("showhud", () => s.ShowHud, v => s.ShowHud = v);
			addCheck("autospawn", () => s.AutoSpawn, v => s.AutoSpawn = v);
			addCheck("checkforupdates", () => s.CheckForUpdates, v => s.CheckForUpdates = v);
			// Fullscreen is the inverse of Windowed. Both the getter and the setter negate, so a
			// checked box means Windowed is false and the round trip stays consistent.
			addCheck("fullscreen", () => !app.Display.Windowed, v => app.Display.Windowed = !v);
			addCheck("verticalsync", () => app.Display.VerticalSync, v => app.Display.VerticalSync = v);

			viewStyle = (Button)GetTaggedGui("viewstyle");
			sfxVolume = (HorizontalScrollbar)GetTaggedGui("sfxvolume");
			musicVolume = (HorizontalScrollbar)GetTaggedGui("musicvolume");
			speechVolume = (HorizontalScrollbar)GetTaggedGui("speechvolume");
			infoboardDuration = (HorizontalScrollbar)GetTaggedGui("infoboardduration");
			sfxVolumeText = (Label)GetTaggedGui("sfxvolumetext");
			musicVolumeText = (Label)GetTaggedGui("musicvolumetext");
			speechVolumeText = (Label)GetTaggedGui("speechvolumetext");
			infoboardDurationText = (Label)GetTaggedGui("infoboarddurationtext");
			back = (Button)GetTaggedGui("back");

			// The initial texts are kept as format strings before updateTexts first overwrites
			// them. Read any later, they would no longer hold the {0} placeholder.
			viewStyleFormat = viewStyle.Text;
			sfxVolumeFormat = sfxVolumeText.Text;
			musicVolumeFormat = musicVolumeText.Text;
			speechVolumeFormat = speechVolumeText.Text;
			infoboardDurationFormat = infoboardDurationText.Text;

			// Volume settings run from 0 to 100 (see Constants.GetVolumeFactor).
			foreach (HorizontalScrollbar volume in new HorizontalScrollbar[] { sfxVolume, musicVolume, speechVolume })
			{
				// Only the three volume bars get their range here; the infoboard duration bar's
				// range is not set in this class.
				volume.MinValue = 0;
				volume.MaxValue = 100;
			}

			viewStyle.Clicked += onViewStyleClicked;
			sfxVolume.ValueChanged += onSfxVolumeChanged;
			musicVolume.ValueChanged += onMusicVolumeChanged;
			speechVolume.ValueChanged += onSpeechVolumeChanged;
			infoboardDuration.ValueChanged += onInfoboardDurationChanged;
			back.Clicked += onBackClicked;
		}

		/// <summary>
		/// The cast fails if the tagged control is not a CheckButton.
		/// </summary>
		void addCheck(string tag, Func<bool> get, Action<bool> set)
		{
			var option = new CheckOption((CheckButton)GetTaggedGui(tag), get, set);
			// The lambda captures this option, so each button writes only its own setting. If
			// assigning Selected in Pushed raises the event, it writes back the value just read,
			// which changes nothing.
			option.Button.SelectedChanged += (sender, e) => option.Set(option.Button.Selected);
			checks.Add(option);
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			// The settings can change elsewhere (the tutorial turns the HUD on), so the controls
			// are read from them each time the dialog opens.
			foreach (CheckOption option in checks)
			{
				option.Button.Selected = option.Get();
			}

			// If assigning Value raises ValueChanged, the handlers store the same value again and
			// refresh the texts.
			sfxVolume.Value = app.Settings.SfxVolume;
			musicVolume.Value = app.Settings.MusicVolume;
			speechVolume.Value = app.Settings.SpeechVolume;
			infoboardDuration.Value = app.Settings.InfoboardDuration;

			// Called explicitly because the view style has no control that holds its value; its
			// text comes only from Settings.
			updateTexts();
		}

		protected override void Draw(Controller con, StateMethodInvoker drawParent)
		{
			drawParent();
			base.Draw(con, drawParent);
		}

		protected override void Update(Controller con, StateMethodInvoker updateParent)
		{
			// A game beneath keeps running while the options are open.
			updateParent();
		}

		void updateTexts()
		{
			// For example, a format of "SFX: {0}" with SfxVolume 75 reads "SFX: 75".
			viewStyle.Text = string.Format(viewStyleFormat, app.Settings.ViewStyle);
			sfxVolumeText.Text = string.Format(sfxVolumeFormat, app.Settings.SfxVolume);
			musicVolumeText.Text = string.Format(musicVolumeFormat, app.Settings.MusicVolume);
			speechVolumeText.Text = string.Format(speechVolumeFormat, app.Settings.SpeechVolume);
			infoboardDurationText.Text = string.Format(infoboardDurationFormat, app.Settings.InfoboardDuration);
		}

		void onViewStyleClicked(object sender, EventArgs e)
		{
			// Steps to the next view style, wrapping after the last.
			var styles = (ViewStyle[])Enum.GetValues(typeof(ViewStyle));
			// With three styles and the last one current, index 2 gives (2 + 1) % 3 = 0, so the
			// first style comes next. A stored value that is not among the enum's values gives -1,
			// which also leads to the first style.
			int index = Array.IndexOf(styles, app.Settings.ViewStyle);
			app.Settings.ViewStyle = styles[(index + 1) % styles.Length];
			updateTexts();
		}

		void onSfxVolumeChanged(object sender, PropertyChangedEventArgs e)
		{
			// The setting is stored before updateTexts runs, so the label shows the new value.
			app.Settings.SfxVolume = sfxVolume.Value;
			updateTexts();
		}

		void onMusicVolumeChanged(object sender, PropertyChangedEventArgs e)
		{
			app.Settings.MusicVolume = musicVolume.Value;
			// The menu music is already playing, so it takes the new volume now; the game's
			// music reads the setting every update.
			if (app.Assets.MenuPlayList != null)
			{
				// GetVolumeFactor turns the 0 to 100 setting into the volume the playlist takes.
				app.Assets.MenuPlayList.Volume = Constants.GetVolumeFactor(app.Settings.MusicVolume);
			}
			updateTexts();
		}

		void onSpeechVolumeChanged(object sender, PropertyChangedEventArgs e)
		{
			app.Settings.SpeechVolume = speechVolume.Value;
			updateTexts();
		}

		void onInfoboardDurationChanged(object sender, PropertyChangedEventArgs e)
		{
			app.Settings.InfoboardDuration = infoboardDuration.Value;
			updateTexts();
		}

		void onBackClicked(object sender, EventArgs e)
		{
			// Nothing is saved on closing, since each change has already gone to Settings or the
			// display.
			app.Controller.PopState();
		}

		/// <summary>
		/// Lets Pushed and addCheck treat every boolean option the same way, whether it lives in
		/// Settings or on the display.
		/// </summary>
		class CheckOption
		{
			public readonly CheckButton Button;
			public readonly Func<bool> Get;
			public readonly Action<bool> Set;

			public CheckOption(CheckButton button, Func<bool> get, Action<bool> set)
			{
				Button = button;
				Get = get;
				Set = set;
			}
		}
	}
}
