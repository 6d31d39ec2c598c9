/*
 * Registers the eight damage elements, each with a glyph and a title and description built from
 * its code. Only disintegrate is marked as destruction. Entity attacks on the entities page deal
 * physical damage from here.
 */
namespace Pathos
{
    internal sealed class CodexElements
    {
        internal CodexElements(Codex Codex)
        {
            Element Add(string Name) => Codex.Manifest.Elements.Editor.Add(Codex.Title(Name), Codex.Describe(Name), Codex.GetGlyph(Name));

            physical = Add(nameof(physical));
            fire = Add(nameof(fire));
            cold = Add(nameof(cold));
            shock = Add(nameof(shock));
            poison = Add(nameof(poison));
            acid = Add(nameof(acid));
            magical = Add(nameof(magical));
            disintegrate = Add(nameof(disintegrate));
            disintegrate.Destruction = true;
        }

        public readonly Element physical, fire, cold, shock, poison, acid, magical, disintegrate;
    }
}
