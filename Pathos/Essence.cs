/*
 * Signed amount held as whole units clamped to plus or minus 100,000,000. All arithmetic goes
 * through the saturating private constructor. GetText, and therefore ToString, divides the units
 * by 100 for display and marks values that sit at a bound.
 */
namespace Pathos
{
    using System;
    using Inv;

    public readonly struct Essence : IComparable
    {
        /// <summary>
        /// Bounds are symmetric, so unary minus on a saturated value lands on the opposite bound.
        /// </summary>
        private const int MinValue = -100000000;
        private const int MaxValue = 100000000;

        private readonly int Units;

        /// <summary>
        /// Takes a long and clamps, so 100,000,001 is stored as 100,000,000.
        /// </summary>
        private Essence(long Units)
        {
            if (Units > MaxValue)
                this.Units = MaxValue;
            else if (Units < MinValue)
                this.Units = MinValue;
            else
                this.Units = (int)Units;
        }

        public static readonly Essence Zero = new Essence(0L);

        public static Essence FromUnits(long Units) => new Essence(Units);

        public static Essence operator -(Essence t)
        {
            return new Essence(-t.Units);
        }

        public static Essence operator -(Essence t1, Essence t2)
        {
            return new Essence(t1.Units - t2.Units);
        }

        public static Essence operator +(Essence t)
        {
            return new Essence(+t.Units);
        }

        public static Essence operator +(Essence t1, Essence t2)
        {
            return new Essence(t1.Units + t2.Units);
        }

        public static Essence operator *(Essence t1, int t2)
        {
            // The product is computed in int and then clamped; 40 units * 3 gives 120.
            return new Essence(t1.Units * t2);
        }

        public static bool operator ==(Essence t1, Essence t2)
        {
            return t1.Units == t2.Units;
        }

        public static bool operator !=(Essence t1, Essence t2)
        {
            return t1.Units != t2.Units;
        }

        public static bool operator <(Essence t1, Essence t2)
        {
            return t1.Units < t2.Units;
        }

        public static bool operator <=(Essence t1, Essence t2)
        {
            return t1.Units <= t2.Units;
        }

        public static bool operator >(Essence t1, Essence t2)
        {
            return t1.Units > t2.Units;
        }

        public static bool operator >=(Essence t1, Essence t2)
        {
            return t1.Units >= t2.Units;
        }

        public int GetUnits() => this.Units;

        /// <summary>
        /// Two decimal places of hundredths: 12345 units gives "123.45ɛ" and 5 units gives "0.05ɛ";
        /// the number is formatted in the current culture.
        /// </summary>
        public string GetText()
        {
            string result = Math.Round(this.Units / 100.0f, 2).ToString() + "ɛ";

            // Because the constructor clamps, a value at a bound may stand for a larger true
            // amount, so it is prefixed: MaxValue prints ">1000000ɛ".
            if (this.Units >= MaxValue)
                result = ">" + result;
            else if (this.Units <= MinValue)
                result = "<" + result;

            return result;
        }

        /* COMPATIBLE */

        public override bool Equals(object value) => value is Essence Essence && this.Units == Essence.Units;

        public override int GetHashCode() => this.Units.GetHashCode();

        public override string ToString() => this.GetText();

        /// <summary>
        /// Casts the argument to Essence, so an object of another type throws InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object obj) => Units.CompareTo(((Essence)obj).Units);
    }
}
