/*
 * Creates attack types through New with a name and a damage type, which may be null.
 */
namespace Pathos
{
    public sealed class AttackTypeEditor : ManifestEditor<AttackType>
    {
        public AttackType Add(string Name, DamageType? DamageType)
        {
            return New(R =>
            {
                R.Name = Name;
                R.DamageType = DamageType;
            });
        }
    }
}
