/*
 * Register of Encumbrance entries, adding nothing but the constructors Manifest reaches through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestEncumbrances : ManifestRegister<EncumbranceEditor, Encumbrance>
    {
        private ManifestEncumbrances()
        {
        }
        private ManifestEncumbrances(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
