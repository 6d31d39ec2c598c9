namespace Pathos
{
    /// <summary>
    /// A passage kind, such as stairs or a ladder, and the way it is travelled.
    /// </summary>
    public sealed class Portal : ManifestRecord
    {
        private Portal()
        {
        }
        private Portal(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Material Material { get; internal set; }
        public Sonic Sonic { get; internal set; }
        public Traversal Traversal { get; internal set; }

        public override string ToString() => Name;
    }
}
