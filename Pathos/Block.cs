namespace Pathos
{
    /// <summary>
    /// A boulder kind; a prison block can hold a creature inside.
    /// </summary>
    public sealed class Block : ManifestRecord
    {
        private Block()
        {
        }
        private Block(int Index) : base(Index)
        {
            Weight = Weight.Zero;
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Material Material { get; internal set; }
        public Size Size { get; internal set; }
        public Weight Weight { get; internal set; }
        public Sonic MoveSonic { get; internal set; }
        public Dice DamageDice { get; internal set; }
        public Element DamageElement { get; internal set; }
        public Prison Prison { get; internal set; }
        public IReadOnlyList<Element> Weaknesses { get; internal set; } = Array.Empty<Element>();

        public override string ToString() => Name;
    }

    /// <summary>
    /// Marks a block (such as a statue) that can hold a creature inside.
    /// </summary>
    public sealed class Prison
    {
        internal Prison()
        {
        }
    }
}
