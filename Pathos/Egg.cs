namespace Pathos
{
    /// <summary>
    /// An egg kind: who lays it and what hatches from it; the element can hatch it early.
    /// </summary>
    public sealed class Egg : ManifestRecord
    {
        private Egg()
        {
        }
        private Egg(int Index) : base(Index)
        {
        }

        /// <summary>
        /// Null names the egg after its layer.
        /// </summary>
        public string Name { get; internal set; }
        public Entity Layer { get; internal set; }
        public Entity Hatchling { get; internal set; }
        public Element Element { get; internal set; }

        public override string ToString() => Name ?? Layer?.Name;
    }
}
