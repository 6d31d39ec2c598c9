/*
 * Register of Horde entries; it adds only the constructors Manifest invokes reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestHordes : ManifestRegister<HordeEditor, Horde>
    {
        private ManifestHordes()
        {
        }
        private ManifestHordes(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
