namespace Pathos
{
    /// <summary>
    /// A hunger state reached when nutrition falls to its threshold, with its penalties.
    /// </summary>
    public sealed class Appetite : ManifestRecord
    {
        private Appetite()
        {
        }
        private Appetite(int Index) : base(Index)
        {
            PriceMultiplier = 1;
        }

        public string Name { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public Inv.Colour Colour { get; internal set; }
        public int Threshold { get; internal set; }
        /// <summary>
        /// Entering this appetite interrupts what the character is doing.
        /// </summary>
        public bool Interrupt { get; internal set; }
        public bool UnableAtWill { get; internal set; }
        /// <summary>
        /// Zero keeps the usual recovery rate.
        /// </summary>
        public int RecoveryRateOverride { get; internal set; }
        public int PriceMultiplier { get; internal set; }
        public float SpeedModifier { get; internal set; }
        public int StrengthModifier { get; internal set; }
        public Symptom Symptom { get; internal set; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A character's nutrition score and the appetite it has reached.
    /// </summary>
    public sealed class Nutrition
    {
        internal Nutrition()
        {
        }

        public Appetite Appetite { get; private set; }
        public int Score { get; private set; }

        internal void Set(Appetite Appetite, int Score)
        {
            this.Appetite = Appetite;
            this.Score = Score;
        }
        internal void Assign(Nutrition Nutrition) => Set(Nutrition.Appetite, Nutrition.Score);
    }
}
