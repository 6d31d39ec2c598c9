/*
 * Registers the materials that items, grounds, platforms, portals and diets are made of, each with
 * the elements that damage it. Every material is given the physical element, and its weaknesses
 * are whatever elements follow the name. Codex.Elements must exist before this runs.
 */
namespace Pathos
{
    internal sealed class CodexMaterials
    {
        internal CodexMaterials(Codex Codex)
        {
            var E = Codex.Elements;
            Material Add(string Name, params Element[] Weaknesses)
            {
                // The physical element is passed for every material, whatever weaknesses are
                // listed after it.
                var Result = Codex.Manifest.Materials.Editor.Add(Codex.Title(Name), E.physical);
                // With no elements after the name, params supplies an empty array. So stone, clay,
                // silver, gold, crystal, dragon_scale, lava and air get an empty weakness list
                // rather than null.
                Result.Weaknesses = Weaknesses;
                return Result;
            }

            animal = Add(nameof(animal), E.fire, E.acid);
            vegetable = Add(nameof(vegetable), E.fire, E.acid);
            wood = Add(nameof(wood), E.fire);
            cloth = Add(nameof(cloth), E.fire);
            leather = Add(nameof(leather), E.fire, E.acid);
            paper = Add(nameof(paper), E.fire);
            stone = Add(nameof(stone));
            clay = Add(nameof(clay));
            iron = Add(nameof(iron), E.acid);
            copper = Add(nameof(copper), E.acid);
            silver = Add(nameof(silver));
            gold = Add(nameof(gold));
            glass = Add(nameof(glass), E.shock);
            crystal = Add(nameof(crystal));
            dragon_scale = Add(nameof(dragon_scale));
            water = Add(nameof(water), E.cold);
            lava = Add(nameof(lava));
            air = Add(nameof(air));
        }

        public readonly Material animal, vegetable, wood, cloth, leather, paper, stone, clay, iron, copper, silver, gold, glass, crystal, dragon_scale, water, lava, air;
    }
}
