/*
 * Registers two bridges, each with a material and two glyphs. The glyph keys append _horizontal
 * and _vertical to the name, so crystal_bridge uses crystal_bridge_horizontal and
 * crystal_bridge_vertical.
 */
namespace Pathos
{
    internal sealed class CodexPlatforms
    {
        internal CodexPlatforms(Codex Codex)
        {
            // Only the glyphs take the suffixes; the title and description use the bare name.
            Platform Add(string Name, Material Material) => Codex.Manifest.Platforms.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Material, Codex.GetGlyph(Name + "_horizontal"), Codex.GetGlyph(Name + "_vertical"));

            crystal_bridge = Add(nameof(crystal_bridge), Codex.Materials.crystal);
            wooden_bridge = Add(nameof(wooden_bridge), Codex.Materials.wood);
        }

        public readonly Platform crystal_bridge, wooden_bridge;
    }
}
