/*
 * Sealed Effect subclass adding no members beyond its constructor.
 */
namespace Pathos
{
    public sealed class TameEffect : Effect
    {
        public TameEffect()
        {
        }
    }
}
