namespace Pathos
{
    /// <summary>
    /// An ability score an action needs: the score must be above the minimum.
    /// </summary>
    public sealed class Requirement
    {
        public Requirement(Attribute Attribute, int MinimumScore)
        {
            this.Attribute = Attribute;
            this.MinimumScore = MinimumScore;
        }

        public Attribute Attribute { get; }
        public int MinimumScore { get; }

        public override string ToString() => $"{Attribute} {MinimumScore}";
    }
}
