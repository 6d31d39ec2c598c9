namespace Pathos
{
    /// <summary>
    /// A band of one kind that can lie in ambush in a section whose difficulty is at least the
    /// minimum and, when there is one, at most the maximum.
    /// </summary>
    internal sealed class OpusOccupy
    {
        public OpusOccupy(string Name, Kind Kind, int MinimumDifficulty, int? MaximumDifficulty = null)
        {
            this.Name = Name;
            this.Kind = Kind;
            this.MinimumDifficulty = MinimumDifficulty;
            this.MaximumDifficulty = MaximumDifficulty;
        }

        public string Name { get; }
        public Kind Kind { get; }
        public int MinimumDifficulty { get; }
        public int? MaximumDifficulty { get; }

        public override string ToString() => Name;
    }
}
