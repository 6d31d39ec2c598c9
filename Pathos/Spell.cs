namespace Pathos
{
    /// <summary>
    /// A castable spell; what it does depends on the caster's qualification in its school.
    /// </summary>
    public sealed class Spell : ManifestRecord
    {
        private Spell()
        {
        }
        private Spell(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Glyph Glyph { get; internal set; }
        public School School { get; internal set; }
        public int Level { get; internal set; }
        public int Mana { get; internal set; }

        /// <summary>
        /// The adept of the highest qualification reached; an adept without a qualification
        /// serves the unqualified, and the first adept is the fallback.
        /// </summary>
        public Adept GetAdept(Qualification Qualification) => AdeptList.LastOrDefault(A => A.Qualification == null || (Qualification != null && A.Qualification.Rating <= Qualification.Rating)) ?? AdeptList.FirstOrDefault();
        public override string ToString() => Name;

        internal Inv.DistinctList<Adept> AdeptList { get; } = new Inv.DistinctList<Adept>();
    }

    /// <summary>
    /// How a spell is cast and what it does at a qualification.
    /// </summary>
    public sealed class Adept
    {
        public Qualification Qualification { get; }
        public Cast Cast { get; }
        public Apply Apply { get; }
    }

    public sealed class School : ManifestRecord
    {
        private School()
        {
        }
        private School(int Index) : base(Index)
        {
        }

        public string Name { get; internal set; }
        public Skill Skill { get; internal set; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A spell a character knows, and how well.
    /// </summary>
    public sealed class Mastery
    {
        internal Mastery(Spell Spell, int Level)
        {
            this.Spell = Spell;
            this.Level = Level;
        }

        public Spell Spell { get; }
        public int Level { get; internal set; }

        public override string ToString() => $"{Spell} {Level}";
    }
}
