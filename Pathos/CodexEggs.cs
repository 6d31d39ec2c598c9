/*
 * Registers eggs named after the entity that lays them. The chicken, spiders and snakes hatch
 * their own kind, while each dragon age lays eggs that hatch into the baby of its colour.
 */
using System.Collections.Generic;

namespace Pathos
{
    internal sealed class CodexEggs
    {
        internal CodexEggs(Codex Codex)
        {
            var E = Codex.Entities;
            void Add(Entity Layer, Entity Hatchling = null) => Codex.Manifest.Eggs.Editor.Add(Layer.Name + " egg", Layer, Hatchling ?? Layer);

            Add(E.chicken);
            Add(E.cave_spider);
            Add(E.giant_spider);
            Add(E.snake);
            Add(E.python);
            // Ages[0] is the baby of each colour, and every entity in the baby's evolution becomes
            // a layer whose hatchling is that baby.
            foreach (var Dragon in E.DragonFamilies.Select(F => F.Ages[0]))
            {
                foreach (var Layer in Dragon.Evolution.Entities)
                    Add(Layer, Dragon);
            }

            List = Codex.Manifest.Eggs.List;
        }

        public readonly IReadOnlyList<Egg> List;
    }
}
