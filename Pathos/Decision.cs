namespace Pathos
{
    /// <summary>
    /// The command a character has chosen and not yet carried out; the engine takes it when the
    /// character is next free to act.
    /// </summary>
    public sealed class Decision
    {
        internal Decision()
        {
        }

        /// <summary>
        /// True while a chosen command waits to be carried out.
        /// </summary>
        public bool HasCommand => Command != null;

        public void Cancel() => Command = null;
        internal void Set(Command Command) => this.Command = Command;
        public void Attack(Direction Direction) => Command = new AttackCommand(Direction);
        public void Dismount(Direction Direction) => Command = new DismountCommand(Direction);
        public void Expel() => Command = new ExpelCommand();
        public void Hide() => Command = new HideCommand();
        public void Reveal() => Command = new RevealCommand();
        public void Pray() => Command = new PrayCommand();

        /// <summary>
        /// Hands over the chosen command once.
        /// </summary>
        internal Command GetCommand()
        {
            var Result = Command;
            Command = null;
            return Result;
        }

        public override string ToString() => Command?.GetType().Name ?? "";

        private Command Command;
    }
}
