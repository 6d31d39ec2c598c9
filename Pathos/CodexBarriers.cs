/*
 * Registers the wall-like barriers, each with a title and description built from its code, a
 * material, and the ground shown beneath it. The grounds and materials pages must already exist,
 * because this page reads their fields. Only iron bars pass Opaque false; every other barrier
 * keeps the opaque default.
 */
namespace Pathos
{
    internal sealed class CodexBarriers
    {
        internal CodexBarriers(Codex Codex)
        {
            var M = Codex.Materials;
            var G = Codex.Grounds;
            Barrier Add(string Name, Material Material, Ground Underlay, bool Opaque = true) => Codex.Manifest.Barriers.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Material, Underlay, Opaque);

            cave_wall = Add(nameof(cave_wall), M.stone, G.cave_floor);
            hell_brick = Add(nameof(hell_brick), M.stone, G.obsidian_floor);
            iron_bars = Add(nameof(iron_bars), M.iron, G.stone_floor, Opaque: false);
            sewer_wall = Add(nameof(sewer_wall), M.stone, G.sewer_floor);
            shroom = Add(nameof(shroom), M.vegetable, G.moss);
            stone_wall = Add(nameof(stone_wall), M.stone, G.stone_floor);
            tree = Add(nameof(tree), M.wood, G.dirt);
            wooden_wall = Add(nameof(wooden_wall), M.wood, G.wooden_floor);
        }

        public readonly Barrier cave_wall, hell_brick, iron_bars, sewer_wall, shroom, stone_wall, tree, wooden_wall;
    }
}
