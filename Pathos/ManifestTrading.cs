/*
 * Holds the attribute and skill used for trading. Set swaps both in one call and throws once the
 * manifest that owns this object has been made final.
 */
namespace Pathos
{
    public sealed class ManifestTrading
    {
        private ManifestTrading()
        {
        }
        private ManifestTrading(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Attribute Attribute { get; private set; }
        public Skill Skill { get; private set; }

        public void Set(Attribute Attribute, Skill Skill)
        {
            Manifest.CheckFinal();

            this.Attribute = Attribute;
            this.Skill = Skill;
        }

        private readonly Manifest Manifest;
    }
}
