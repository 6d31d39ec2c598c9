using System.IO;

namespace Pathos
{
    /// <summary>
    /// The surface where the adventure is played, on the stage.
    /// </summary>
    internal sealed class ArenaSurface : ActionSurface
    {
        public ArenaSurface(Shell Shell)
            : base(Shell)
        {
            this.StagePanel = new StagePanel(Shell, Surface);
            Layers.AddPanel(StagePanel);
        }

        public StagePanel StagePanel { get; }
        public override BoardPanel BoardPanel => StagePanel.BoardPanel;

        public void Start(Player Player, string Introduction)
        {
            Show();
            StagePanel.Start(Player, Introduction);
        }
        /// <summary>
        /// Writes the adventure as text to quicksave.txt in the data folder.
        /// </summary>
        public void QuickSave()
        {
            Save();
        }
        /// <summary>
        /// Plays on from the adventure saved in quicksave.txt (by quick save or save and quit), as it was then.
        /// </summary>
        public void QuickLoad()
        {
            var Text = Shell.Game.LoadText(QuickSaveName);

            if (Text != null)
                Shell.LoadAdventure(Text);
            else
                ShowMessage("QUICK LOAD", "There is no quick save.");
        }
        public bool HasSave() => File.Exists(Path.Combine(Shell.Game.DataFolder, QuickSaveName));
        /// <summary>
        /// The master console: the adventure's seed, turn and the player's whereabouts.
        /// </summary>
        public void ActionConsole()
        {
            var Adventure = Shell.Engine.Adventure;
            var Actor = StagePanel.Player?.Prime;

            ShowMessage(Literal.MASTER_TAG + " CONSOLE", "Seed " + Adventure.Seed + System.Environment.NewLine + "Turn " + Adventure.Clock.GetTurns() + System.Environment.NewLine + Actor?.FormatLocation());
        }

        protected override void Save()
        {
            var Writer = new StringWriter();
            new SyntaxWriter(new Inv.Syntax.Writer(Writer), Shell.Manifest).WriteAdventure(Shell.Engine.Adventure);

            Shell.Game.SaveText(QuickSaveName, Writer.ToString());
        }
        protected override void Keystroke(Inv.Keystroke Keystroke)
        {
            StagePanel.Keystroke(Keystroke);
        }

        private const string QuickSaveName = "quicksave.txt";
    }
}
