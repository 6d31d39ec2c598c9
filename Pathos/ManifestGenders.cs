/*
 * Register of Gender entries; it adds only the constructors Manifest uses reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestGenders : ManifestRegister<GenderEditor, Gender>
    {
        private ManifestGenders()
        {
        }
        private ManifestGenders(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
