/*
 * Adds a ground kind to the manifest through New; the lambda sets only the name, description,
 * glyph and substance.
 */
namespace Pathos
{
    public sealed class GroundEditor : ManifestEditor<Ground>
    {
        public Ground Add(string Name, string Description, Glyph Glyph, Material Substance)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Description = Description;
                R.Glyph = Glyph;
                R.Substance = Substance;
            });
        }
    }
}
