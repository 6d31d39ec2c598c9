/*
 * Distance counted in grid squares, with arithmetic against ints or other Ranges, comparisons and
 * named constants. No clamping or validation is applied, so negative distances can be produced.
 * ToCode always writes a FromSquares call.
 */
namespace Pathos
{
    using System;
    using Inv;

    /// <summary>
    /// Represents the range between two locations using squares.
    /// </summary>
    public readonly struct Range
    {
        /// <summary>
        /// Number of squares; any int, including negatives from unary minus or subtraction.
        /// </summary>
        private readonly int Squares;

        private Range(int Squares)
        {
            this.Squares = Squares;
        }

        public static Range FromSquares(int Squares) => new Range(Squares);

        public int GetSquares() => this.Squares;

        /// <summary>
        /// Never uses the named constants, so Sq5 gives "Range.FromSquares(5)"; the int is
        /// formatted by interpolation in the current culture.
        /// </summary>
        public string ToCode() => $"Range.FromSquares({Squares})";

        /// <summary>
        /// Equality and hash code use only the square count, matching the == operator.
        /// </summary>
        public override bool Equals(object value) => value is Range Range && this.Squares == Range.Squares;

        public override int GetHashCode() => this.Squares.GetHashCode();

        public override string ToString() => this.Squares.ToString();

        /// <summary>
        /// Sq3 negated gives -3 squares.
        /// </summary>
        public static Range operator -(Range Range)
        {
            return new Range(-Range.Squares);
        }

        /// <summary>
        /// Mixing with a plain int adjusts by that many squares: Sq5 + 2 equals Sq7.
        /// </summary>
        public static Range operator +(Range Range, int Change)
        {
            return new Range(Range.Squares + Change);
        }

        public static Range operator -(Range Range, int Change)
        {
            return new Range(Range.Squares - Change);
        }

        /// <summary>
        /// Returns a new value; applied to a variable, C# stores the result back into it.
        /// </summary>
        public static Range operator --(Range Range)
        {
            return new Range(Range.Squares - 1);
        }

        public static Range operator ++(Range Range)
        {
            return new Range(Range.Squares + 1);
        }

        /// <summary>
        /// Sq10 + Sq5 equals Sq15, and Sq2 - Sq5 gives -3 squares.
        /// </summary>
        public static Range operator +(Range Range, Range Change)
        {
            return new Range(Range.Squares + Change.Squares);
        }

        public static Range operator -(Range Range, Range Change)
        {
            return new Range(Range.Squares - Change.Squares);
        }

        /// <summary>
        /// Ordering compares square counts only; this type does not implement IComparable, unlike
        /// Weight.
        /// </summary>
        public static bool operator <(Range A, Range B)
        {
            return A.Squares < B.Squares;
        }

        public static bool operator >(Range A, Range B)
        {
            return A.Squares > B.Squares;
        }

        public static bool operator <=(Range A, Range B)
        {
            return A.Squares <= B.Squares;
        }

        public static bool operator >=(Range A, Range B)
        {
            return A.Squares >= B.Squares;
        }

        public static bool operator ==(Range A, Range B)
        {
            return A.Squares == B.Squares;
        }

        public static bool operator !=(Range A, Range B)
        {
            return A.Squares != B.Squares;
        }

        /// <summary>
        /// Constants step by one from 0 to 10, then by five up to 50, then 60; any other distance
        /// needs FromSquares.
        /// </summary>
        public static readonly Range Sq0  = new Range(0);
        public static readonly Range Sq1  = new Range(1);
        public static readonly Range Sq2  = new Range(2);
        public static readonly Range Sq3  = new Range(3);
        public static readonly Range Sq4  = new Range(4);
        public static readonly Range Sq5  = new Range(5);
        public static readonly Range Sq6  = new Range(6);
        public static readonly Range Sq7  = new Range(7);
        public static readonly Range Sq8  = new Range(8);
        public static readonly Range Sq9  = new Range(9);
        public static readonly Range Sq10 = new Range(10);
        public static readonly Range Sq15 = new Range(15);
        public static readonly Range Sq20 = new Range(20);
        public static readonly Range Sq25 = new Range(25);
        public static readonly Range Sq30 = new Range(30);
        public static readonly Range Sq35 = new Range(35);
        public static readonly Range Sq40 = new Range(40);
        public static readonly Range Sq45 = new Range(45);
        public static readonly Range Sq50 = new Range(50);
        public static readonly Range Sq60 = new Range(60);
    }
}
