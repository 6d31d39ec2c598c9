namespace Pathos
{
    /// <summary>
    /// A spill kind, such as fire or acid, that affects whoever steps into it.
    /// </summary>
    public sealed class Volatile : ManifestRecord
    {
        private Volatile()
        {
        }
        private Volatile(int Index) : base(Index)
        {
            Apply = new Apply();
        }

        public string Name { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public Glyph ActiveGlyph { get; internal set; }
        /// <summary>
        /// The glyphs of the spill while it lies still; one is chosen for each spill.
        /// </summary>
        public IReadOnlyList<Glyph> HoldGlyphs { get; internal set; } = Array.Empty<Glyph>();
        public Apply Apply { get; }

        public override string ToString() => Name;
    }
}
