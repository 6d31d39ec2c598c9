/*
 * Declares the manifest editor for special records; it adds no members.
 */
namespace Pathos
{
    public sealed class SpecialEditor : ManifestEditor<Special>
    {
    }
}
