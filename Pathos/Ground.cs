namespace Pathos
{
    /// <summary>
    /// A floor kind; Sunken and Slippery stay null for ordinary ground.
    /// </summary>
    public sealed class Ground : ManifestRecord
    {
        private Ground()
        {
        }
        private Ground(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Glyph Glyph { get; internal set; }
        /// <summary>
        /// What the ground is made of, such as water or lava.
        /// </summary>
        public Material Substance { get; internal set; }
        /// <summary>
        /// The terrain creatures need to be placed here; null for ordinary ground.
        /// </summary>
        public Material Terrain { get; internal set; }
        /// <summary>
        /// Zero means the ground does not change speed.
        /// </summary>
        public float SpeedMultiplier { get; internal set; }
        /// <summary>
        /// The boulder kind made from this ground.
        /// </summary>
        public Block Block { get; internal set; }
        public Sunken Sunken { get; internal set; }
        public Slippery Slippery { get; internal set; }
        public IReadOnlyList<Reaction> Reactions => ReactionList;

        public bool IsSunken() => Sunken != null;
        public override string ToString() => Name;

        internal Inv.DistinctList<Reaction> ReactionList { get; } = new Inv.DistinctList<Reaction>();
    }

    /// <summary>
    /// Deep ground that creatures wade or swim in.
    /// </summary>
    public sealed class Sunken
    {
        internal Sunken(Skill Skill)
        {
            this.Skill = Skill;
            this.DropApply = new Apply();
        }

        public Skill Skill { get; }
        public Sonic Sonic { get; internal set; }
        /// <summary>
        /// Applied to whoever enters, and to whatever is dropped in.
        /// </summary>
        public Apply EnterApply { get; } = new Apply();
        public Apply DropApply { get; }
    }

    /// <summary>
    /// Ground that those walking with the anatomy may slip on, tested against the attribute.
    /// </summary>
    public sealed class Slippery
    {
        internal Slippery(Anatomy Anatomy, Attribute Attribute, Sonic Sonic)
        {
            this.Anatomy = Anatomy;
            this.Attribute = Attribute;
            this.Sonic = Sonic;
        }

        public Anatomy Anatomy { get; }
        public Attribute Attribute { get; }
        public Sonic Sonic { get; }
    }
}
