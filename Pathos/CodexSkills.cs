/*
 * Registers sixteen skills: seven weapon, two armour and seven utility. Each gets a description
 * formed as "Skill in " plus its title, and a glyph keyed by its name. Dual wielding is also
 * stored on the register itself. Grounds use swimming, items use the weapon, armour and music
 * skills, and rules use searching and bartering.
 */
namespace Pathos
{
    internal sealed class CodexSkills
    {
        internal CodexSkills(Codex Codex)
        {
            var Register = Codex.Manifest.Skills;
            Skill Add(string Name, SkillCategory Category)
            {
                // Codex.Title runs twice on the same name, once for the title and once inside the
                // description.
                var Result = Register.Editor.Add(Codex.Title(Name), "Skill in " + Codex.Title(Name) + ".", Codex.GetGlyph(Name));
                Result.Category = Category;
                return Result;
            }

            light_blade = Add(nameof(light_blade), SkillCategory.Weapon);
            heavy_blade = Add(nameof(heavy_blade), SkillCategory.Weapon);
            bludgeon = Add(nameof(bludgeon), SkillCategory.Weapon);
            bow = Add(nameof(bow), SkillCategory.Weapon);
            firearms = Add(nameof(firearms), SkillCategory.Weapon);
            unarmed_combat = Add(nameof(unarmed_combat), SkillCategory.Weapon);
            // Dual wielding is the only skill published on the register as well as kept in this
            // class's field.
            Register.dual_wielding = dual_wielding = Add(nameof(dual_wielding), SkillCategory.Weapon);
            light_armour = Add(nameof(light_armour), SkillCategory.Armour);
            heavy_armour = Add(nameof(heavy_armour), SkillCategory.Armour);
            music = Add(nameof(music), SkillCategory.Utility);
            riding = Add(nameof(riding), SkillCategory.Utility);
            swimming = Add(nameof(swimming), SkillCategory.Utility);
            searching = Add(nameof(searching), SkillCategory.Utility);
            bartering = Add(nameof(bartering), SkillCategory.Utility);
            literacy = Add(nameof(literacy), SkillCategory.Utility);
            crafting = Add(nameof(crafting), SkillCategory.Utility);
        }

        public readonly Skill light_blade, heavy_blade, bludgeon, bow, firearms, unarmed_combat, dual_wielding, light_armour, heavy_armour, music, riding, swimming, searching, bartering, literacy, crafting;
    }
}
