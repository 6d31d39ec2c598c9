/*
 * Holds a signed whole-number rank for checks, with named constants from -10 to +10, step and
 * arithmetic operators, and comparisons. No clamping is applied. ToString prints the rank with an
 * explicit sign, and ToCode writes a C# expression that rebuilds the value.
 */
namespace Pathos
{
    using System;
    using Inv;

    /// <summary>
    /// Represents the additive rank of a check.
    /// </summary>
    public readonly struct Modifier
    {
        /// <summary>
        /// Any int is accepted; there are no bounds.
        /// </summary>
        private readonly int Rank;

        private Modifier(int Rank)
        {
            this.Rank = Rank;
        }

        public static Modifier FromRank(int Rank) => new Modifier(Rank);

        /// <summary>
        /// By defaults to 1; a negative By moves the other way, so Increase(-2) equals Decrease(2).
        /// </summary>
        public Modifier Increase(int By = 1) => Modifier.FromRank(this.Rank + By);
        public Modifier Decrease(int By = 1) => Modifier.FromRank(this.Rank - By);

        public int GetRank() => this.Rank;

        /// <summary>
        /// Only ranks -5..+5 map to named constants, although constants exist up to plus or minus
        /// 10. Rank 7 gives "Modifier.FromRank(7)", rank -3 gives "Modifier.Minus3", and 0 gives
        /// "Modifier.Zero" rather than Plus0.
        /// </summary>
        public string ToCode()
        {
            if (this.Rank == 0)
                return "Modifier.Zero";
            else if (this.Rank < 0 && this.Rank >= -5)
                return "Modifier.Minus" + Math.Abs(this.Rank).ToString();
            else if (this.Rank > 0 && this.Rank <= 5)
                return "Modifier.Plus" + this.Rank.ToString();
            else
                return "Modifier.FromRank(" + this.Rank.ToString() + ")";
        }

        #region Static
        /// <summary>
        /// Zero and Plus0 hold the same rank, so they compare equal and hash alike.
        /// </summary>
        public static readonly Modifier Zero     = new Modifier(0);
        public static readonly Modifier Minus10  = new Modifier(-10);
        public static readonly Modifier Minus9   = new Modifier(-9);
        public static readonly Modifier Minus8   = new Modifier(-8);
        public static readonly Modifier Minus7   = new Modifier(-7);
        public static readonly Modifier Minus6   = new Modifier(-6);
        public static readonly Modifier Minus5   = new Modifier(-5);
        public static readonly Modifier Minus4   = new Modifier(-4);
        public static readonly Modifier Minus3   = new Modifier(-3);
        public static readonly Modifier Minus2   = new Modifier(-2);
        public static readonly Modifier Minus1   = new Modifier(-1);
        public static readonly Modifier Plus0    = new Modifier(0);
        public static readonly Modifier Plus1    = new Modifier(1);
        public static readonly Modifier Plus2    = new Modifier(2);
        public static readonly Modifier Plus3    = new Modifier(3);
        public static readonly Modifier Plus4    = new Modifier(4);
        public static readonly Modifier Plus5    = new Modifier(5);
        public static readonly Modifier Plus6    = new Modifier(6);
        public static readonly Modifier Plus7    = new Modifier(7);
        public static readonly Modifier Plus8    = new Modifier(8);
        public static readonly Modifier Plus9    = new Modifier(9);
        public static readonly Modifier Plus10   = new Modifier(10);
        /// <summary>
        /// readonly fixes only the array reference; the elements of these shared arrays can still
        /// be replaced through the array.
        /// </summary>
        public static readonly Modifier[] Plus0to3 = new Modifier[] { Plus0, Plus1, Plus2, Plus3 };
        public static readonly Modifier[] Plus1to3 = new Modifier[] { Plus1, Plus2, Plus3 };
        public static readonly Modifier[] Plus3to5 = new Modifier[] { Plus3, Plus4, Plus5 };
        #endregion

        #region Operator
        public static Modifier operator -(Modifier Modifier)
        {
            return new Modifier(-Modifier.Rank);
        }

        /// <summary>
        /// Returns a new value; C# assigns it back to the operand variable, so m++ changes only
        /// that variable.
        /// </summary>
        public static Modifier operator --(Modifier Modifier)
        {
            return new Modifier(Modifier.Rank - 1);
        }

        public static Modifier operator ++(Modifier Modifier)
        {
            return new Modifier(Modifier.Rank + 1);
        }

        /// <summary>
        /// Ranks add directly: Plus3 + Minus5 gives rank -2.
        /// </summary>
        public static Modifier operator +(Modifier Modifier, Modifier Change)
        {
            return new Modifier(Modifier.Rank + Change.Rank);
        }

        public static Modifier operator -(Modifier Modifier, Modifier Change)
        {
            return new Modifier(Modifier.Rank - Change.Rank);
        }

        public static bool operator <(Modifier A, Modifier B)
        {
            return A.Rank < B.Rank;
        }

        public static bool operator >(Modifier A, Modifier B)
        {
            return A.Rank > B.Rank;
        }

        public static bool operator <=(Modifier A, Modifier B)
        {
            return A.Rank <= B.Rank;
        }

        public static bool operator >=(Modifier A, Modifier B)
        {
            return A.Rank >= B.Rank;
        }

        public static bool operator ==(Modifier A, Modifier B)
        {
            return A.Rank == B.Rank;
        }

        public static bool operator !=(Modifier A, Modifier B)
        {
            return A.Rank != B.Rank;
        }
        #endregion

        #region Object
        public override bool Equals(object value) => value is Modifier Modifier && this.Rank == Modifier.Rank;
        public override int GetHashCode() => this.Rank.GetHashCode();
        /// <summary>
        /// Zero prints "+0", rank 4 prints "+4", and rank -2 prints "-2" because the minus sign
        /// comes from the int itself.
        /// </summary>
        public override string ToString()
        {
            if (Rank >= 0)
                return "+" + Rank.ToString();
            else
                return Rank.ToString();
        }
        #endregion
    }
}
