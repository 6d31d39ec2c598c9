/*
 * Registers the three sanctities, each with a lowercased name that is also its glyph key, a
 * one-letter code, a factor of -1, 0 or 1, and a frequency. It also makes uncursed the manifest's
 * mundane sanctity.
 */
namespace Pathos
{
    internal sealed class CodexSanctities
    {
        internal CodexSanctities(Codex Codex)
        {
            Sanctity Add(string Name, string Code, int Factor, int Frequency)
            {
                var Result = Codex.Manifest.Sanctities.Editor.Add(Name.ToLowerInvariant(), Code, Factor);
                Result.Glyph = Codex.GetGlyph(Name.ToLowerInvariant());
                Result.Frequency = Frequency;
                return Result;
            }

            Cursed = Add(nameof(Cursed), "C", -1, 1);
            // Other code reads Sanctities.Mundane; the fighter's starting kit in CodexHeroes is
            // one example, so this assignment must come before it.
            Codex.Manifest.Sanctities.Mundane = Uncursed = Add(nameof(Uncursed), "U", 0, 8);
            Blessed = Add(nameof(Blessed), "B", 1, 1);
        }

        public readonly Sanctity Cursed, Uncursed, Blessed;
    }
}
