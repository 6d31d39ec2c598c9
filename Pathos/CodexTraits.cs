/*
 * Registers three genders with their pronoun forms, a single human race, three diets given as
 * lists of edible materials, and four attack types. Codex.Materials must exist first, because the
 * diets refer to its animal and vegetable entries.
 */
namespace Pathos
{
    /// <summary>
    /// The genders, races, diets and attack types the entities are made of.
    /// </summary>
    internal sealed class CodexTraits
    {
        internal CodexTraits(Codex Codex)
        {
            var Manifest = Codex.Manifest;
            var M = Codex.Materials;

            // The forms follow the name as subject, object, possessive and reflexive, as "he",
            // "him", "his", "himself" shows.
            male = Manifest.Genders.Editor.Add("male", "he", "him", "his", "himself");
            male.Recognised = true;
            female = Manifest.Genders.Editor.Add("female", "she", "her", "her", "herself");
            female.Recognised = true;
            // Male and female are marked recognised; neuter is not.
            neuter = Manifest.Genders.Editor.Add("neuter", "it", "it", "its", "itself");

            human = Manifest.Races.Editor.Add("human", Codex.GetGlyph("human"));

            omnivore = Manifest.Diets.Editor.Add("omnivore", new[] { M.animal, M.vegetable });
            carnivore = Manifest.Diets.Editor.Add("carnivore", new[] { M.animal });
            herbivore = Manifest.Diets.Editor.Add("herbivore", new[] { M.vegetable });

            bite = Manifest.AttackTypes.Editor.Add("bite", DamageType.Pierce);
            claw = Manifest.AttackTypes.Editor.Add("claw", DamageType.Slash);
            hit = Manifest.AttackTypes.Editor.Add("hit", DamageType.Bludgeon);
            // Weapon passes null for the damage type, where bite, claw and hit each name one.
            weapon = Manifest.AttackTypes.Editor.Add("weapon", null);
        }

        public readonly Gender male, female, neuter;
        public readonly Race human;
        public readonly Diet omnivore, carnivore, herbivore;
        public readonly AttackType bite, claw, hit, weapon;
    }
}
