namespace Pathos
{
    /// <summary>
    /// A damage and resistance kind, such as fire or cold.
    /// </summary>
    public sealed class Element : ManifestRecord
    {
        private Element()
        {
        }
        private Element(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Glyph Glyph { get; internal set; }
        /// <summary>
        /// Damage of this element destroys what it hits, whatever its weaknesses.
        /// </summary>
        public bool Destruction { get; internal set; }

        public override string ToString() => Name;
    }
}
