/*
 * Declares the manifest editor for school records; it adds no members.
 */
namespace Pathos
{
    public sealed class SchoolEditor : ManifestEditor<School>
    {
    }
}
