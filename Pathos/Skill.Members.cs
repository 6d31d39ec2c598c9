namespace Pathos
{
    public sealed partial class Skill
    {
        /// <summary>
        /// Whether the skill may be picked when a skill is gained at random.
        /// </summary>
        public bool Selectable { get; internal set; } = true;

        public bool CanBeSelected() => Selectable;
    }
}
