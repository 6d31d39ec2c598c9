namespace Pathos
{
    /// <summary>
    /// What things are made of; the element is how the material hurts, the weaknesses what
    /// destroys it.
    /// </summary>
    public sealed class Material : ManifestRecord
    {
        private Material()
        {
        }
        private Material(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public Element Element { get; internal set; }
        public IReadOnlyList<Element> Weaknesses { get; internal set; } = Array.Empty<Element>();

        public override string ToString() => Name;
    }
}
