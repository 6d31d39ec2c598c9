namespace Pathos
{
    /// <summary>
    /// Blessed, uncursed or cursed: Factor is positive, zero or negative.
    /// </summary>
    public sealed class Sanctity : ManifestRecord
    {
        private Sanctity()
        {
        }
        private Sanctity(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public string Code { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public int Factor { get; internal set; }
        /// <summary>
        /// How often the sanctity is given to generated items.
        /// </summary>
        public int Frequency { get; internal set; }
        public bool IsMundane => Factor == 0;
        public bool IsPositive => Factor > 0;
        public bool IsNegative => Factor < 0;

        public override string ToString() => Name;
    }
}
