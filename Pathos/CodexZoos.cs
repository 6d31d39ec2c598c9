/*
 * Registers three zoos in the manifest, with difficulties 0, 3 and 6. Each zoo gets sleeping as
 * its acquired talent and a single spawn at Chance.OneIn2 that draws on all the entities passed to
 * Add.
 */
namespace Pathos
{
    internal sealed class CodexZoos
    {
        internal CodexZoos(Codex Codex)
        {
            var E = Codex.Entities;
            Zoo Add(string Name, int Difficulty, params Entity[] Entities)
            {
                var Result = Codex.Manifest.Zoos.Editor.Add(Codex.Title(Name), Difficulty, 1);
                Result.AcquireTalent = Codex.Properties.sleeping;
                Result.SpawnList.Add(new Spawn(Chance.OneIn2, null, Entities));
                return Result;
            }

            menagerie = Add(nameof(menagerie), 0, E.jackal, E.wolf, E.snake, E.giant_rat);
            barracks = Add(nameof(barracks), 3, E.sellsword, E.musketeer, E.kobold, E.large_kobold);
            treasury = Add(nameof(treasury), 6, E.troll, E.fiend, E.python);
        }

        public readonly Zoo menagerie, barracks, treasury;
    }
}
