using System;
using Halfling;
using Halfling.Application;
using Halfling.Gui;
using Halfling.Serialization;
using Halfling.TreeData;
using TankyTank.Game;
using TankyTank.Modes;

namespace TankyTank.Gui
{
	/// <summary>
	/// Lists the scenarios, marking those already completed, and starts the chosen one; after it
	/// the game returns here.
	/// </summary>
	class ScenarioDialog : AutoMenu
	{
		App app;
		ScenarioDef[] scenarios = new ScenarioDef[0];

		ListBox list;
		Label description;
		Button start;
		Button back;

		INode itemNode;

		// Item text formats, {0} = scenario name.
		[Serial] string itemFormat;
		[Serial] string completedItemFormat;

		public ScenarioDialog(App app, INode node)
			: base(app.Serializer, node, app.Display, app.GuiRenderer)
		{
			this.app = app;
			VolumeController = app.Settings;

			list = (ListBox)GetTaggedGui("scenarios");
			description = (Label)GetTaggedGui("description");
			start = (Button)GetTaggedGui("start");
			back = (Button)GetTaggedGui("back");
			itemNode = GetTaggedNode("scenarios").FindAtPath("Item");

			list.SelectedChildrenChanged += onSelectionChanged;
			start.Clicked += onStartClicked;
			back.Clicked += onBackClicked;
		}

		protected override void Pushed(Controller con)
		{
			base.Pushed(con);

			// Read again each time, so scenarios completed since the last visit show as done.
			scenarios = ModeLoader.GetScenarioDefs(app.Serializer, new AbsolutePath(Constants.ScenariosFolder));

			list.Clear();
			foreach (ScenarioDef def in scenarios)
			{
				var item = (ListButton)DeserializeGui(app.Serializer, itemNode);
				bool completed = app.Settings.CompletedScenarios.Contains(def.Name);
				item.Text = string.Format(completed ? completedItemFormat : itemFormat, def.Name);
				list.Add(item);
			}

			if (list.Count > 0)
			{
				list.SetSelected(list[0], true);
			}

			showSelected();

			// Coming back from a scenario, the menu music starts again.
			app.PlayMenuMusic();
		}

		ScenarioDef selected()
		{
			if (list.SelectedChildren.Count == 0)
			{
				return null;
			}

			return scenarios[list.IndexOf(list.SelectedChildren[0])];
		}

		void showSelected()
		{
			ScenarioDef def = selected();
			description.Text = def != null ? def.Description : "";
			start.Enabled = def != null;
		}

		void onSelectionChanged(object sender, PropertyChangedEventArgs e)
		{
			showSelected();
		}

		void onStartClicked(object sender, EventArgs e)
		{
			ScenarioDef def = selected();

			if (def != null)
			{
				Starter.HostSingleplayerScenario(app, def, app.SetScenarioEndState);
			}
		}

		void onBackClicked(object sender, EventArgs e)
		{
			app.Controller.SetState(app.Assets.MainMenu);
		}
	}
}
