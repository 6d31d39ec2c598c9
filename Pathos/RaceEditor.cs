/*
 * Registers race records through New, setting only each race's name and glyph.
 */
namespace Pathos
{
    public sealed class RaceEditor : ManifestEditor<Race>
    {
        public Race Add(string Name, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Glyph = Glyph;
            });
        }
    }
}
