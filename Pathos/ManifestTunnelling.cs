/*
 * Holds the tunnelling property, strike and element, all null until Set runs. Set replaces the
 * three together and throws after the owning manifest has been marked final.
 */
namespace Pathos
{
    public sealed class ManifestTunnelling
    {
        private ManifestTunnelling()
        {
        }
        private ManifestTunnelling(Manifest Manifest)
        {
            this.Manifest = Manifest;
        }

        public Property Property { get; private set; }
        public Strike Strike { get; private set; }
        public Element Element { get; private set; }

        public void Set(Property Property, Strike Strike, Element Element)
        {
            Manifest.CheckFinal();

            this.Property = Property;
            this.Strike = Strike;
            this.Element = Element;
        }

        private readonly Manifest Manifest;
    }
}
