/*
 * Register of Gate entries; it adds only the constructors Manifest invokes reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestGates : ManifestRegister<GateEditor, Gate>
    {
        private ManifestGates()
        {
        }
        private ManifestGates(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
