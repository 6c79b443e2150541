using Halfling.Gui;
using Halfling.TreeData;
using TankyTank.Game;

namespace TankyTank.Gui
{
	/// <summary>
	/// In-game box listing the powerups on the user's tank with the seconds each has left. Each
	/// label's initial text is a format string with the seconds as {0}.
	/// </summary>
	class PowerupBox : AutoMenu
	{
		Label speedy;
		Label invisible;
		Label powerful;
		Label armored;

		string speedyFormat;
		string invisibleFormat;
		string powerfulFormat;
		string armoredFormat;

		public PowerupBox(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			VolumeController = app.Settings;
			AutoClear = false;

			speedy = (Label)GetTaggedGui("speedy");
			invisible = (Label)GetTaggedGui("invisible");
			powerful = (Label)GetTaggedGui("powerful");
			armored = (Label)GetTaggedGui("armored");

			speedyFormat = speedy.Text;
			invisibleFormat = invisible.Text;
			powerfulFormat = powerful.Text;
			armoredFormat = armored.Text;
		}

		/// <summary>
		/// Takes the frame numbers until which each powerup lasts; a powerup is shown while its
		/// frame is after game.Frame. The box is hidden when none is active.
		/// </summary>
		public void SetPowerupStatus(ClientGame game, int speedyUntil, int invisibleUntil, int powerfulUntil, int armoredUntil)
		{
			int frame = game.Frame;
			int perSecond = game.Rules.General.UpdatesPerSecond;

			bool any = setStatus(speedy, speedyFormat, speedyUntil, frame, perSecond);
			any |= setStatus(invisible, invisibleFormat, invisibleUntil, frame, perSecond);
			any |= setStatus(powerful, powerfulFormat, powerfulUntil, frame, perSecond);
			any |= setStatus(armored, armoredFormat, armoredUntil, frame, perSecond);

			((Control)Root).Visible = any;
		}

		static bool setStatus(Label label, string format, int until, int frame, int perSecond)
		{
			// Compared as a difference so int.MinValue (never applied) stays inactive.
			long left = (long)until - frame;
			bool active = left > 0;
			label.Visible = active;
			if (active)
			{
				// Rounded up, so the last partial second still reads 1.
				string text = string.Format(format, (left + perSecond - 1) / perSecond);
				if (label.Text != text)
					label.Text = text;
			}
			return active;
		}
	}
}
