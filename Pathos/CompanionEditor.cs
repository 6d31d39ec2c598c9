/*
 * Gives companion records a manifest editor; all behaviour is inherited from ManifestEditor.
 */
namespace Pathos
{
    public sealed class CompanionEditor : ManifestEditor<Companion>
    {
    }
}
