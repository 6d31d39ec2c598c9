/*
 * Signed quantity held as whole units in the range -1000..1000. Every value passes through the
 * private constructor, which saturates at the bounds, so results of the operators stay in range.
 * ToString shows the units as a percentage of Limit.
 */
namespace Pathos
{
    using System;
    using Inv;
    
    public readonly struct Entropy : IComparable
    {
        /// <summary>
        /// The bounds are symmetric, so negating any stored value stays in range.
        /// </summary>
        private const int MinValue = -1000;
        private const int MaxValue = 1000;

        private readonly int Units;

        /// <summary>
        /// Takes a long and clamps rather than throwing; 800 + 500 stores 1000, and -1000 - 500
        /// stores -1000.
        /// </summary>
        private Entropy(long Units)
        {
            if (Units > MaxValue)
                this.Units = MaxValue;
            else if (Units < MinValue)
                this.Units = MinValue;
            else
                this.Units = (int)Units;
        }

        public static readonly Entropy Zero = new Entropy(0L);
        /// <summary>
        /// Limit equals MaxValue, and ToString divides by its units to express values as a
        /// fraction.
        /// </summary>
        public static readonly Entropy Limit = new Entropy(MaxValue);

        public static Entropy FromUnits(long Units) => new Entropy(Units);
        
        #region Operators

        public static Entropy operator -(Entropy t)
        {
            return new Entropy(-t.Units);
        }

        public static Entropy operator -(Entropy t1, Entropy t2)
        {
            return new Entropy(t1.Units - t2.Units);
        }

        public static Entropy operator +(Entropy t)
        {
            return new Entropy(+t.Units);
        }

        public static Entropy operator +(Entropy t1, Entropy t2)
        {
            return new Entropy(t1.Units + t2.Units);
        }

        /// <summary>
        /// The product is computed in int and then clamped, so 300 * 5 = 1500 stores 1000.
        /// </summary>
        public static Entropy operator *(Entropy t1, int t2)
        {
            return new Entropy(t1.Units * t2);
        }

        public static bool operator ==(Entropy t1, Entropy t2)
        {
            return t1.Units == t2.Units;
        }

        public static bool operator !=(Entropy t1, Entropy t2)
        {
            return t1.Units != t2.Units;
        }

        public static bool operator <(Entropy t1, Entropy t2)
        {
            return t1.Units < t2.Units;
        }

        public static bool operator <=(Entropy t1, Entropy t2)
        {
            return t1.Units <= t2.Units;
        }

        public static bool operator >(Entropy t1, Entropy t2)
        {
            return t1.Units > t2.Units;
        }

        public static bool operator >=(Entropy t1, Entropy t2)
        {
            return t1.Units >= t2.Units;
        }
        #endregion

        public int GetUnits() => this.Units;

        public override bool Equals(object value) => value is Entropy Entropy && this.Units == Entropy.Units;

        public override int GetHashCode() => this.Units.GetHashCode();

        /// <summary>
        /// 250 units gives 0.25, shown as a whole percent in the current culture, such as 25
        /// percent; -1000 shows as -100 percent.
        /// </summary>
        public override string ToString() => ((float)this.Units / Entropy.Limit.Units).ToString("P0");

        /// <summary>
        /// Casts the argument to Entropy, so a boxed value of another type throws
        /// InvalidCastException and null throws NullReferenceException.
        /// </summary>
        int IComparable.CompareTo(object obj) => Units.CompareTo(((Entropy)obj).Units);
    }
}
