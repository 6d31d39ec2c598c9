/*
 * Sealed Effect subclass that pairs a Property with dice for a duration.
 */
namespace Pathos
{
    public sealed class ExtendTransientEffect : Effect
    {
        public ExtendTransientEffect()
        {
        }

        public Property Property { get; internal set; }
        public Dice DurationDice { get; internal set; }
    }
}
