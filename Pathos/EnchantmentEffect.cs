/*
 * Sealed Effect subclass that pairs a Stock with dice for its adjustment.
 */
namespace Pathos
{
    public sealed class EnchantmentEffect : Effect
    {
        public EnchantmentEffect()
        {
        }

        public Stock Stock { get; internal set; }
        public Dice AdjustmentDice { get; internal set; }
    }
}
