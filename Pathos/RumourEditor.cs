/*
 * Declares the manifest editor for rumour records; it adds no members.
 */
namespace Pathos
{
    public sealed class RumourEditor : ManifestEditor<Rumour>
    {
    }
}
