namespace Pathos
{
    /// <summary>
    /// A ready-made player character: who they are, and the pet that comes along.
    /// </summary>
    public sealed class Hero : ManifestRecord
    {
        private Hero()
        {
        }
        private Hero(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public Gender Gender { get; internal set; }
        public Entity Entity { get; internal set; }
        public Special Special { get; internal set; }
        public Class Class { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Pet Pet { get; internal set; }

        /// <summary>
        /// Its own glyph, else the class avatar for its race and gender, else the entity's.
        /// </summary>
        public Glyph GetGlyph() => Glyph ?? Class?.GetAvatar(Entity?.Race, Gender)?.Glyph ?? Entity?.Glyph;
        public override string ToString() => Name;
    }
}
