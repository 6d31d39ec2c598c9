/*
 * Adds spill kinds to a manifest with name, sound and active glyph set; hold glyphs stay empty and
 * Apply starts empty.
 */
namespace Pathos
{
    public sealed class VolatileEditor : ManifestEditor<Volatile>
    {
        public Volatile Add(string Name, Sonic Sonic, Glyph ActiveGlyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Sonic = Sonic;
                R.ActiveGlyph = ActiveGlyph;
            });
        }
    }
}
