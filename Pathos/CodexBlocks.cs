/*
 * Registers five large blocks, each with a glyph, a material and a weight, and gives the statue a
 * prison.
 */
namespace Pathos
{
    internal sealed class CodexBlocks
    {
        internal CodexBlocks(Codex Codex)
        {
            var M = Codex.Materials;
            Block Add(string Name, Material Material, int Pounds) => Codex.Manifest.Blocks.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Codex.GetGlyph(Name), Material, Size.Large, Weight.FromPounds(Pounds));

            clay_boulder = Add(nameof(clay_boulder), M.clay, 600);
            crystal_boulder = Add(nameof(crystal_boulder), M.crystal, 800);
            statue = Add(nameof(statue), M.stone, 1000);
            statue.Prison = new Prison();
            stone_boulder = Add(nameof(stone_boulder), M.stone, 1000);
            wooden_barrel = Add(nameof(wooden_barrel), M.wood, 200);

            // Grounds are made before blocks, so the links from the cave and stone floors to their
            // boulders can only be set here, once the boulders exist.
            Codex.Grounds.cave_floor.Block = clay_boulder;
            Codex.Grounds.stone_floor.Block = stone_boulder;
        }

        public readonly Block clay_boulder, crystal_boulder, statue, stone_boulder, wooden_barrel;
    }
}
