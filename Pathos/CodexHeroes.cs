/*
 * Defines the one playable class, fighter, and a single hero who uses it. The class gets its life
 * and mana growth, an attribute order, a sack as backpack, a male and a female human avatar,
 * proficiency in four skills and a starting kit of three items. The hero is created after the
 * class is filled in and takes it as an argument. Traits, skills, qualifications, items, entities
 * and the manifest's mundane sanctity must already exist.
 */
namespace Pathos
{
    internal sealed class CodexHeroes
    {
        internal CodexHeroes(Codex Codex)
        {
            var Manifest = Codex.Manifest;
            var T = Codex.Traits;
            var S = Codex.Skills;
            var Q = Codex.Qualifications;
            var I = Codex.Items;

            fighter = Manifest.Classes.Editor.Add(nameof(fighter), "A trained warrior who fights with blade and armour.");
            // Life starts at a fixed 12 and gains one d10 roll per level. Mana starts at zero and
            // gains one d2 per level.
            fighter.LifeAdvancement.HardBase = 12;
            fighter.LifeAdvancement.LevelDice = 1.d10();
            fighter.ManaAdvancement.HardBase = 0;
            fighter.ManaAdvancement.LevelDice = 1.d2();
            fighter.DistributionArray = new[] { Codex.Attributes.strength, Codex.Attributes.constitution, Codex.Attributes.dexterity };
            fighter.Backpack = I.sack;
            fighter.AvatarList.Add(new Avatar(T.human, T.male, Codex.GetGlyph("fighter_male")));
            fighter.AvatarList.Add(new Avatar(T.human, T.female, Codex.GetGlyph("fighter_female")));
            foreach (var Skill in new[] { S.heavy_blade, S.light_blade, S.light_armour, S.heavy_armour })
                fighter.Startup.GraduationList.Add(new Graduation(Skill, Q.proficient));
            foreach (var Item in new[] { I.long_sword, I.leather_armour, I.cheese })
                fighter.Startup.Loot.KitList.Add(new Kit(Dice.One, Chance.Always, Dice.One, Manifest.Sanctities.Mundane, new[] { Item }, new Enchantment[] { }));

            Kaloi = Manifest.Heroes.Editor.Add(nameof(Kaloi), T.male, Codex.Entities.human, fighter);
            // The hero's glyph is set separately to the same male fighter glyph that the first
            // avatar uses.
            Kaloi.Glyph = Codex.GetGlyph("fighter_male");
        }

        public readonly Class fighter;
        public readonly Hero Kaloi;
    }
}
