/*
 * Register of Barrier entries, adding only the constructors that Manifest calls through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestBarriers : ManifestRegister<BarrierEditor, Barrier>
    {
        private ManifestBarriers()
        {
        }
        private ManifestBarriers(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
