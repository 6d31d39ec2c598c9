/*
 * Names four operations on assets: lock, unlock, untrap, kick.
 */
namespace Pathos
{
    public enum AssetOperation
    {
        Lock,
        Unlock,
        Untrap,
        Kick,
    }
}
