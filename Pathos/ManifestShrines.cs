/*
 * Register of Shrine entries; it adds only the constructors Manifest invokes reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestShrines : ManifestRegister<ShrineEditor, Shrine>
    {
        private ManifestShrines()
        {
        }
        private ManifestShrines(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
