namespace Pathos
{
    public sealed partial class Character
    {
        public Slayer Slayer { get; }
        /// <summary>
        /// Compared between characters to tell the same sex.
        /// </summary>
        public bool Male => string.Equals(Gender?.Name, "male", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// The talents the character has acquired.
        /// </summary>
        internal PropertySet Property => AcquiredTalentSet;

        internal bool IsKindOf(Kind Kind) => Kind != null && GetEntity()?.Kind == Kind;
        /// <summary>
        /// Skills that need reading are closed to an illiterate character.
        /// </summary>
        internal bool CanUseSkill(Skill Skill) => !(Skill.IlliteracyBlocked && IsIlliterate());
        /// <summary>
        /// Everything the character owns, worn or carried.
        /// </summary>
        internal IEnumerable<Asset> GetHordeAssets() => Inventory.GetOwnedAssets();
    }
}
