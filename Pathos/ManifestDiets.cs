/*
 * Register of Diet entries; it adds only the constructors Manifest calls reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestDiets : ManifestRegister<DietEditor, Diet>
    {
        private ManifestDiets()
        {
        }
        private ManifestDiets(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
