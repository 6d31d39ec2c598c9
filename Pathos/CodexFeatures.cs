/*
 * Registers the furniture-like features. Each weighs five hundred pounds and has a glyph, a
 * separate broken glyph named with a "_broken" suffix, and a chance of appearing in a room. The
 * sarcophagus and counter get storage, and the throne can be mounted. The workbench uses the
 * crafting skill for both making and scrapping, with a different sound for each.
 */
namespace Pathos
{
    internal sealed class CodexFeatures
    {
        internal CodexFeatures(Codex Codex)
        {
            Feature Add(string Name, Material Material, Chance RoomChance)
            {
                var Result = Codex.Manifest.Features.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Material, Codex.GetGlyph(Name));
                // GetGlyph adds the broken glyph on first use, so the altar asks for
                // "altar_broken" alongside "altar".
                Result.BrokenGlyph = Codex.GetGlyph(Name + "_broken");
                Result.Weight = Weight.FromPounds(500);
                Result.RoomChance = RoomChance;
                return Result;
            }

            // The altar appears in one room in twenty, the bed and workbench in one in ten, and
            // every other feature here has Chance.Never.
            altar = Add(nameof(altar), Codex.Materials.stone, Chance.OneIn20);
            bed = Add(nameof(bed), Codex.Materials.wood, Chance.OneIn10);
            pentagram = Add(nameof(pentagram), Codex.Materials.stone, Chance.Never);
            sarcophagus = Add(nameof(sarcophagus), Codex.Materials.stone, Chance.Never);
            sarcophagus.Storage = new Storage();
            throne = Add(nameof(throne), Codex.Materials.gold, Chance.Never);
            throne.Mountable = true;
            counter = Add(nameof(counter), Codex.Materials.wood, Chance.Never);
            counter.Storage = new Storage();
            shrine = Add(nameof(shrine), Codex.Materials.stone, Chance.Never);
            workbench = Add(nameof(workbench), Codex.Materials.wood, Chance.OneIn10);
            workbench.Workbench = new Workbench()
            {
                CraftSkill = Codex.Skills.crafting,
                CraftSonic = Codex.Sonics.craft,
                ScrapSkill = Codex.Skills.crafting,
                ScrapSonic = Codex.Sonics.scrap
            };
        }

        public readonly Feature altar, bed, pentagram, sarcophagus, throne, counter, shrine, workbench;
    }
}
