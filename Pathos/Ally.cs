namespace Pathos
{
    /// <summary>
    /// A party member, loyal from the Loyalty clock for Duration; a zero Loyalty is forever.
    /// </summary>
    public sealed class Ally
    {
        internal Ally(Character Character, Tactic Tactic)
        {
            this.Character = Character;
            this.Tactic = Tactic;
        }

        public Character Character { get; }
        public Clock Loyalty { get; private set; }
        public Delay Duration { get; private set; }
        public Tactic Tactic { get; }

        /// <summary>
        /// On a map and alive.
        /// </summary>
        public bool IsActive() => Character.Square != null && !Character.Deceased;
        public bool IsForeverLoyal() => Loyalty == Clock.Zero;
        public bool IsExpired(Clock Clock) => !IsForeverLoyal() && Clock > Loyalty + Duration;

        internal void SetLoyalty(Clock Loyalty, Delay Duration)
        {
            this.Loyalty = Loyalty;
            this.Duration = Duration;
        }

        public override string ToString() => $"{Character} ({Tactic})";
    }
}
