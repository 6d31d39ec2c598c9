/*
 * Holds the attribute and skill used for searching. Set replaces both together and throws once the
 * owning manifest has been marked final.
 */
namespace Pathos
{
    public sealed class ManifestSearching
    {
        private ManifestSearching()
        {
        }
        private ManifestSearching(Manifest Manifest)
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
