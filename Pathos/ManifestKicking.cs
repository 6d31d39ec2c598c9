/*
 * Holds the kicking requirement, element, sonic and nutrition cost. Set overwrites all four
 * together, but only while the manifest is not final, because Manifest.CheckFinal throws
 * otherwise. Before Set, the references are null and the cost is zero.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestKicking
    {
        private ManifestKicking()
        {
        }
        private ManifestKicking(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Requirement Requirement { get; private set; }
        public Element Element { get; private set; }
        public Sonic Sonic { get; private set; }
        public int NutritionCost { get; private set; }

        public void Set(Requirement Requirement, Element Element, Sonic Sonic, int NutritionCost)
        {
            Manifest.CheckFinal();

            this.Requirement = Requirement;
            this.Element = Element;
            this.Sonic = Sonic;
            this.NutritionCost = NutritionCost;
        }

        private readonly Manifest Manifest;
    }
}
