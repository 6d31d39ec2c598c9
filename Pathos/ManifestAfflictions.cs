/*
 * Register of Affliction entries, adding only the constructors that Manifest invokes through
 * reflection.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestAfflictions : ManifestRegister<AfflictionEditor, Affliction>
    {
        private ManifestAfflictions()
        {
        }
        private ManifestAfflictions(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
