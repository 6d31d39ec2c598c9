namespace Pathos
{
    /// <summary>
    /// A character's standing in one skill: the qualification reached and the rating points behind
    /// it.
    /// </summary>
    public sealed class Competency
    {
        internal Competency(Skill Skill, Qualification Qualification, int Rating)
        {
            this.Skill = Skill;
            this.Qualification = Qualification;
            this.Rating = Rating;
        }

        public Skill Skill { get; }
        public Qualification Qualification { get; private set; }
        public int Rating { get; private set; }

        /// <summary>
        /// Sets the qualification with the rating it starts at.
        /// </summary>
        internal void Set(Qualification Qualification) => Set(Qualification, Qualification?.Rating ?? Rating);
        internal void Set(Qualification Qualification, int Rating)
        {
            this.Qualification = Qualification;
            this.Rating = Rating;
        }

        public override string ToString() => $"{Skill} {Qualification} ({Rating})";
    }
}
