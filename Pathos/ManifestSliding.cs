/*
 * Holds the sliding anatomy, requirement, sonic and nutrition cost, which read as null and zero
 * until Set runs. Set replaces all four at once after Manifest.CheckFinal, so it throws once the
 * owning manifest is final.
 */
namespace Pathos
{
    public sealed class ManifestSliding
    {
        private ManifestSliding()
        {
        }
        private ManifestSliding(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Anatomy Anatomy { get; private set; }
        public Requirement Requirement { get; private set; }
        public Sonic Sonic { get; private set; }
        public int NutritionCost { get; private set; }

        public void Set(Anatomy Anatomy, Requirement Requirement, Sonic Sonic, int NutritionCost)
        {
            Manifest.CheckFinal();

            this.Anatomy = Anatomy;
            this.Requirement = Requirement;
            this.Sonic = Sonic;
            this.NutritionCost = NutritionCost;
        }

        private readonly Manifest Manifest;
    }
}
