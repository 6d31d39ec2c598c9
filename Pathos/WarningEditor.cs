/*
 * Adds warnings to a manifest, each created with its name, colour and glyph set in one step.
 */
namespace Pathos
{
    public sealed class WarningEditor : ManifestEditor<Warning>
    {
        public Warning Add(string Name, Inv.Colour Colour, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Colour = Colour;
                R.Glyph = Glyph;
            });
        }
    }
}
