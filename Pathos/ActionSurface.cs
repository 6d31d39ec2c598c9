namespace Pathos
{
    /// <summary>
    /// A surface with a board: the arena or the studio.
    /// </summary>
    internal abstract class ActionSurface : ShellSurface
    {
        protected ActionSurface(Shell Shell)
            : base(Shell)
        {
        }

        public abstract BoardPanel BoardPanel { get; }

        /// <summary>
        /// Quitting (when not Immediate, after a confirmation) saves and returns to the launch surface.
        /// </summary>
        public void AskQuit(bool Immediate)
        {
            if (Immediate)
                Quit();
            else
                AskMessage(Q =>
                {
                    Q.Text = "Save and quit?";
                    Q.AddLeftButton(Literal.CLOSE, Inv.Colour.DimGray).SingleTapEvent += Q.Hide;
                    Q.AddRightButton(Literal.CONFIRM, Inv.Colour.DarkRed).SingleTapEvent += () =>
                    {
                        Q.Hide();
                        Quit();
                    };
                });
        }

        protected abstract void Save();

        private void Quit()
        {
            Save();
            Shell.LaunchSurface.Show();
        }
    }
}
