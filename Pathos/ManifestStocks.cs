/*
 * Register of Stock entries; it adds only the constructors Manifest uses reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestStocks : ManifestRegister<StockEditor, Stock>
    {
        private ManifestStocks()
        {
        }
        private ManifestStocks(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
