/*
 * Adds Stock records to the manifest: New makes the record and the callback sets its name, glyph
 * and rarity.
 */
namespace Pathos
{
    public sealed class StockEditor : ManifestEditor<Stock>
    {
        public Stock Add(string Name, Glyph Glyph, int Rarity)
        {
            return New(R =>
            {
                R.Name = Name;
                R.Glyph = Glyph;
                R.Rarity = Rarity;
            });
        }
    }
}
