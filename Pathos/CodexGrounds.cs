/*
 * Registers every floor, floor-like and liquid ground in the manifest and keeps each one in a
 * read-only field. Each ground goes through the local Add, which looks up the title, description
 * and glyph by the same name and pairs them with a material. Sunken then changes lava and water in
 * place so creatures sink into them. The constructor reads Codex.Materials, Codex.Skills and
 * Codex.Sonics, so those must be built before it runs.
 */
namespace Pathos
{
    internal sealed class CodexGrounds
    {
        internal CodexGrounds(Codex Codex)
        {
            var M = Codex.Materials;
            // Title, Describe and GetGlyph all get the same string, so the field's nameof key also
            // selects the ground's text and image.
            Ground Add(string Name, Material Substance) => Codex.Manifest.Grounds.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Codex.GetGlyph(Name), Substance);
            Ground Sunken(Ground Ground)
            {
                // Sunken changes the ground it is given and hands the same object back, so it can
                // wrap Add's result directly. Sinking uses the swimming skill and the splash
                // sound.
                Ground.Sunken = new Sunken(Codex.Skills.swimming) { Sonic = Codex.Sonics.splash };
                // A sunken ground's terrain is its own substance, so lava's terrain is the lava
                // material and water's is the water material.
                Ground.Terrain = Ground.Substance;
                return Ground;
            }

            cave_floor = Add(nameof(cave_floor), M.stone);
            chasm = Add(nameof(chasm), M.air);
            dirt = Add(nameof(dirt), M.clay);
            dirt_floor = Add(nameof(dirt_floor), M.clay);
            gold_floor = Add(nameof(gold_floor), M.gold);
            granite_floor = Add(nameof(granite_floor), M.stone);
            grass = Add(nameof(grass), M.vegetable);
            ice = Add(nameof(ice), M.water);
            // Ice is the only slippery ground. The check uses the limbs anatomy, the dexterity
            // attribute and the slide sound, the same anatomy and sound as the sliding rule in
            // CodexRules.
            ice.Slippery = new Slippery(Codex.Anatomies.limbs, Codex.Attributes.dexterity, Codex.Sonics.slide);
            lava = Sunken(Add(nameof(lava), M.lava));
            marble_floor = Add(nameof(marble_floor), M.stone);
            metal_floor = Add(nameof(metal_floor), M.iron);
            moss = Add(nameof(moss), M.vegetable);
            obsidian_floor = Add(nameof(obsidian_floor), M.glass);
            sand = Add(nameof(sand), M.stone);
            sewer_floor = Add(nameof(sewer_floor), M.stone);
            snow = Add(nameof(snow), M.water);
            stone_corridor = Add(nameof(stone_corridor), M.stone);
            stone_floor = Add(nameof(stone_floor), M.stone);
            stone_path = Add(nameof(stone_path), M.stone);
            water = Sunken(Add(nameof(water), M.water));
            wooden_floor = Add(nameof(wooden_floor), M.wood);
        }

        /// <summary>
        /// These fields are set once in the constructor and never reassigned.
        /// </summary>
        public readonly Ground cave_floor, chasm, dirt, dirt_floor, gold_floor, granite_floor, grass, ice, lava, marble_floor, metal_floor, moss, obsidian_floor, sand, sewer_floor, snow, stone_corridor, stone_floor, stone_path, water, wooden_floor;
    }
}
