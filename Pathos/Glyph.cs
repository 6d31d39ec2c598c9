namespace Pathos
{
    /// <summary>
    /// A named picture; the theme draws it by name.
    /// </summary>
    public sealed class Glyph : ManifestRecord
    {
        private Glyph()
        {
        }
        private Glyph(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }

        public override string ToString() => Name;
    }
}
