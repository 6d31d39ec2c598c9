/*
 * Gives NestBuilder its two themes, a spider nest and a serpent nest, held in a Variance of
 * NestVariant. Each variant ties a nest, cave and lair name to one ground, horde, device and boss
 * and a pair of entities, so whichever variant is taken supplies a matching look and population.
 */
using Inv.Support;

namespace Pathos
{
    internal sealed partial class OpusMaker
    {
        private sealed partial class NestBuilder : Builder
        {
            public NestBuilder(OpusMaker Maker) : base(Maker)
            {
                this.NestVariance = new Variance<NestVariant>(new[]
                {
                    new NestVariant()
                    {
                        Name = "Spider Nest",
                        CaveName = "Spider Cave",
                        LairName = "Spider Lair",
                        Ground = Codex.Grounds.moss,
                        Horde = Codex.Hordes.spiders,
                        EntityList = new[] { Codex.Entities.giant_spider, Codex.Entities.cave_spider },
                        Device = Codex.Devices.web,
                        Boss = Codex.Entities.Arachne,
                    },
                    new NestVariant()
                    {
                        Name = "Serpent Nest",
                        CaveName = "Serpent Cave",
                        LairName = "Serpent Lair",
                        Ground = Codex.Grounds.cave_floor,
                        Horde = Codex.Hordes.serpents,
                        EntityList = new[] { Codex.Entities.snake, Codex.Entities.python },
                        Device = Codex.Devices.pit,
                        Boss = Codex.Entities.Medusa,
                    },
                });
            }

            /// <summary>
            /// Readonly, so the two variants are fixed once the constructor has run; another theme
            /// goes in as a further NestVariant in the array.
            /// </summary>
            private readonly Variance<NestVariant> NestVariance;
        }
    }
}
