/*
 * Register of Ground entries; it adds only the constructors Manifest reaches reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestGrounds : ManifestRegister<GroundEditor, Ground>
    {
        private ManifestGrounds()
        {
        }
        private ManifestGrounds(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
