/*
 * Represents the range a formula can produce as a minimum–maximum pair. Ranges can be added and
 * scaled, and PotentialHelper.Sum folds a sequence of part ranges into one total.
 */
namespace Pathos
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The minimum and maximum that a formula can give.
    /// </summary>
    public readonly struct Potential
    {
        public readonly int Minimum;
        public readonly int Maximum;

        public Potential(int Minimum, int Maximum)
        {
            this.Minimum = Minimum;
            this.Maximum = Maximum;
        }

        /// <summary>
        /// A fixed range prints as one number: (4,4) gives "4", and (2,7) gives "2-7".
        /// </summary>
        public override string ToString() => Minimum == Maximum ? Minimum.ToString() : Minimum + "-" + Maximum;

        public static Potential operator +(Potential A, Potential B)
        {
            return new Potential(A.Minimum + B.Minimum, A.Maximum + B.Maximum);
        }

        /// <summary>
        /// Both ends are scaled as they are, so a negative factor leaves Minimum above Maximum:
        /// (2,5) times -1 gives (-2,-5).
        /// </summary>
        public static Potential operator *(Potential Potential, int Factor)
        {
            return new Potential(Potential.Minimum * Factor, Potential.Maximum * Factor);
        }
    }

    public static class PotentialHelper
    {
        /// <summary>
        /// Starts from (0,0), so an empty source sums to "0".
        /// </summary>
        public static Potential Sum<T>(this IEnumerable<T> Source, Func<T, Potential> Selector)
        {
            var Result = new Potential(0, 0);
            foreach (var Item in Source)
                Result += Selector(Item);
            return Result;
        }
    }
}
