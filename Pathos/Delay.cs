/*
 * Wraps a whole number of turns in an immutable value, so spans of game time can be added, scaled,
 * compared and hashed. Every member reads or combines the single Turns field, and each arithmetic
 * operator returns a new Delay.
 */
namespace Pathos
{
    /// <summary>
    /// A span of game time in turns. A character at normal speed acts every ten turns; the
    /// second-based values time the story's animations on the same scale.
    /// </summary>
    public readonly struct Delay : IEquatable<Delay>, IComparable<Delay>
    {
        /// <summary>
        /// Private, so outside code builds a Delay through FromTurns or one of the named constants.
        /// </summary>
        private Delay(int Turns)
        {
            this.Turns = Turns;
        }

        public static readonly Delay Zero = new Delay(0);
        public static readonly Delay One = new Delay(1);
        public static readonly Delay HalfSecond = new Delay(10);
        /// <summary>
        /// OneSecond is twice HalfSecond, so second-based animation timings scale together.
        /// </summary>
        public static readonly Delay OneSecond = new Delay(20);

        public static Delay FromTurns(int Turns) => new Delay(Turns);
        /// <summary>
        /// On equal turns A is returned, which makes no difference because equal Turns make equal
        /// values.
        /// </summary>
        public static Delay Max(Delay A, Delay B) => A.Turns >= B.Turns ? A : B;

        public int GetTurns() => Turns;

        public bool Equals(Delay Other) => Turns == Other.Turns;
        public override bool Equals(object Other) => Other is Delay Delay && Equals(Delay);
        /// <summary>
        /// Hashing by Turns alone matches Equals, which compares nothing else.
        /// </summary>
        public override int GetHashCode() => Turns;
        public int CompareTo(Delay Other) => Turns.CompareTo(Other.Turns);
        public override string ToString() => Turns.ToString();

        public static Delay operator +(Delay A, Delay B) => new Delay(A.Turns + B.Turns);
        public static Delay operator +(Delay A, int Turns) => new Delay(A.Turns + Turns);
        /// <summary>
        /// There is no lower bound: Zero - 1 gives -1 turns.
        /// </summary>
        public static Delay operator -(Delay A, int Turns) => new Delay(A.Turns - Turns);
        /// <summary>
        /// Scales the turn count, so HalfSecond * 3 gives 30 turns.
        /// </summary>
        public static Delay operator *(Delay A, int Factor) => new Delay(A.Turns * Factor);
        public static Delay operator ++(Delay A) => new Delay(A.Turns + 1);
        public static bool operator ==(Delay A, Delay B) => A.Turns == B.Turns;
        public static bool operator !=(Delay A, Delay B) => A.Turns != B.Turns;
        public static bool operator <(Delay A, Delay B) => A.Turns < B.Turns;
        public static bool operator >(Delay A, Delay B) => A.Turns > B.Turns;

        private readonly int Turns;
    }
}
