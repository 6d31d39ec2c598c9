namespace Pathos
{
    /// <summary>
    /// A leader, which may be absent, and the allies that follow it.
    /// </summary>
    public sealed class Party
    {
        internal Party(Character Leader)
        {
            this.AllyList = new Inv.DistinctList<Ally>();
            SetLeader(Leader);

            if (Leader != null)
                Leader.Party = this;
        }

        public Character Leader { get; private set; }
        public bool IsEmpty => Leader == null && AllyList.Count == 0;

        public IEnumerable<Ally> GetAllies() => AllyList;
        public int GetAllyCount() => AllyList.Count;
        public Ally GetAlly(Character Character) => AllyList.Find(A => A.Character == Character);
        /// <summary>
        /// Clock.Zero means loyal forever, as for the leader or a character not in the party.
        /// </summary>
        public Clock GetLoyalty(Character Character) => GetAlly(Character)?.Loyalty ?? Clock.Zero;

        internal void SetLeader(Character Leader) => this.Leader = Leader;
        internal Ally AddAlly(Character Character) => AddAlly(Character, Clock.Zero, Delay.Zero, Tactic.Indiscriminate);
        /// <summary>
        /// The ally stays loyal for Duration from the Loyalty clock; a zero Loyalty is forever.
        /// </summary>
        internal Ally AddAlly(Character Character, Clock Loyalty, Delay Duration, Tactic Tactic)
        {
            var Result = GetAlly(Character);

            if (Result == null)
            {
                Result = new Ally(Character, Tactic);
                AllyList.Add(Result);
            }

            Result.SetLoyalty(Loyalty, Duration);
            Character.Party = this;

            return Result;
        }
        internal void RemoveAlly(Character Character)
        {
            AllyList.RemoveAll(A => A.Character == Character);

            if (Character.Party == this)
                Character.Party = null;
        }

        public override string ToString() => $"{Leader} + {AllyList.Count}";

        private readonly Inv.DistinctList<Ally> AllyList;
    }
}
