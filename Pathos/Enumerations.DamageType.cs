/*
 * Names the three damage kinds: bludgeon, pierce and slash.
 */
namespace Pathos
{
    public enum DamageType
    {
        Bludgeon,
        Pierce,
        Slash
    }
}
