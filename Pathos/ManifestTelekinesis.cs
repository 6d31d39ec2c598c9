/*
 * Holds a property, a requirement and a nutrition cost for telekinesis, with no sonic, unlike the
 * other movement settings. Set stores all three at once and throws after the manifest is final;
 * the order of assignment inside Set does not matter.
 */
namespace Pathos
{
    public sealed class ManifestTelekinesis
    {
        private ManifestTelekinesis()
        {
        }
        private ManifestTelekinesis(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Property Property { get; private set; }
        public Requirement Requirement { get; private set; }
        public int NutritionCost { get; private set; }

        public void Set(Property Property, Requirement Requirement, int NutritionCost)
        {
            Manifest.CheckFinal();

            this.Requirement = Requirement;
            this.Property = Property;
            this.NutritionCost = NutritionCost;
        }

        private readonly Manifest Manifest;
    }
}
