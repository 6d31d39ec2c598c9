/*
 * Mass held as whole units, 100 units to the pound, clamped to plus or minus 100,000,000 units.
 * Every operator result passes through the saturating private constructor, and IsMax and IsMin
 * report when a bound was hit. GetPounds and GetKilograms convert units for display, and ToString
 * prints pounds.
 */
namespace Pathos
{
    using System;
    using Inv;

    /// <summary>
    /// Represents a unit of mass, 100u = 1lb.
    /// </summary>
    public readonly partial struct Weight : IComparable
    {
        /// <summary>
        /// These bounds equal 1,000,000 pounds either way.
        /// </summary>
        private const int MinValue = -100000000;
        private const int MaxValue = 100000000;

        private readonly int Units;

        /// <summary>
        /// Takes a long and clamps, so sums and products that exceed the bounds saturate rather
        /// than fail.
        /// </summary>
        private Weight(long Units)
        {
            if (Units > MaxValue)
                this.Units = MaxValue;
            else if (Units < MinValue)
                this.Units = MinValue;
            else
                this.Units = (int)Units;
        }

        public static readonly Weight Zero = new Weight(0L);
        public static readonly Weight OneUnit = new Weight(1L);
        public static readonly Weight OnePound = new Weight(100L);
        public static readonly Weight TwoPounds = new Weight(200L);
        public static readonly Weight TenPounds = new Weight(1000L);
        public static readonly Weight FifteenPounds = new Weight(1500L);
        public static readonly Weight OneHundredPounds = new Weight(10000L);

        public static Weight FromUnits(long Units) => new Weight(Units);
        /// <summary>
        /// Multiplies by 100L so the product is computed in long: FromPounds(2,000,000) gives
        /// 200,000,000 units and is clamped to MaxValue.
        /// </summary>
        public static Weight FromPounds(int Pounds)
        {
            return new Weight(Pounds * 100L);
        }

        #region Operators

        public static Weight operator -(Weight t)
        {
            return new Weight(-t.Units);
        }

        public static Weight operator -(Weight t1, Weight t2)
        {
            return new Weight(t1.Units - t2.Units);
        }

        public static Weight operator +(Weight t)
        {
            return new Weight(+t.Units);
        }

        public static Weight operator +(Weight t1, Weight t2)
        {
            return new Weight(t1.Units + t2.Units);
        }

        /// <summary>
        /// The product is computed in int and then clamped; 150 units * 3 gives 450 units, or 4.5
        /// lb.
        /// </summary>
        public static Weight operator *(Weight t1, int t2)
        {
            return new Weight(t1.Units * t2);
        }

        public static Weight operator *(int t1, Weight t2)
        {
            return new Weight(t1 * t2.Units);
        }

        /// <summary>
        /// Integer division truncates toward zero: 150 / 2 gives 75 and 1 / 2 gives 0; a divisor of
        /// 0 throws DivideByZeroException.
        /// </summary>
        public static Weight operator /(Weight t1, int t2)
        {
            return new Weight(t1.Units / t2);
        }

        public static bool operator ==(Weight t1, Weight t2)
        {
            return t1.Units == t2.Units;
        }

        public static bool operator !=(Weight t1, Weight t2)
        {
            return t1.Units != t2.Units;
        }

        public static bool operator <(Weight t1, Weight t2)
        {
            return t1.Units < t2.Units;
        }

        public static bool operator <=(Weight t1, Weight t2)
        {
            return t1.Units <= t2.Units;
        }

        public static bool operator >(Weight t1, Weight t2)
        {
            return t1.Units > t2.Units;
        }

        public static bool operator >=(Weight t1, Weight t2)
        {
            return t1.Units >= t2.Units;
        }
        #endregion

        /// <summary>
        /// True once a result has saturated at a bound, meaning the true total may be larger in
        /// magnitude.
        /// </summary>
        public bool IsMax() => this.Units >= MaxValue;
        public bool IsMin() => this.Units <= MinValue;

        public int GetUnits() => this.Units;

        public float GetPounds() => (float)Math.Round(this.Units / 100.0f, 2);
        /// <summary>
        /// Takes half of the pound value: 1000 units is 10 lb and gives 5 kg, rounded to two
        /// decimals.
        /// </summary>
        public float GetKilograms() => (float)Math.Round(this.Units / 100.0f * 0.5f, 2);

        public override bool Equals(object value) => value is Weight Weight && this.Units == Weight.Units;

        public override int GetHashCode() => this.Units.GetHashCode();

        /// <summary>
        /// Prints pounds with no unit in the current culture, so 150 units shows as "1.5".
        /// </summary>
        public override string ToString() => GetPounds().ToString();

        /// <summary>
        /// Casts the argument to Weight, so an object of another type throws InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object obj) => Units.CompareTo(((Weight)obj).Units);
    }
}
