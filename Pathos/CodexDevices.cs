/*
 * Registers four traps that share their build: each is small, weighs ten pounds, has frequency
 * one, and is disarmed with the searching skill and dexterity. They differ only in material and
 * difficulty.
 */
namespace Pathos
{
    internal sealed class CodexDevices
    {
        internal CodexDevices(Codex Codex)
        {
            Device Add(string Name, Material Material, int Difficulty)
            {
                var Result = Codex.Manifest.Devices.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Codex.GetGlyph(Name), Material);
                Result.Difficulty = Difficulty;
                Result.Frequency = 1;
                Result.Size = Size.Small;
                Result.Weight = Weight.FromPounds(10);
                // The skills and attributes pages are built before this one, so these fields
                // already hold their records.
                Result.UntrapSkill = Codex.Skills.searching;
                Result.UntrapAttribute = Codex.Attributes.dexterity;
                return Result;
            }

            needle_trap = Add(nameof(needle_trap), Codex.Materials.iron, 0);
            pit = Add(nameof(pit), Codex.Materials.clay, 0);
            arrow_trap = Add(nameof(arrow_trap), Codex.Materials.wood, 1);
            web = Add(nameof(web), Codex.Materials.cloth, 1);
        }

        public readonly Device needle_trap, pit, arrow_trap, web;
    }
}
