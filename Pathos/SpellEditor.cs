/*
 * Gives spells an editor type whose members all come from ManifestEditor<Spell>.
 */
namespace Pathos
{
    public sealed class SpellEditor : ManifestEditor<Spell>
    {
    }
}
