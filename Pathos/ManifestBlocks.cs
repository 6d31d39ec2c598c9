/*
 * Register of Block entries; it only adds the constructors Manifest invokes reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestBlocks : ManifestRegister<BlockEditor, Block>
    {
        private ManifestBlocks()
        {
        }
        private ManifestBlocks(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
