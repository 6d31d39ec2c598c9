/*
 * Declares the manifest editor for service records; it adds no members.
 */
namespace Pathos
{
    public sealed class ServiceEditor : ManifestEditor<Service>
    {
    }
}
