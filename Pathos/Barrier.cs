namespace Pathos
{
    /// <summary>
    /// A wall kind, with one glyph for each wall segment.
    /// </summary>
    public sealed class Barrier : ManifestRecord
    {
        private Barrier()
        {
        }
        private Barrier(int Index) : base(Index)
        {
            SegmentArray = new Inv.EnumArray<WallSegment, Glyph>();
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Material Material { get; internal set; }
        /// <summary>
        /// The ground left behind when the wall is removed.
        /// </summary>
        public Ground Underlay { get; internal set; }
        public Sonic CreateSonic { get; internal set; }
        public bool Opaque { get; internal set; }
        /// <summary>
        /// Uniform barriers (such as trees) look the same whatever their neighbours.
        /// </summary>
        public bool IsUniform { get; internal set; }
        public IReadOnlyList<Reaction> Reactions => ReactionList;

        public Glyph GetSegment(WallSegment Segment) => SegmentArray[Segment];
        public override string ToString() => Name;

        internal Inv.EnumArray<WallSegment, Glyph> SegmentArray { get; }
        internal Inv.DistinctList<Reaction> ReactionList { get; } = new Inv.DistinctList<Reaction>();
    }
}
