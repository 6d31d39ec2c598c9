/*
 * Builds the launch screen as a centred column of caption buttons, on layers that also hold the
 * quest query. Refresh keeps the quest caption and the Continue button current, and it runs
 * whenever the quest query hides and whenever the surface arranges. Play starts a new adventure
 * with the selected generation and the seed set by ChangeSeed, or opens the quest query when no
 * usable quest is selected. The update button stays collapsed until WriteUpdateMessage fills it
 * in.
 */
using System;

namespace Pathos
{
    /// <summary>
    /// The first surface: the chosen quest, play, settings and the update check's message line.
    /// </summary>
    internal sealed class LaunchSurface : ShellSurface
    {
        public LaunchSurface(Shell Shell)
            : base(Shell)
        {
            var Stack = Surface.NewVerticalStack();
            Layers.AddPanel(Stack);
            Stack.Alignment.Center();
            Stack.Padding.Set(20);

            // It starts with no text; Refresh sets it to the selected quest's name or to a prompt.
            this.QuestButton = NewCaptionButton(null, Inv.Colour.DarkSlateBlue, () => QuestQuery.Show());
            Stack.AddPanel(QuestButton);
            this.PlayButton = NewCaptionButton("PLAY", Inv.Colour.ForestGreen, Play);
            Stack.AddPanel(PlayButton);
            // Continue is shown only while a save exists, as decided in Refresh.
            this.ContinueButton = NewCaptionButton("CONTINUE", Inv.Colour.ForestGreen, () => Shell.ArenaSurface.QuickLoad());
            Stack.AddPanel(ContinueButton);
            Stack.AddPanel(NewCaptionButton("STUDIO", Inv.Colour.DarkSlateBlue, () => Shell.StudioSurface.Start()));
            Stack.AddPanel(NewCaptionButton("SETTINGS", Inv.Colour.DimGray, () => SettingsQuery.Show()));

            // The update check writes here; a tap asks for the offered update and checks again.
            this.UpdateButton = NewCaptionButton(null, Inv.Colour.DimGray, () =>
            {
                Shell.UpdateAnyway = true;
                Shell.CheckForUpdates();
            });
            Stack.AddPanel(UpdateButton);
            // Collapsed until WriteUpdateMessage shows it.
            UpdateButton.Visibility.Collapse();

            this.QuestQuery = new QuestQuery(Shell, Surface);
            Layers.AddPanel(QuestQuery);
            // Refreshing on hide makes the quest button show a quest just chosen in the query.
            QuestQuery.HideEvent += Refresh;

            // On each arrange the quest query is laid out again and the buttons are refreshed,
            // which also sets their first state.
            Surface.ArrangeEvent += () =>
            {
                QuestQuery.Arrange();
                Refresh();
            };
        }

        /// <summary>
        /// The dungeon seed for the next new game; null for a random one.
        /// </summary>
        public string SeedText { get; private set; }

        public void ChangeSeed()
        {
            // The input starts at the current seed, or empty when the seed is random.
            AskMessage(Q =>
            {
                Q.Text = "Dungeon seed (empty for a random dungeon)";
                Q.Input = SeedText ?? "";
                Q.AddLeftButton(Literal.CLOSE, Inv.Colour.DimGray).SingleTapEvent += Q.Hide;
                Q.AddRightButton(Literal.CONFIRM, Inv.Colour.ForestGreen).SingleTapEvent += () =>
                {
                    // Blank or whitespace-only input means a random dungeon (null), and any other
                    // input is trimmed: "  cave  " becomes "cave".
                    SeedText = string.IsNullOrWhiteSpace(Q.Input) ? null : Q.Input.Trim();
                    Q.Hide();
                };
            });
        }
        public void Diagnostics()
        {
            // Lists the version, runtime, data folder, window size and manifest counts, one per
            // line.
            ShowMessage("Diagnostics", string.Join(Environment.NewLine,
                "Version " + Shell.Game.Version,
                "Runtime " + Environment.Version,
                "Data folder " + Shell.Game.DataFolder,
                "Window " + Shell.Window.Width + " x " + Shell.Window.Height,
                "Manifest " + Shell.Manifest.Name + ": " + Shell.Manifest.Entities.List.Count + " entities, " + Shell.Manifest.Items.List.Count + " items"));
        }

        internal void WriteUpdateMessage(Inv.Colour BackgroundColour, Inv.Colour TextColour, string Text)
        {
            UpdateButton.Colour = BackgroundColour;
            UpdateButton.Text = Text.Trim();
            // Each call overwrites the colour and text of the previous message.
            UpdateButton.Visibility.Show();
        }

        /// <summary>
        /// This is null when the stored quest handle matches no generation.
        /// </summary>
        private Generation SelectedGeneration() => Shell.FindGeneration(Shell.Game.Settings.QuestHandle);
        private void Refresh()
        {
            QuestButton.Text = SelectedGeneration()?.Name ?? "CHOOSE A QUEST";
            // Continue is visible only when the arena reports a save.
            ContinueButton.Visibility.Set(Shell.ArenaSurface.HasSave());
        }
        private void Play()
        {
            var Generation = SelectedGeneration();

            // When no quest is selected or it cannot generate, the quest query opens instead of
            // starting a game.
            if (Generation == null || !Generation.IsGenerate())
                QuestQuery.Show();
            else
                Shell.NewAdventure(Generation, SeedText);
        }

        private readonly CaptionButton QuestButton;
        private readonly CaptionButton PlayButton;
        private readonly CaptionButton ContinueButton;
        private readonly CaptionButton UpdateButton;
        private readonly QuestQuery QuestQuery;
    }
}
