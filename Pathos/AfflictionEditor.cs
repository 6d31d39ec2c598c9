/*
 * Editor for afflictions that adds nothing to the generic manifest editor.
 */
namespace Pathos
{
    public sealed class AfflictionEditor : ManifestEditor<Affliction>
    {
    }
}
