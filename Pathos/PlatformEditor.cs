/*
 * Registers platform records in the manifest. Add builds one record through the base New callback
 * and sets its name, description, material, and its horizontal and vertical glyphs.
 */
namespace Pathos
{
    public sealed class PlatformEditor : ManifestEditor<Platform>
    {
        public Platform Add(string Name, string Description, Material Material, Glyph HorizontalGlyph, Glyph VerticalGlyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Material = Material;
                R.HorizontalGlyph = HorizontalGlyph;
                R.VerticalGlyph = VerticalGlyph;
            });
        }
    }
}
