/*
 * Groups pairs of related entities into four hordes. The local Add gives each listed entity a
 * group size of 1d3. It also sets the horde's difficulty range from its weakest member to its
 * strongest.
 */
using System.Linq;

namespace Pathos
{
    internal sealed class CodexHordes
    {
        internal CodexHordes(Codex Codex)
        {
            var E = Codex.Entities;
            Horde Add(string Name, params Entity[] Minions)
            {
                var Result = Codex.Manifest.Hordes.Editor.Add(Name);
                foreach (var Minion in Minions)
                    Result.MinionList.Add(new Minion(Minion, 1.d3()));
                // Min and Max throw on an empty array, so every call needs at least one entity.
                // For example, members with difficulties 2 and 5 give a range of 2 to 5.
                Result.MinimumDifficulty = Minions.Min(M => M.Difficulty);
                Result.MaximumDifficulty = Minions.Max(M => M.Difficulty);
                return Result;
            }

            spiders = Add(nameof(spiders), E.cave_spider, E.giant_spider);
            serpents = Add(nameof(serpents), E.snake, E.python);
            kobolds = Add(nameof(kobolds), E.kobold, E.large_kobold);
            rats = Add(nameof(rats), E.sewer_rat, E.giant_rat);
        }

        public readonly Horde spiders, serpents, kobolds, rats;
    }
}
