/*
 * Builds the item catalogue: two grades, weapons, armour, one suit per dragon family, food,
 * containers, a key, instruments, rings and named unique items. Every item passes through the
 * local Add, which registers it with a grade, weight and price and links it to its stock. Weapon,
 * Armour, Container and Instrument call Add and then attach their own part. The constructor also
 * gives every entity a corpse, so Codex.Entities must be complete before it runs. CodexShops later
 * builds its general store from the stock, rarity and grade chosen here.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pathos
{
    internal sealed class CodexItems
    {
        internal CodexItems(Codex Codex)
        {
            var M = Codex.Materials;
            var S = Codex.Skills;
            var St = Codex.Stocks;
            var Manifest = Codex.Manifest;

            var Common = Manifest.Grades.Editor.Add("common");
            var Unique = Manifest.Grades.Editor.Add("unique");
            // The unique grade is both unique and indestructible. CodexShops filters out any item
            // whose grade is unique.
            Unique.Unique = true;
            Unique.Indestructible = true;

            // The stock lists the item when it has one; a rarity of zero keeps it out of random draws.
            Item Add(string Name, ItemType Type, Material Material, int Pounds, int Coins, Stock Stock = null, int Rarity = 0, Grade Grade = null)
            {
                // A null grade falls back to common. Pounds and coins are converted here into the
                // manifest's weight and gold values.
                var Result = Manifest.Items.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Type, Codex.GetGlyph(Name), Material, Grade ?? Common, Weight.FromPounds(Pounds), Gold.FromCoins(Coins));
                Result.Rarity = Rarity;
                // Stock is assigned even when it is null. That null is what CodexShops tests to
                // leave stockless items out of the general store.
                Result.Stock = Stock;
                Stock?.ItemList.Add(Result);
                return Result;
            }
            Item Weapon(string Name, Skill Skill, Dice Damage, DamageType DamageType, int Rarity, Grade Grade = null)
            {
                // Every weapon is iron, weighs 4 pounds and costs 10 coins. Only ungraded weapons
                // join the weapon stock: long_sword gets St.weapon with rarity 2, while the unique
                // sunblade gets no stock.
                var Result = Add(Name, ItemType.MeleeWeapon, M.iron, 4, 10, Grade == null ? St.weapon : null, Rarity, Grade);
                Result.Weapon = new Weapon() { Skill = Skill, DamageDice = Damage, DamageElement = Codex.Elements.physical, DamageType = DamageType };
                return Result;
            }
            Item Armour(string Name, ItemType Type, Material Material, Skill Skill, int Defence, int Rarity, Grade Grade = null)
            {
                // Every armour weighs 15 pounds and costs 20 coins. It joins the armour stock only
                // when no grade is given, and its Defence is built from the plain number, for
                // example 4 for chain mail.
                var Result = Add(Name, Type, Material, 15, 20, Grade == null ? St.armour : null, Rarity, Grade);
                Result.Armour = new Armour(Skill, new Defence(Defence));
                return Result;
            }
            Item Container(string Name, ItemType Type, Material Material, int Pounds, bool Locking, Stock Stock = null, int Rarity = 0)
            {
                var Result = Add(Name, Type, Material, Pounds, 5, Stock, Rarity);
                // Trapping follows Locking, so the lockable chest and large box can also be
                // trapped, and the sack can do neither.
                Result.Storage = new Storage() { Locking = Locking, Trapping = Locking };
                return Result;
            }
            Item Instrument(string Name, Material Material)
            {
                // Every instrument weighs 2 pounds, costs 10 coins, sits in the tool stock at
                // rarity 1 and uses the music skill.
                var Result = Add(Name, ItemType.Instrument, Material, 2, 10, St.tool, 1);
                Result.UtilitySkill = S.music;
                return Result;
            }

            // The coin weighs nothing, is worth one coin, and has no stock and zero rarity.
            gold_coin = Add(nameof(gold_coin), ItemType.Coin, M.gold, 0, 1);
            gold_coin.Stacked = true;
            // Coins stack and carry no sanctity.
            gold_coin.HasSanctity = false;

            dagger = Weapon(nameof(dagger), S.light_blade, 1.d4(), DamageType.Pierce, 3);
            long_sword = Weapon(nameof(long_sword), S.heavy_blade, 1.d8(), DamageType.Slash, 2);
            club = Weapon(nameof(club), S.bludgeon, 1.d6(), DamageType.Bludgeon, 2);
            leather_armour = Armour(nameof(leather_armour), ItemType.Suit, M.leather, S.light_armour, 2, 3);
            chain_mail = Armour(nameof(chain_mail), ItemType.Suit, M.iron, S.heavy_armour, 4, 1);

            // Makes one suit per dragon family, named from its colour; a colour of "red" would
            // give "red_dragon_scales". The suits land in the armour stock, but at rarity 0, so
            // the general store's Rarity > 0 filter skips them. ToList runs the registration once
            // here rather than on each enumeration.
            DragonScales = Codex.Entities.DragonFamilies.Select(Family =>
            {
                var Result = Armour(Family.Colour + "_dragon_scales", ItemType.Suit, M.dragon_scale, S.heavy_armour, 6, 0);
                // Each suit records the ages of the family it came from.
                Result.DerivativeEntities = Family.Ages;
                return Result;
            }).ToList();

            cheese = Add(nameof(cheese), ItemType.Food, M.animal, 1, 2, St.food, 3);
            cheese.Nutrition = 200;
            apple = Add(nameof(apple), ItemType.Food, M.vegetable, 1, 1, St.food, 3);
            apple.Nutrition = 100;
            // The corpse item weighs 50 pounds and has no stock or value.
            corpse = Add(nameof(corpse), ItemType.Corpse, M.animal, 50, 0);
            corpse.Nutrition = 300;
            // Every entity gets this same corpse item with a one-in-two chance, replacing any
            // corpse assigned earlier.
            foreach (var Entity in Codex.Entities.List)
                Entity.Corpse = new Corpse(corpse, Chance.OneIn2);
            // Tin and egg have no stock. The tin has no nutrition set here.
            tin = Add(nameof(tin), ItemType.Tin, M.iron, 1, 5);
            egg = Add(nameof(egg), ItemType.Egg, M.animal, 1, 1);
            egg.Nutrition = 80;

            sack = Container(nameof(sack), ItemType.Bag, M.cloth, 2, false, St.tool, 2);
            // The chest and large box have no stock and zero rarity, and they differ only in
            // weight: 300 pounds against 350.
            chest = Container(nameof(chest), ItemType.Chest, M.wood, 300, true);
            large_box = Container(nameof(large_box), ItemType.Chest, M.wood, 350, true);
            // The ruby key has no stock, so it appears only where it is placed deliberately.
            ruby_key = Add(nameof(ruby_key), ItemType.SpecificKey, M.crystal, 1, 50);

            brass_bugle = Instrument(nameof(brass_bugle), M.copper);
            bronze_bell = Instrument(nameof(bronze_bell), M.copper);
            leather_drum = Instrument(nameof(leather_drum), M.leather);
            tin_whistle = Instrument(nameof(tin_whistle), M.iron);
            tooled_horn = Instrument(nameof(tooled_horn), M.animal);
            wooden_flute = Instrument(nameof(wooden_flute), M.wood);
            wooden_harp = Instrument(nameof(wooden_harp), M.wood);

            ring_of_invisibility = Add(nameof(ring_of_invisibility), ItemType.Ring, M.gold, 0, 150, St.jewellery, 1);
            // A ring needs an Equip part to be worn; both rings get a default one.
            ring_of_invisibility.Equip = new Equip();
            silver_ring = Add(nameof(silver_ring), ItemType.Ring, M.silver, 0, 50, St.jewellery, 2);
            silver_ring.Equip = new Equip();

            // The uniques handed to bosses and hoards, kept out of the stocks so random loot leaves them.
            foreach (var UniqueName in new[] { "Sunblade", "Moonblade", "Stormhammer" })
                Weapon(UniqueName.ToLowerInvariant(), S.heavy_blade, 2.d8(), DamageType.Slash, 1, Unique);
            // The three unique suits are silver heavy armour with defence 8 and the unique grade,
            // so they get no stock.
            foreach (var UniqueName in new[] { "Aegis", "Dawnplate", "Nightmail" })
                Armour(UniqueName.ToLowerInvariant(), ItemType.Suit, M.silver, S.heavy_armour, 8, 1, Unique);
            // Names are lowercased with spaces turned into underscores, so "Crown of Ages" becomes
            // "crown_of_ages", the key for its title, description and glyph. A null stock and the
            // unique grade keep these amulets out of every stock.
            foreach (var UniqueName in new[] { "Crown of Ages", "Orb of Dusk" })
                Add(UniqueName.ToLowerInvariant().Replace(' ', '_'), ItemType.Amulet, M.gold, 2, 500, null, 1, Unique).Equip = new Equip();

            // List is taken from the manifest after every item above is registered.
            List = Manifest.Items.List;
        }

        public readonly IReadOnlyList<Item> List;
        /// <summary>
        /// DragonScales keeps the order of Codex.Entities.DragonFamilies.
        /// </summary>
        public readonly List<Item> DragonScales;
        public readonly Item gold_coin, dagger, long_sword, club, leather_armour, chain_mail, cheese, apple, corpse, tin, egg, sack, chest, large_box, ruby_key;
        public readonly Item brass_bugle, bronze_bell, leather_drum, tin_whistle, tooled_horn, wooden_flute, wooden_harp, ring_of_invisibility, silver_ring;
    }
}
