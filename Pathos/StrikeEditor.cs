/*
 * Adds Strike records to the manifest: New makes the record and the callback sets its name, sonic
 * and glyph.
 */
namespace Pathos
{
    public sealed class StrikeEditor : ManifestEditor<Strike>
    {
        public Strike Add(string Name, Sonic Sonic, Glyph Glyph)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Sonic = Sonic;
                R.Glyph = Glyph;
            });
        }
    }
}
