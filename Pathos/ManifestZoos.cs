/*
 * Register of Zoo entries; it adds only the constructors Manifest invokes reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestZoos : ManifestRegister<ZooEditor, Zoo>
    {
        private ManifestZoos()
        {
        }
        private ManifestZoos(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
