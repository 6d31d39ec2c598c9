namespace Pathos
{
    /// <summary>
    /// An item quality: unique and indestructible items, and the range of enchantment.
    /// </summary>
    public sealed class Grade : ManifestRecord
    {
        private Grade()
        {
        }
        private Grade(int Index) : base(Index)
        {
            MinimumEnchantment = Modifier.Zero;
            MaximumEnchantment = Modifier.Zero;
        }

        public string Name { get; internal set; }
        public bool Unique { get; internal set; }
        public bool Indestructible { get; internal set; }
        public Modifier MinimumEnchantment { get; internal set; }
        public Modifier MaximumEnchantment { get; internal set; }

        public override string ToString() => Name;
    }
}
