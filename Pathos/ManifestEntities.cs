/*
 * Register of Entity entries, adding only the constructors that Manifest invokes by reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestEntities : ManifestRegister<EntityEditor, Entity>
    {
        private ManifestEntities()
        {
        }
        private ManifestEntities(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
