/*
 * Registers four atmospheres, each titled from its code name with underscores turned into spaces,
 * and keeps them in fields for later pages.
 */
namespace Pathos
{
    internal sealed class CodexAtmospheres
    {
        internal CodexAtmospheres(Codex Codex)
        {
            Atmosphere Add(string Name) => Codex.Manifest.Atmospheres.Editor.Add(Codex.Title(Name));

            cavern = Add(nameof(cavern));
            civilisation = Add(nameof(civilisation));
            dungeon = Add(nameof(dungeon));
            forest = Add(nameof(forest));
        }

        public readonly Atmosphere cavern, civilisation, dungeon, forest;
    }
}
