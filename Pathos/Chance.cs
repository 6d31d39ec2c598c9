/*
 * Holds a probability as a whole number Base out of a whole number Range, so 1 in 4 is stored as
 * the pair (1, 4) and not as a fraction. The constructor checks the pair only while Inv assertions
 * are enabled. Of clamps arbitrary input into a valid pair. The named constants and the OneIn,
 * TenIn and Percent helpers build values directly through the constructor. GetPercent turns the
 * pair into a fraction, which ToString formats for display, and ToCode writes the value back as C#
 * source text.
 */
namespace Pathos
{
    using System;
    using Inv;

    /// <summary>
    /// Represents the ratio between Base and Range.
    /// </summary>
    public readonly partial struct Chance
    {
        /// <summary>
        /// Count of favourable outcomes; it is 0 only in Never, and it equals Range only in Always.
        /// </summary>
        public readonly int Base;
        public readonly int Range;

        /// <summary>
        /// The checks run only when Inv.Assert.IsEnabled; with assertions off, any pair is stored
        /// exactly as given.
        /// </summary>
        public Chance(int Base, int Range)
        {
            if (Inv.Assert.IsEnabled)
            {
                Inv.Assert.Check(Range >= 0, $"Range must not be a negative number: {Range}.");
                Inv.Assert.Check(Base >= 0, $"Base must not be a negative number: {Base}.");
                // Worked cases: (2, 3) and (0, 5) pass, (3, 3) fails, and the sentinel pairs (0,
                // 0) and (1, 1) pass as Never and Always.
                Inv.Assert.Check(Base < Range || (Base == 0 && Range == 0) || (Base == 1 && Range == 1), $"Base must less than Range or set to Never/Always: {Base} in {Range}.");
            }
            
            this.Base = Base;
            this.Range = Range;
        }

        /// <summary>
        /// Never is 0 in 0 rather than 0 in some N, so GetPercent returns 0 through its Range == 0
        /// guard; Always is 1 in 1, which gives 1.0.
        /// </summary>
        public static readonly Chance Never = new Chance(0, 0);
        public static readonly Chance Always = new Chance(1, 1);
        public static readonly Chance OneIn2 = new Chance(1, 2);
        public static readonly Chance OneIn3 = new Chance(1, 3);
        public static readonly Chance OneIn4 = new Chance(1, 4);
        public static readonly Chance OneIn5 = new Chance(1, 5);
        public static readonly Chance OneIn6 = new Chance(1, 6);
        public static readonly Chance OneIn7 = new Chance(1, 7);
        public static readonly Chance OneIn8 = new Chance(1, 8);
        public static readonly Chance OneIn9 = new Chance(1, 9);
        public static readonly Chance OneIn10 = new Chance(1, 10);
        public static readonly Chance OneIn11 = new Chance(1, 11);
        public static readonly Chance OneIn12 = new Chance(1, 12);
        public static readonly Chance OneIn13 = new Chance(1, 13);
        public static readonly Chance OneIn14 = new Chance(1, 14);
        public static readonly Chance OneIn15 = new Chance(1, 15);
        public static readonly Chance OneIn16 = new Chance(1, 16);
        public static readonly Chance OneIn17 = new Chance(1, 17);
        public static readonly Chance OneIn18 = new Chance(1, 18);
        public static readonly Chance OneIn19 = new Chance(1, 19);
        public static readonly Chance OneIn20 = new Chance(1, 20);
        public static readonly Chance OneIn21 = new Chance(1, 21);
        public static readonly Chance OneIn22 = new Chance(1, 22);
        public static readonly Chance OneIn23 = new Chance(1, 23);
        public static readonly Chance OneIn24 = new Chance(1, 24);
        public static readonly Chance OneIn25 = new Chance(1, 25);
        public static readonly Chance OneIn26 = new Chance(1, 26);
        public static readonly Chance OneIn27 = new Chance(1, 27);
        public static readonly Chance OneIn28 = new Chance(1, 28);
        public static readonly Chance OneIn29 = new Chance(1, 29);
        public static readonly Chance OneIn30 = new Chance(1, 30);
        public static readonly Chance OneIn31 = new Chance(1, 31);
        public static readonly Chance OneIn32 = new Chance(1, 32);
        public static readonly Chance OneIn33 = new Chance(1, 33);
        public static readonly Chance OneIn34 = new Chance(1, 34);
        public static readonly Chance OneIn35 = new Chance(1, 35);
        public static readonly Chance OneIn36 = new Chance(1, 36);
        public static readonly Chance OneIn37 = new Chance(1, 37);
        public static readonly Chance OneIn38 = new Chance(1, 38);
        public static readonly Chance OneIn39 = new Chance(1, 39);
        public static readonly Chance OneIn40 = new Chance(1, 40);
        public static readonly Chance OneIn45 = new Chance(1, 45);
        public static readonly Chance OneIn50 = new Chance(1, 50);
        public static readonly Chance OneIn60 = new Chance(1, 60);
        public static readonly Chance OneIn77 = new Chance(1, 77);
        public static readonly Chance OneIn80 = new Chance(1, 80);
        public static readonly Chance OneIn85 = new Chance(1, 85);
        public static readonly Chance OneIn90 = new Chance(1, 90);
        public static readonly Chance OneIn100 = new Chance(1, 100);
        public static readonly Chance OneIn120 = new Chance(1, 120);
        public static readonly Chance OneIn200 = new Chance(1, 200);
        public static readonly Chance ThreeIn4 = new Chance(3, 4);
        public static readonly Chance ThreeIn7 = new Chance(3, 7);
        public static readonly Chance ThreeIn20 = new Chance(3, 20);
        public static readonly Chance TwoIn3 = new Chance(2, 3);

        /// <summary>
        /// Clamps its input instead of relying on the asserts. A Range of zero or less becomes 1,
        /// and Base is forced into 1..range, so this method never yields Never. Worked cases: Of(0,
        /// 10) gives 1 in 10; Of(5, 0) gives range 1 and base 1, which is Always; Of(3, 7) stays 3
        /// in 7.
        /// </summary>
        public static Chance Of(int Base, int Range)
        {
            var range = Range > 0 ? Range : 1;
            var @base = Base > range ? range : Base > 0 ? Base : 1;

            return @base >= range ? Always : new Chance(@base, range);
        }

        /// <summary>
        /// These helpers pass values straight to the constructor, so only the asserts guard them:
        /// TenIn needs a Range above 10, and Percent needs a Percentage below 100 (Percent(100) is
        /// 100 in 100, which is neither below Range nor Always).
        /// </summary>
        public static Chance OneIn(int Range) => new Chance(1, Range);

        public static Chance TenIn(int Range) => new Chance(10, Range);

        public static Chance Percent(int Percentage) => new Chance(Percentage, 100);

        public static bool operator ==(Chance t1, Chance t2) => t1.Equals(t2);

        public static bool operator !=(Chance t1, Chance t2) => !t1.Equals(t2);

        /// <summary>
        /// Worked cases: OneIn4 gives 0.25f and ThreeIn20 gives 0.15f; Never gives 0 through the
        /// guard instead of dividing 0 by 0.
        /// </summary>
        public float GetPercent() => this.Range == 0 ? 0.0f : (float)this.Base / (float)this.Range;

        /// <summary>
        /// Equality compares the exact pair, so 1 in 2 and 2 in 4 are unequal even though
        /// GetPercent returns the same value for both.
        /// </summary>
        public override bool Equals(object value) => value is Chance Chance && this.Base == Chance.Base && this.Range == Chance.Range;

        public override int GetHashCode() => this.Base.GetHashCode() ^ this.Range.GetHashCode();

        /// <summary>
        /// "P0" multiplies by 100 and rounds to a whole percent in the current culture, so OneIn3
        /// shows as about 33 percent.
        /// </summary>
        public override string ToString() => this.GetPercent().ToString("P0");

        /// <summary>
        /// Looks for a public field named OneIn plus Range by reflection. With Base 1 and Range 45
        /// it returns "Chance.OneIn45"; with Range 41 no such field exists, so it falls back to
        /// "Chance.Of(1, 41)". Named values with a Base above 1, such as ThreeIn4, are also written
        /// through Of, and Of(3, 4) rebuilds the same pair.
        /// </summary>
        public string ToCode()
        {
            if (this == Chance.Never)
                return "Chance.Never";
            else if (this == Chance.Always)
                return "Chance.Always";
            else if (this.Base == 1 && typeof(Chance).GetField("OneIn" + this.Range.ToString()) != null)
                return "Chance.OneIn" + this.Range.ToString();
            else
                return "Chance.Of(" + this.Base.ToString() + ", " + this.Range.ToString() + ")";
        }
    }
}
