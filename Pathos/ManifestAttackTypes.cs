/*
 * Register of AttackType entries, adding only the constructors that Manifest reaches reflectively.
 */
using Inv.Support;

namespace Pathos
{
    public sealed class ManifestAttackTypes : ManifestRegister<AttackTypeEditor, AttackType>
    {
        private ManifestAttackTypes()
        {
        }
        private ManifestAttackTypes(Manifest Manifest) : base(Manifest)
        {
        }
    }
}
