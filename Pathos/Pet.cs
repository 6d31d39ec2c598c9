namespace Pathos
{
    /// <summary>
    /// The companion a hero starts with, hatched from EggItem when one is given.
    /// </summary>
    public sealed class Pet
    {
        internal Pet()
        {
        }

        public string Name { get; internal set; }
        public Gender Gender { get; internal set; }
        public Entity Entity { get; internal set; }
        public Glyph CustomGlyph { get; internal set; }
        public Item EggItem { get; internal set; }

        public override string ToString() => Name;
    }
}
