/*
 * Register of Material entries, adding only the constructors that Manifest calls through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestMaterials : ManifestRegister<MaterialEditor, Material>
    {
        private ManifestMaterials()
        {
        }
        private ManifestMaterials(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
