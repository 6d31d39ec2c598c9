/*
 * Registers three shops and two shrines. Add gives each shop the shopkeeper entity, the counter
 * feature, rarity 1, six keeper names and the items it sells. AddShrine does the same for shrines
 * with the priest, the shrine feature and three names, but sells nothing. Codex.Items must be
 * complete first, since the general store is built from its list.
 */
using System.Linq;

namespace Pathos
{
    internal sealed class CodexShops
    {
        internal CodexShops(Codex Codex)
        {
            var Manifest = Codex.Manifest;
            var I = Codex.Items;
            Shop Add(string Name, params Item[] SellItems)
            {
                var Result = Manifest.Shops.Editor.Add(Codex.Title(Name), Codex.GetGlyph(Name), Codex.Entities.shopkeeper, Codex.Features.counter);
                Result.Rarity = 1;
                Result.KeeperNames = new[] { "Ada", "Bram", "Cora", "Dunstan", "Edda", "Fenwick" };
                Result.SellItems = SellItems;
                return Result;
            }
            Shrine AddShrine(string Name)
            {
                var Result = Manifest.Shrines.Editor.Add(Codex.Title(Name), Codex.GetGlyph(Name), Codex.Entities.priest, Codex.Features.shrine);
                Result.Rarity = 1;
                Result.KeeperNames = new[] { "Brother Amos", "Sister Ines", "Father Odo" };
                return Result;
            }

            // The general store sells every item that has a stock, rarity above zero and a grade
            // that is not unique. The dagger qualifies; dragon scales fail on rarity 0, and the
            // uniques have no stock. ToArray fixes the list as it stands now.
            general_store = Add(nameof(general_store), I.List.Where(Item => Item.Stock != null && Item.Rarity > 0 && !Item.Grade.Unique).ToArray());
            // The armoury and deli name their items directly instead of filtering by stock.
            armoury = Add(nameof(armoury), I.dagger, I.long_sword, I.club, I.leather_armour, I.chain_mail);
            deli = Add(nameof(deli), I.cheese, I.apple);
            shrine_of_light = AddShrine(nameof(shrine_of_light));
            shrine_of_dusk = AddShrine(nameof(shrine_of_dusk));
        }

        public readonly Shop general_store, armoury, deli;
        public readonly Shrine shrine_of_light, shrine_of_dusk;
    }
}
