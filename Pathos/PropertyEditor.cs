/*
 * Registers property records through New, setting the name, description and glyph on each new one.
 */
namespace Pathos
{
    public sealed class PropertyEditor : ManifestEditor<Property>
    {
        public Property Add(string Name, string Description, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
            });
        }
    }
}
