namespace Pathos
{
    /// <summary>
    /// A karma standing, reached when the karma score meets its threshold.
    /// </summary>
    public sealed class Standing : ManifestRecord
    {
        private Standing()
        {
        }
        private Standing(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public int Threshold { get; internal set; }
        /// <summary>
        /// Added to the difficulty of the creatures that appear near a character.
        /// </summary>
        public int SpawnModifier { get; internal set; }
        public Symptom Symptom { get; internal set; }

        public override string ToString() => Name;
    }
}
