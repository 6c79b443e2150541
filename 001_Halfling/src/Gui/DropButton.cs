/*
 * A drop button bound to Control, with a serialisable settings class. The settings combine base
 * button settings, the dropper's size, and a sprite for each of the four button states (none,
 * over, down, disabled), with separate show and hide sprites. A lazily built shared Default
 * supplies settings when callers give none.
 */
using System.Drawing;
using Halfling.Graphics;
using Halfling.Geometry.Dim2;
using Halfling.Serialization;

namespace Halfling.Gui
{
	/// <summary>
	/// Non-generic form that fixes the generic DropButton's type argument to Control and only
	/// passes its constructor arguments to the base class.
	/// </summary>
	public class DropButton : DropButton<Control>
	{
		public DropButton(Display dis) : base(dis) {}

		public DropButton(Display dis, DropButtonSettings settings) : base(dis, settings) {}

		[AutoSerializable(), DeserializeOnce()]
		public class DropButtonSettings
		{
			[Serial]
			public ButtonSettings ButtonSettings;

			[Serial]
			public Size DropperSize;

			[Serial]
			public Sprite StateNoneShowSprite;

			[Serial]
			public Sprite StateOverShowSprite;

			[Serial]
			public Sprite StateDownShowSprite;

			[Serial]
			public Sprite StateDisabledShowSprite;

			[Serial]
			public Sprite StateNoneHideSprite;

			[Serial]
			public Sprite StateOverHideSprite;

			[Serial]
			public Sprite StateDownHideSprite;

			[Serial]
			public Sprite StateDisabledHideSprite;

			/// <summary>
			/// Backing store for Default; it stays null until Default is first read.
			/// </summary>
			private static DropButtonSettings _default;
			public static DropButtonSettings Default
			{
				get
				{
					// Built on first read and then reused, so every caller gets the same instance
					// and changing its fields affects all later users of Default.
					if (_default == null)
					{
						// The dropper is 24 by 24. All eight show and hide state sprites start as
						// null. The base button settings come from Button.ButtonSettings.Default.
						_default = new DropButtonSettings
						           	{
						           		ButtonSettings = Button.ButtonSettings.Default,
						           		DropperSize = new Size(24, 24),
						           		StateNoneShowSprite = null,
						           		StateOverShowSprite = null,
						           		StateDownShowSprite = null,
						           		StateDisabledShowSprite= null,
                                   		StateNoneHideSprite= null,
                                   		StateOverHideSprite= null,
                                   		StateDownHideSprite= null,
                                   		StateDisabledHideSprite= null
						           	};
					}
					return _default;
				}
			}
		}
	}
}
