/*
 * Register of Element entries, adding only the constructors that Manifest invokes through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestElements : ManifestRegister<ElementEditor, Element>
    {
        private ManifestElements()
        {
        }
        private ManifestElements(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
