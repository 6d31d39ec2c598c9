/*
 * Registers five stocks with a rarity and a glyph keyed by name. CodexItems adds items to them, so
 * this class must be built before items.
 */
namespace Pathos
{
    internal sealed class CodexStocks
    {
        internal CodexStocks(Codex Codex)
        {
            // The name is passed raw, without Codex.Title, unlike most of the other registration
            // helpers.
            Stock Add(string Name, int Rarity) => Codex.Manifest.Stocks.Editor.Add(Name, Codex.GetGlyph(Name), Rarity);

            weapon = Add(nameof(weapon), 3);
            armour = Add(nameof(armour), 2);
            food = Add(nameof(food), 3);
            tool = Add(nameof(tool), 2);
            jewellery = Add(nameof(jewellery), 1);
        }

        public readonly Stock weapon, armour, food, tool, jewellery;
    }
}
