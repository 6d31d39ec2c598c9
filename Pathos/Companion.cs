namespace Pathos
{
    /// <summary>
    /// A kind of companion a hero may start with.
    /// </summary>
    public sealed class Companion : ManifestRecord
    {
        private Companion()
        {
        }
        private Companion(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }

        public override string ToString() => Name;
    }
}
