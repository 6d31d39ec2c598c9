/*
 * Adds glyph records, setting only the name on each.
 */
namespace Pathos
{
    public sealed class GlyphEditor : ManifestEditor<Glyph>
    {
        public Glyph Add(string Name) => New(R => R.Name = Name);
    }
}
