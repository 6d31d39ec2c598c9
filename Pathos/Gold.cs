/*
 * Holds a whole number of coins with arithmetic and comparisons. Unlike Entropy, Essence and
 * Weight, it applies no bounds, so results are plain int arithmetic and can be negative.
 */
namespace Pathos
{
    using System;
    using Inv;

    public readonly struct Gold : IComparable
    {
        /// <summary>
        /// No validation is applied; FromCoins accepts any int, including negatives.
        /// </summary>
        private readonly int Coins;

        private Gold(int Coins)
        {
            this.Coins = Coins;
        }

        public static readonly Gold Zero = new Gold(0);
        public static readonly Gold One = new Gold(1);

        public static Gold FromCoins(int Pieces) => new Gold(Pieces);

        public int GetCoins() => this.Coins;

        #region Operators
        public static Gold operator *(Gold Gold, int Factor)
        {
            return new Gold(Gold.Coins * Factor);
        }

        /// <summary>
        /// Integer division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives -3; a Factor of 0
        /// throws DivideByZeroException.
        /// </summary>
        public static Gold operator /(Gold Gold, int Factor)
        {
            return new Gold(Gold.Coins / Factor);
        }

        public static Gold operator +(Gold Gold, Gold Add)
        {
            return new Gold(Gold.Coins + Add.Coins);
        }

        public static Gold operator -(Gold Gold, Gold Subtract)
        {
            return new Gold(Gold.Coins - Subtract.Coins);
        }

        public static bool operator <(Gold A, Gold B)
        {
            return A.Coins < B.Coins;
        }

        public static bool operator >(Gold A, Gold B)
        {
            return A.Coins > B.Coins;
        }

        public static bool operator <=(Gold A, Gold B)
        {
            return A.Coins <= B.Coins;
        }

        public static bool operator >=(Gold A, Gold B)
        {
            return A.Coins >= B.Coins;
        }

        public static bool operator ==(Gold A, Gold B)
        {
            return A.Coins == B.Coins;
        }

        public static bool operator !=(Gold A, Gold B)
        {
            return A.Coins != B.Coins;
        }
        #endregion

        public override bool Equals(object value) => value is Gold Gold && this.Coins == Gold.Coins;

        public override int GetHashCode() => this.Coins.GetHashCode();

        /// <summary>
        /// "N0" adds the current culture's group separators and no decimals, so 12345 shows as
        /// "12,345" under an English culture.
        /// </summary>
        public override string ToString() => this.Coins.ToString("N0");

        /// <summary>
        /// Casts the argument to Gold, so an object of another type throws InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object obj) => Coins.CompareTo(((Gold)obj).Coins);
    }
}
