/*
 * Registers the blaze volatile in the manifest with the fire sonic and its own glyph.
 */
namespace Pathos
{
    internal sealed class CodexVolatiles
    {
        internal CodexVolatiles(Codex Codex)
        {
            blaze = Codex.Manifest.Volatiles.Editor.Add(nameof(blaze), Codex.Sonics.fire, Codex.GetGlyph(nameof(blaze)));
        }

        public readonly Volatile blaze;
    }
}
