/*
 * Named constants and arithmetic for Dice; each operator returns a new value and leaves its
 * operands unchanged. Multiplying scales both the dice count and the bonus, + and - change only
 * Bonus, and unary minus negates Base and Bonus to mark a subtracted roll.
 */
namespace Pathos
{
    using Inv;

    /// <summary>
    /// Represents a dice formula.
    /// </summary>
    public readonly partial struct Dice
    {
        #region Static
        /// <summary>
        /// Zero has no dice and no bonus; IsZero and both ToString and ToCode compare against it.
        /// </summary>
        public static readonly Dice Zero = new Dice(0, 0, 0);
        /// <summary>
        /// These constants use Base 1, so Number holds the flat value, and each one equals
        /// Fixed(n).
        /// </summary>
        public static readonly Dice One  = new Dice(1, 1, 0);
        public static readonly Dice Two  = new Dice(2, 1, 0);
        public static readonly Dice Three = new Dice(3, 1, 0);
        public static readonly Dice Four = new Dice(4, 1, 0);
        public static readonly Dice Five = new Dice(5, 1, 0);
        #endregion

        #region Operators
        /// <summary>
        /// Compares all three fields, so Fixed(3) and Dice(0, 0, 3) are unequal although both print
        /// "+3".
        /// </summary>
        public static bool operator ==(Dice t1, Dice t2) => t1.IsEqualTo(t2);

        public static bool operator !=(Dice t1, Dice t2) => !t1.IsEqualTo(t2);
        /// <summary>
        /// (2d6+1) * 3 gives 6d6+3. A factor of 0 gives Dice(0, 6, 0), which does not equal Zero.
        /// </summary>
        public static Dice operator *(Dice Dice, int Factor)
        {
            return new Dice(Dice.Number * Factor, Dice.Base, Dice.Bonus * Factor);
        }

        public static Dice operator +(Dice Dice, int BonusValue)
        {
            return new Dice(Dice.Number, Dice.Base, Dice.Bonus + BonusValue);
        }

        public static Dice operator -(Dice Dice, int BonusValue)
        {
            return new Dice(Dice.Number, Dice.Base, Dice.Bonus - BonusValue);
        }

        /// <summary>
        /// -(2d6+1) gives Dice(2, -6, -1), printed as "-2d6-1"; Number keeps its sign, and negating
        /// twice restores the original.
        /// </summary>
        public static Dice operator -(Dice Dice)
        {
            return new Dice(Dice.Number, -Dice.Base, -Dice.Bonus);
        }
        #endregion
    }
}
