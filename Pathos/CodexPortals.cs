/*
 * Registers the stairs, ladders and other portals, each with its name's title, description and
 * glyph, a material and a traversal. Up and down are separate entries for each kind of staircase
 * or ladder. Rift and transportal use Travel rather than a direction.
 */
namespace Pathos
{
    internal sealed class CodexPortals
    {
        internal CodexPortals(Codex Codex)
        {
            var M = Codex.Materials;
            // Because the field name keys the glyph, the down and up versions of one staircase get
            // separate glyphs.
            Portal Add(string Name, Material Material, Traversal Traversal) => Codex.Manifest.Portals.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Codex.GetGlyph(Name), Material, Traversal);

            clay_staircase_down = Add(nameof(clay_staircase_down), M.clay, Traversal.Descend);
            clay_staircase_up = Add(nameof(clay_staircase_up), M.clay, Traversal.Ascend);
            rift = Add(nameof(rift), M.air, Traversal.Travel);
            stone_staircase_down = Add(nameof(stone_staircase_down), M.stone, Traversal.Descend);
            stone_staircase_up = Add(nameof(stone_staircase_up), M.stone, Traversal.Ascend);
            transportal = Add(nameof(transportal), M.crystal, Traversal.Travel);
            wooden_ladder_down = Add(nameof(wooden_ladder_down), M.wood, Traversal.Descend);
            wooden_ladder_up = Add(nameof(wooden_ladder_up), M.wood, Traversal.Ascend);
        }

        public readonly Portal clay_staircase_down, clay_staircase_up, rift, stone_staircase_down, stone_staircase_up, transportal, wooden_ladder_down, wooden_ladder_up;
    }
}
