/*
 * Holds the jumping property, requirement, sonic and nutrition cost, which read as null and zero
 * until Set runs. Set writes all four in one call after Manifest.CheckFinal, so it throws once the
 * owning manifest has been made final.
 */
namespace Pathos
{
    public sealed class ManifestJumping
    {
        private ManifestJumping()
        {
        }
        private ManifestJumping(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Property Property { get; private set; }
        public Requirement Requirement { get; private set; }
        public Sonic Sonic { get; private set; }
        public int NutritionCost { get; private set; }

        public void Set(Property Property, Requirement Requirement, Sonic Sonic, int NutritionCost)
        {
            Manifest.CheckFinal();

            this.Property = Property;
            this.Requirement = Requirement;
            this.Sonic = Sonic;
            this.NutritionCost = NutritionCost;
        }

        private readonly Manifest Manifest;
    }
}
