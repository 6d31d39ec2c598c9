/*
 * Adds feature records, giving each a name, description, the material it is made of, and its
 * regular glyph.
 */
namespace Pathos
{
    public sealed class FeatureEditor : ManifestEditor<Feature>
    {
        public Feature Add(string Name, string Description, Material Material, Glyph RegularGlyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Material = Material;
                R.RegularGlyph = RegularGlyph;
            });
        }
    }
}
