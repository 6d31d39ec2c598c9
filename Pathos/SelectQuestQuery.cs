/*
 * Shows a modal picker of quest generations over a shaded backdrop. On every show it clears the
 * stack and rebuilds one button per generation, leaving out master-mode generations unless the
 * shell is in master mode. Tapping a button stores its handle in the game settings, saves them and
 * hides the query. The wrapper's own ShowEvent fires only after the buttons exist.
 */
using System;
using System.Collections.Generic;
using Inv;

namespace Pathos
{
	internal sealed class SelectQuestQuery : Panel<CustomQuery>
	{
		public SelectQuestQuery(Shell Shell, Surface Surface)
		{
			this.Shell = Shell;
			this.Base = new CustomQuery(Surface);
			this.Base.ShadeColour = Theme.ShadeBrush;

			Panel = new CustomPanel(Surface);
			this.Base.Content = Panel;
			Panel.Background.Colour = Theme.SettingsShade;
			Panel.Alignment.CenterStretch();
			Panel.Size.SetMinimum(Math.Min(360, Shell.Window.Width), Math.Min(360, Shell.Window.Height));

			// Windows under 600 wide and taller than wide scroll and stack vertically, others
			// horizontally; button margins follow, putting the gap below or right of each button.
			var IsVertical = ((Surface.Window.Width < 600) && (Surface.Window.Width < Surface.Window.Height));

			var Scroll = IsVertical ? Surface.NewVerticalScroll() : Surface.NewHorizontalScroll();
			Panel.Content = Scroll;

			var Stack = IsVertical ? Surface.NewVerticalStack() : Surface.NewHorizontalStack();
			Scroll.Content = Stack;
			Stack.Padding.Set(15);
			Stack.Alignment.Center();

			this.Base.ShowEvent += () =>
			{
				var QuestButtonList = new DistinctList<QuestButton>();
				Stack.RemovePanels();

				foreach (var Generation in Shell.GetGenerations())
				{
					if (!Generation.RequiresMasterMode || Shell.IsMasterMode)
					{
						var Button = new QuestButton(Shell, Surface, Generation);
						Stack.AddPanel(Button);
						Button.Background.Colour = Shell.GetBackgroundColour();
						Button.Margin.Set(0, 0, IsVertical ? 0 : 10, IsVertical ? 10 : 0);
						Button.SingleTapEvent += () =>
						{
							Shell.Game.Settings.QuestHandle = Generation.Handle;
							Shell.SaveSettings();
							this.Base.Hide();
						};
						Button.Refresh();
						QuestButtonList.Add(Button);
					}
				}

				if (ShowEvent != null)
					ShowEvent();
			};

			this.Base.HideEvent += () =>
			{
				if (HideEvent != null)
					HideEvent();
			};
		}

		public bool IsVisible
		{
			get { return Base.IsVisible; }
			set { Base.IsVisible = value; }
		}

		public event Action ShowEvent;
		public event Action HideEvent;

		public void Show()
		{
			Base.Show();
		}

		public void Hide()
		{
			Base.Hide();
		}

		private readonly Shell Shell;
		private readonly CustomPanel Panel;
	}
}
