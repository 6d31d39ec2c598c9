/*
 * Creates appetite records through the inherited New, setting the name, glyph, colour and
 * threshold; the remaining fields are left untouched.
 */
namespace Pathos
{
    public sealed class AppetiteEditor : ManifestEditor<Appetite>
    {
        public Appetite Add(string Name, Glyph Glyph, Inv.Colour Colour, int Threshold)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Glyph = Glyph;
                R.Colour = Colour;
                R.Threshold = Threshold;
            });
        }
    }
}
