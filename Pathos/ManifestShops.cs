/*
 * Register of Shop entries; it adds only the constructors Manifest calls reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestShops : ManifestRegister<ShopEditor, Shop>
    {
        private ManifestShops()
        {
        }
        private ManifestShops(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
