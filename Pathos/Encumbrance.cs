namespace Pathos
{
    /// <summary>
    /// A load step; the index counts the steps above unburdened.
    /// </summary>
    public sealed class Encumbrance : ManifestRecord
    {
        private Encumbrance()
        {
        }
        private Encumbrance(int Index) : base(Index)
        {
            Maximum = Weight.Zero;
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Glyph Glyph { get; internal set; }
        /// <summary>
        /// The most a single load may weigh at this step.
        /// </summary>
        public Weight Maximum { get; internal set; }
        public bool Offbalanced { get; internal set; }
        public bool NutritionConsumption { get; internal set; }

        public override string ToString() => Name;
    }
}
