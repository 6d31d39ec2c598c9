/*
 * Register of Portal entries; it adds only the constructors Manifest uses reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestPortals : ManifestRegister<PortalEditor, Portal>
    {
        private ManifestPortals()
        {
        }
        private ManifestPortals(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
