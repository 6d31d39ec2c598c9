/*
 * Registers the single music track, pixel_title, under its titled name.
 */
namespace Pathos
{
    internal sealed class CodexTracks
    {
        internal CodexTracks(Codex Codex)
        {
            pixel_title = Codex.Manifest.Tracks.Editor.Add(Codex.Title(nameof(pixel_title)));
        }

        public readonly Track pixel_title;
    }
}
