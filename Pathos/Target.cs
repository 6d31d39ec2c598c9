namespace Pathos
{
    /// <summary>
    /// What an actor is set on doing over several turns: resting, searching, waiting or
    /// travelling, and the character or square it has in its sights.
    /// </summary>
    public sealed class Target
    {
        internal Target(Actor Actor)
        {
            this.Actor = Actor;
        }

        public Actor Actor { get; }
        public Character Character { get; internal set; }
        public Square Square { get; internal set; }
        public Class Class => Actor.Character?.Class;
        public int RestTurns { get; internal set; }
        public int SearchTurns { get; internal set; }
        public int WaitTurns { get; internal set; }
        public bool Resting => RestTurns > 0;
        public bool Travelling { get; internal set; }

        /// <summary>
        /// Stops whatever runs over several turns.
        /// </summary>
        public void Interrupt()
        {
            RestTurns = 0;
            SearchTurns = 0;
            WaitTurns = 0;
            Travelling = false;
        }
        /// <summary>
        /// Interrupts and lets go of the targeted character.
        /// </summary>
        public void Cancel()
        {
            Interrupt();
            Character = null;
            Square = null;
        }
        public void Clear() => Cancel();

        public override string ToString() => $"{Character}";
    }
}
